/*
 * SQL Server flavour of the OLE DB operator. It fixes the database type to SQL Server and supplies
 * T-SQL for catalog lookups, next-key calculation and the server clock. That SQL runs through the
 * inherited ExecuteTable, ExecuteScalar and Exists.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
namespace altaTec.Data
{
    class eOleDbSqlDbOperator : eOleDbDbOperator
    {
        public eOleDbSqlDbOperator() : this(string.Empty)
        { }

        public eOleDbSqlDbOperator(string connectionString)
        {
            _connectionString = connectionString;
            _dbType = eDatabaseTypes.SQLServer;
        }
        public override eDatabaseTypes DbType
        {
            get { return eDatabaseTypes.SQLServer; }
        }

        public override bool Exists(string name)
        {
            // No xtype filter is applied, so any kind of object in sysobjects counts, not only
            // tables. Quotes are doubled so the name stays one literal, and null becomes empty.
            return base.Exists("select * from sysobjects where name='" + (name ?? string.Empty).Replace("'", "''") + "'");
        }

        public override string[] GetTables()
        {
            // xtype 'U' restricts the list to user tables, ordered by name.
            DataTable dt = ExecuteTable("select name from sysobjects where xtype='U' order by name");
            string[] tables = new string[dt.Rows.Count];
            for (int m = 0; m < dt.Rows.Count; m++)
            {
                tables[m] = dt.Rows[m][0].ToString();
            }
            return tables;
        }

        public override int GetMaxID(string tableName, string keyField)
        {
            // isnull does the job nvl does for Oracle: an empty table gives 1, and a largest key
            // of 41 gives 42. Both names are inserted into the SQL text as given.
            string cmdText = string.Format("select isnull(max({0}),0)+1 from {1}", keyField, tableName);
            object result = ExecuteScalar(cmdText);
            return Convert.ToInt32(result);
        }

        public override System.Data.DataTable GetDbObjects()
        {
            return ExecuteTable(c_sql_tables_views);
        }

        public override System.Data.DataTable GetDbObjects(bool tables=true,bool views=true,bool procs=false)
        {
            return ExecuteTable(GetDbObjectsMsSqlSQL(tables,views,procs));
        }

        public override System.DateTime GetDbDate()
        {
            // getdate() returns the database server's current time.
            object result= ExecuteScalar("select getdate()");
            return Convert.ToDateTime(result);
        }
    }
}
