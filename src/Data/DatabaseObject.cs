/*
 * Describes one table or view picked for processing: its name, optional description, object type,
 * write mode and primary key columns. Setting PrimaryKey also splits it into PrimaryKeyArray, so
 * the two stay in step.
 */
using System;
using System.Data.OleDb;

namespace altaTec.Data
{
    public class DatabaseObject
    {
        #region Private member variable
        private string _name;
        private string _desc = "";
        private DatabaseObjectTypeEnum m_type;
        private DataWriteModeEnum _dataWriteMode = DataWriteModeEnum.Ignore;
        private string _primaryKey = "";
        /// <summary>
        /// Stays null until PrimaryKey is assigned, so PrimaryKeyArray is null for an object whose
        /// key was never set.
        /// </summary>
        private string[] _primaryKeyArray = null;
        #endregion
        public DatabaseObject()
        {

        }
        public DatabaseObject(string name, DatabaseObjectTypeEnum type)
        {
            _name = name;
            m_type = type;
        }

        #region Public member variable
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        /// <summary>
        /// 获取描述和类型（表名[描述]）
        /// </summary>
        public string Desc2
        {
            get
            {
                // Example: name "orders" with description "open orders" gives "orders[open
                // orders]"; an empty description gives just "orders".
                string value = this._desc.Length == 0 ? "" : "[" + this._desc + "]";
                return this._name + value;
            }
        }

        public DatabaseObjectTypeEnum Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public DataWriteModeEnum DataWriteMode
        {
            get { return _dataWriteMode; }
            set { _dataWriteMode = value; }
        }

        /// <summary>
        /// 主键字段
        /// </summary>
        public string PrimaryKey
        {
            get { return _primaryKey; }
            set
            {
                _primaryKey = value;
                // Either ',' or ';' separates columns, and the parts are not trimmed. So "id,
                // code" gives "id" and " code", and an empty key gives one empty entry. Assigning
                // null throws here.
                _primaryKeyArray = _primaryKey.Split(new char[] { ',', ';' });
            }
        }


        /// <summary>
        /// 主键字段
        /// </summary>
        public string[] PrimaryKeyArray
        {
            get { return _primaryKeyArray; }
        }

        #endregion
    }
}
