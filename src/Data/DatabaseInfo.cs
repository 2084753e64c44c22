/*
 * Names one database by ID and title, keeps its connection details in an owned
 * DatabaseConnectionInfo, and collects the tables and views chosen from it. ConnectionString and
 * DbType forward straight to that connection object, and the AddDatabaseObject overloads append to
 * the object list.
 */
using System.Collections.Generic;

namespace altaTec.Data
{
    public class DatabaseInfo
    {
        #region Private memeber variable
        private string m_id = "";
        private string m_title = "";
        private List<DatabaseObject> _dbObjects = new List<DatabaseObject>();
        private DatabaseConnectionInfo _connectionInfo = new DatabaseConnectionInfo();
        #endregion

        public DatabaseInfo()
        {
        }
        public DatabaseInfo(string id, string title, DatabaseTypeEnum dbType, string connString)
        {
            m_id = id;
            m_title = title;
            // The string is parsed first and dbType is set afterwards, so the explicit type wins
            // over any Provider found in the string. A parse failure is not reported here; it
            // shows only in ConnectionInfo.ErrDesc.
            _connectionInfo.SetConnectionString(connString);
            _connectionInfo.DBType = dbType;
        }
        #region Public member variable
        public string ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public string ConnectionString
        {
            get { return _connectionInfo.ConnectionString; }
            // Going through SetConnectionString re-parses the fields; a failure is visible only in
            // ConnectionInfo.ErrDesc.
            set { _connectionInfo.SetConnectionString(value); }
        }

        public DatabaseTypeEnum DbType
        {
            get { return _connectionInfo.DBType; }
            set { _connectionInfo.DBType = value; }
        }

        public List<DatabaseObject> DatabaseObjects
        {
            // The live list is returned, so callers can change it directly.
            get { return _dbObjects; }
        }

        public DatabaseConnectionInfo ConnectionInfo
        {
            get { return _connectionInfo; }
        }

        #endregion

        #region Public method
        public void AddDatabaseObject(DatabaseObject databaseObject)
        {
            // There is no duplicate check, so the same name can be added more than once.
            _dbObjects.Add(databaseObject);
        }

        public void AddDatabaseObject(string objName, DatabaseObjectTypeEnum objType)
        {
            _dbObjects.Add(new DatabaseObject(objName, objType));
        }

        public void AddDatabaseObject(string objName, string objType)
        {
            // The type name is matched case-insensitively; an unknown name becomes
            // DatabaseObjectTypeEnum.Null instead of throwing.
            _dbObjects.Add(new DatabaseObject(objName, DatabaseObjectTypeConvert.ToEnum(objType)));
        }
        #endregion

    }
}
