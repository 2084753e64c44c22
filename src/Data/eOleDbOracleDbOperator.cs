/*
 * Oracle flavour of the OLE DB operator. It fixes the database type to Oracle and supplies Oracle
 * SQL for catalog lookups, next-key calculation and the server clock. That SQL runs through the
 * inherited ExecuteTable, ExecuteScalar and Exists.
 */
using System;
using System.Data;

namespace altaTec.Data
{
    class eOleDbOracleDbOperator : eOleDbDbOperator
    {
        public eOleDbOracleDbOperator() : this(string.Empty)
        { }

        public eOleDbOracleDbOperator(string connectionString)
        {
            _connectionString = connectionString;
            _dbType = eDatabaseTypes.Oracle;
        }
        public override eDatabaseTypes DbType
        {
            get { return eDatabaseTypes.Oracle; }
        }
        public override bool Exists(string name)
        {
            // Single quotes in the name are doubled so it stays one string literal, and a null
            // name becomes empty. The lookup goes against the catalog view tab.
            return base.Exists("select * from tab where tname='" + (name ?? string.Empty).Replace("'", "''") + "'");
        }
        public override string[] GetTables()
        {
            DataTable dt = ExecuteTable("select tname from tab ");
            string[] tables = new string[dt.Rows.Count];
            for (int m = 0; m < dt.Rows.Count; m++)
            {
                tables[m] = dt.Rows[m][0].ToString();
            }
            return tables;
        }
        public override int GetMaxID(string tableName, string keyField)
        {
            // nvl turns the max of an empty table into 0, so the result there is 1; with a largest
            // key of 41 it is 42. Both names are inserted into the SQL text exactly as given.
            string cmdText = string.Format("select nvl(max({0}),0)+1 from {1}", keyField, tableName);
            object result = ExecuteScalar(cmdText);
            return Convert.ToInt32(result);
        }

        public override System.Data.DataTable GetDbObjects()
        {
            return ExecuteTable(c_oracle_tables_views);
        }

        public override System.Data.DataTable GetDbObjects(bool tables = true, bool views = true, bool procs = false)
        {
            return ExecuteTable(GetDbObjectsOracleSQL(tables, views, procs));
        }
        public override System.DateTime GetDbDate()
        {
            // Reads the database server's clock, not the local one.
            object result = ExecuteScalar("select sysdate from dual");
            return Convert.ToDateTime(result);
        }
    }
}
