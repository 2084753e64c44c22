/*
 * Describes a table layout for editing in a property grid. DatabaseTable holds the table name and
 * a list of DatabaseColumn entries, and each column carries its name, type, size, nullability and
 * an edit state. The state starts as New, and ResetState marks a column as Default. From Default,
 * a property change moves it to Updated, while Drop moves it to Deleted. ColumnConverter offers
 * the type names from TableFieldType.TypeArray as a fixed drop-down for the Type property.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace altaTec.Data
{
    /// <summary>
    /// 表结构定义类
    /// </summary>
    public class DatabaseTable
    {
        #region 属性定义
        /// <summary>
        /// Holds the DatabaseColumn items added by AddColumn; as an ArrayList it does not enforce
        /// that item type.
        /// </summary>
        protected ArrayList m_columns = new ArrayList();
        protected string m_tableName = "";

        public DatabaseTable()
        {
        }
        public DatabaseTable(string tableName)
        {
            m_tableName = tableName;
        }

        [Category("数据库")]
        [ReadOnly(false)]
        [DisplayName("表名")]
        public string TableName
        {
            set { m_tableName = value; }
            get { return m_tableName; }
        }

        [Browsable(false)]
        public ArrayList Columns
        {
            get { return m_columns; }
        }
        #endregion

        public void AddColumn(string colName, string colType, int colLength)
        {
            // Type and length are stored as given: unlike the Type setter, this path does not
            // lowercase the type or apply a default length.
            DatabaseColumn m_column = new DatabaseColumn(colName, colType, colLength);
            m_columns.Add(m_column);
        }

        public void AddColumn(string colName, string colType)
        {
            DatabaseColumn m_column = new DatabaseColumn(colName, colType);
            m_columns.Add(m_column);
        }
    }

    /// <summary>
    /// 列信息
    /// </summary>
    public class DatabaseColumn
    {
        #region 属性定义
        private string m_colName = "";
        private string m_colType = "";
        /// <summary>
        /// Defaults used when a constructor supplies no length, scale or precision.
        /// </summary>
        private int m_colLength = 50;
        private int m_scale = 0;
        private int m_precision = 19;
        private bool m_isNull = true;
        /// <summary>
        /// New for a freshly built column. Only ResetState moves it to Default, and only from
        /// Default can later edits mark it Updated or Deleted.
        /// </summary>
        private EditStateEnum state = EditStateEnum.New;

        //添加默认值
        private string _default = "";
        #endregion

        #region Public member variable
        public DatabaseColumn(string name, string type, int length)
        {
            m_colName = name;
            m_colType = type;
            m_colLength = length;
        }

        public DatabaseColumn(string name, string type)
        {
            m_colName = name;
            m_colType = type;
        }

        public DatabaseColumn(string name)
        {
            m_colName = name;
            m_colType = "varchar";
        }

        public DatabaseColumn()
        {
        }

        [Category("状态")]
        [ReadOnly(true)]
        [DisplayName("编辑状态")]
        public EditStateEnum State
        {
            get { return state; }
        }

        [Category("列属性")]
        [ReadOnly(false)]
        [DisplayName("列名")]
        public string Name
        {
            // Trims the name; a null value throws.
            set { m_colName = value.Trim(); this.Update(); }
            get { return m_colName; }
        }

        [Category("列属性")]
        [ReadOnly(false)]
        [DisplayName("类型")]
        [TypeConverter(typeof(ColumnConverter))]
        public string Type
        {
            set
            {
                // The type is lowercased and its default length applied, which overwrites any
                // earlier Length, so set Type before Length. Example: "INT" becomes "int" with
                // length 4.
                m_colType = value.ToLower(); this.SetDefaultLength();
                this.Update();
            }
            get { return m_colType; }
        }

        [Category("列属性")]
        [ReadOnly(false)]
        [DisplayName("长度")]
        public int Length
        {
            set
            {
                // Only character types accept a new length; for any other type the assignment is
                // silently ignored. For example, Length = 10 on an "int" column leaves it at 4.
                switch (m_colType)
                {
                    case "varchar":
                    case "varchar2":
                    case "char":
                    case "nvarchar":
                    case "nchar":
                        m_colLength = value; this.Update();
                        break;
                    default:
                        break;
                }
            }
            get { return m_colLength; }
        }

        [Category("列属性")]
        [ReadOnly(false)]
        [DisplayName("小数位数")]
        public int Scale
        {
            set { m_scale = value; this.Update(); }
            get { return m_scale; }
        }

        [Category("列属性")]
        [ReadOnly(false)]
        [DisplayName("精度")]
        public int Precision
        {
            set { m_precision = value; this.Update(); }
            get { return m_precision; }
        }

        [Category("列属性")]
        [ReadOnly(false)]
        [DisplayName("允许空")]
        public bool IsNull
        {
            set { m_isNull = value; this.Update(); }
            get { return m_isNull; }
        }

        /// <summary>
        /// 默认值
        /// </summary>
        [Browsable(false)]
        public string DefaultValue
        {
            get
            {
                return this._default;
            }
            set
            {
                // Unlike the other setters this does not call Update, so changing the default
                // leaves the edit state as it was.
                this._default = value;
            }
        }
        #endregion

        private void SetDefaultLength()
        {
            // These lengths match TableFieldType.LengthArray for the same names. Types not listed,
            // such as nvarchar, keep their current length.
            switch (m_colType)
            {
                case "int":
                    m_colLength = 4;
                    break;
                case "bigint":
                    m_colLength = 8;
                    break;
                case "datetime":
                    m_colLength = 8;
                    break;
                case "char":
                    m_colLength = 50;
                    break;
                case "varchar":
                    m_colLength = 50;
                    break;
                case "text":
                    m_colLength = 16;
                    break;
                case "numeric":
                    m_colLength = 19;
                    break;
                default:
                    break;
            }
        }

        private void Update()
        {
            // Only a Default column becomes Updated. New, Updated and Deleted columns keep their
            // state, so an edit never revives a dropped column.
            if (this.state == EditStateEnum.Default)
                this.state = EditStateEnum.Updated;
        }

        /// <summary>
        /// 当前对象已经被删除
        /// </summary>
        /// <returns>false:就绪，true:已经被删除</returns>
        public bool Drop()
        {
            // Returns false without changing anything for a column that is New, Updated or already
            // Deleted.
            if (this.state == EditStateEnum.Default)
            {
                this.state = EditStateEnum.Deleted;
                return true;
            }
            return false;
        }

        public void ResetState()
        {
            this.state = EditStateEnum.Default;
        }
    }


    class ColumnConverter : StringConverter
    {
        // Override the GetStandardValuesSupported method of TypeConverter to
        // specify that this converter provides a list of standard values from
        // which to pick.
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        // Override the GetStandardValues method of TypeConverter to populate the 
        // list of standard values.
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Offers the names in TableFieldType.TypeArray; because the list is exclusive, the
            // grid lets the user pick only these.
            return new StandardValuesCollection(TableFieldType.TypeArray);
        }

        // Override the GetStandardValuesExclusive method of TypeConverter to specify that
        // the list of standard values is an exclusive list.
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
