/*
 * Produces DDL text for a DatabaseTable in SQL Server or Oracle syntax. The constructor snapshots
 * the table's name and column attributes into oldTable. Later edits to the table are compared with
 * that snapshot, together with each column's State, to emit rename, add, alter and drop
 * statements. GetCreateTableSQL and the alter statements share GetColumn. GetColumn maps each
 * column's generic type to the target database through SQLServerType or OracleType, then appends
 * length, precision, default and nullability.
 */
using System;
using System.Text;

namespace altaTec.Data
{
    public class TableBuilder
    {
        /// <summary>
        /// Live table whose current state is read each time SQL is generated.
        /// </summary>
        private DatabaseTable table;
        /// <summary>
        /// 数据库类型，如果不设置，默认为SQLServer数据库
        /// </summary>
        private DatabaseTypeEnum dbType = DatabaseTypeEnum.SQLServer;

        /// <summary>
        /// Filled once by CloneTable at construction and not refreshed afterwards.
        /// </summary>
        private DatabaseTable oldTable = new DatabaseTable(); // 原始的表对象
        public TableBuilder(DatabaseTable table)
        {
            this.table = table;
            CloneTable(); // 克隆当前表

        }
        /// <summary>
        /// 简单复制原始的表，以便在生成修改表脚本或更新中判断是否修改
        /// </summary>
        private void CloneTable()
        {
            // Copies name, nullability, length, type, scale and precision only; DefaultValue and
            // State are not copied.
            oldTable.TableName = table.TableName;
            DatabaseColumn src_col;
            DatabaseColumn new_col;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                new_col = new DatabaseColumn();
                src_col = (DatabaseColumn)table.Columns[i];
                new_col.Name = src_col.Name;
                new_col.IsNull = src_col.IsNull;
                new_col.Length = src_col.Length;
                new_col.Type = src_col.Type;
                new_col.Scale = src_col.Scale;
                new_col.Precision = src_col.Precision;
                oldTable.Columns.Add(new_col);
            }
        }

        public DatabaseTypeEnum DbType
        {
            get { return dbType; }
            set { dbType = value; }
        }

        /// <summary>
        /// 表名是否更新，如果更新，则返回真
        /// </summary>
        public bool TableNameUpdated
        {
            get
            {
                // Ordinal, case-sensitive comparison with the name captured at construction.
                if (table.TableName == oldTable.TableName)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public void Compare()
        {
        }

        public string[] GetAlterTableSQL()
        {
            // Routes to GetSqlAlterTableSQL for every dbType; that method branches on dbType
            // itself.
            return GetSqlAlterTableSQL();

        }

        public bool RenameTable() 
        {
            switch (dbType)
            {
                case DatabaseTypeEnum.SQLServer:
                    break;
                case DatabaseTypeEnum.Oracle:
                    break;

            }
            return false;
        }

        /// <summary>
        /// 获取重命名表的SQL命令
        /// </summary>
        /// <returns></returns>
        public string GetRenameTableSQL()
        {
            // SQL Server gets a call to sp_rename with the old and new names, and Oracle gets
            // alter table ... rename to. Any other dbType returns the empty string.
            string strAlter = "";
            switch (dbType)
            {
                case DatabaseTypeEnum.SQLServer:
                    strAlter = "sp_rename '"+oldTable.TableName+"','"+table.TableName+"'";
                    break;
                case DatabaseTypeEnum.Oracle:
                    strAlter = "alter table " + oldTable.TableName + " rename to " + table.TableName;
                    break;

            }
            return strAlter;
        }

        private string[] GetSqlAlterTableSQL()
        {
            System.Collections.ArrayList list = new System.Collections.ArrayList();

            // The rename comes first because every statement after it refers to the table by its
            // new name.
            if (table.TableName != oldTable.TableName)
            {
                list.Add(GetRenameTableSQL());
            }
            string strAlter;
            // Statements follow column order; a column in any state other than New, Updated or
            // Deleted adds nothing.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DatabaseColumn col = (DatabaseColumn)table.Columns[i];
                switch (col.State)
                {
                    case EditStateEnum.New:
                        list.Add("alter table " + table.TableName + " add " + GetColumn(col));
                        break;
                    case EditStateEnum.Updated:
                        // The snapshot column is looked up by the same index, so column i of the
                        // table must still correspond to column i taken at construction.
                        DatabaseColumn oldCol = (DatabaseColumn)oldTable.Columns[i];
                        if (col.Name != oldCol.Name) // 列被重命名
                        {
                            // The rename is emitted before the modify statement because that
                            // statement names the column by its new name. Oracle uses rename
                            // column; SQL Server uses sp_rename with the COLUMN type.
                            list.Add(dbType == DatabaseTypeEnum.Oracle
                                ? "alter table " + table.TableName + " rename column " + oldCol.Name + " to " + col.Name
                                : "sp_rename '" + table.TableName + "." + oldCol.Name + "','" + col.Name + "','COLUMN'");
                        }
                        // Every Updated column gets its full definition restated, even when only
                        // the name changed: modify for Oracle, alter column otherwise.
                        strAlter = "alter table " + table.TableName + (dbType == DatabaseTypeEnum.Oracle ? " modify " : " alter column ") + GetColumn(col);
                        list.Add(strAlter);
                        break;
                    case EditStateEnum.Deleted:
                        // The drop names the column by its current Name.
                        list.Add("alter table " + table.TableName + " drop column " + col.Name);
                        break;
                }

            }
            return (string[])list.ToArray(typeof(string));
        }

        public string GetCreateTableSQL()
        {
            StringBuilder strCreate = new StringBuilder();

            // Columns are joined with " ," and the last is closed with " )", so two columns give
            // "Create table T(a int not null ,b varchar(20) null )".
            strCreate.Append("Create table " + table.TableName + "(");
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DatabaseColumn col = (DatabaseColumn)table.Columns[i];
                strCreate.Append(GetColumn(col));
                if (i < table.Columns.Count - 1)
                {
                    strCreate.Append(" ,");
                }
                else
                {
                    strCreate.Append(" )");
                }
            }
            return strCreate.ToString();
        }

        /// <summary>
        /// 由一般类型转换成SQL Server类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string SQLServerType(string type)
        {
            
            // Names other than the three listed pass through unchanged, so int or nvarchar are
            // used as given.
            string colType = type.ToString();
            switch (colType)
            {
                case "number":
                    colType = "numeric";
                    break;
                case "varchar2":
                    colType = "varchar";
                    break;
                case "date":
                    colType = "datetime";
                    break;
            }
            return colType;

        }
        /// <summary>
        /// 由一般类型转换成Oracle类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string OracleType(string type)
        {
            // int and bigint both become number; other names pass through unchanged.
            string colType = type.ToString();
            switch (colType)
            {
                case "int":
                case "bigint":
                    colType = "number";
                    break;
                case "varchar":
                    colType = "varchar2";
                    break;
                case "datetime":
                    colType = "date";
                    break;
            }
            return colType;
        }
        /// <summary>
        /// 根据类型信息获取字段的类型属性
        /// </summary>
        /// <returns></returns>
        private string GetColumnProperty(DatabaseColumn col)
        {
            StringBuilder s = new StringBuilder();
            // Any dbType other than Oracle is treated as SQL Server.
            switch (dbType)
            {
                case DatabaseTypeEnum.Oracle:
                    s.Append(OracleType(col.Type));
                    break;
                default:
                    s.Append(SQLServerType(col.Type)); // 默认为SQLServer
                    break;
            }
            // The size suffix is chosen from the untranslated col.Type. So "varchar" with Length
            // 50 becomes varchar(50) on SQL Server and varchar2(50) on Oracle, while "int" mapped
            // to Oracle number gets no precision.
            switch (col.Type)
            {
                case "varchar":
                case "char":
                case "nvarchar":
                case "nchar":
                case "varchar2":
                    s.Append("(" + Convert.ToString(col.Length) + ")");
                    break;
                case "decimal":
                case "numeric":
                case "number":
                    s.Append("(" + col.Precision.ToString() + "," + col.Scale.ToString() + ")");
                    break;
                default:
                    break;
            }
            // DefaultValue must not be null, since its Length is read. The text "sysdate", in any
            // case, becomes sysdate on Oracle and getdate() otherwise; any other default is
            // inserted as written inside default(...).
            if(col.DefaultValue.Length>0)
            {
                s.Append(" default(");

                if(col.DefaultValue.ToLower()=="sysdate")
                {
                    s.Append(dbType == DatabaseTypeEnum.Oracle ? "sysdate" : "getdate()");
                }
                else
                {
                    s.Append(col.DefaultValue);
                }

                s.Append(")");
            }

            // For example, a non-null column typed number with Precision 8, Scale 0 and default 0
            // yields "numeric(8,0) default(0) not null" on SQL Server.
            if (col.IsNull)
            {
                s.Append(" null");
            }
            else
            {
                s.Append(" not null");
            }

            return s.ToString();
            
        }

        private string GetColumn(DatabaseColumn col)
        {
            // The definition is the column name, one space, then the text from GetColumnProperty.
            string s=col.Name + " " + GetColumnProperty(col);

           
            return s;
        }
    }
}
