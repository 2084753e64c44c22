/*
 * Lists the tables and views of a database. Fill(DatabaseConnectionInfo) opens an OLE DB
 * connection with the stored connection string and runs the catalogue query that GetQuerySql picks
 * for DbType. It hands the first result table to Fill(DataTable), which turns each row into a
 * DatabaseObject in Objects. Exist then searches that list by name.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;
using System.Data.OleDb;

namespace altaTec.Data
{
    public class DatabaseObjectReader
    {
        public IList<DatabaseObject> Objects
        {
            get { return m_objectList; }
        }

        public string QuerySql
        {
            get { return GetQuerySql(); }
        }

        public DatabaseTypeEnum DbType
        {
            get { return this.m_type; }
            set { this.m_type = value; }
        }

        /// <summary>
        /// Grows with every Fill call and is never cleared, so filling twice lists each object
        /// twice.
        /// </summary>
        private IList<DatabaseObject> m_objectList = new List<DatabaseObject>();
        private DatabaseTypeEnum m_type = DatabaseTypeEnum.SQLServer;

        public string GetQuerySql()
        {
            string v_sql = "";
            switch (this.m_type)
            {
                case DatabaseTypeEnum.Oracle:
                    v_sql = "select tname,tabtype from tab";
                    break;
                case DatabaseTypeEnum.SQLServer:
                    // Both queries return the object name first and its type text second, which is
                    // the layout Fill(DataTable) reads by position. Any engine other than Oracle
                    // uses this SQL Server query.
                    v_sql = "select name,case xtype when 'U' then 'TABLE' else 'VIEW' end from sysobjects where xtype='U' or xtype='V' order by xtype,name";
                    break;
                default:
                    v_sql = "select name,case xtype when 'U' then 'TABLE' else 'VIEW' end from sysobjects where xtype='U' or xtype='V' order by xtype,name";
                    break;
            }

            return v_sql;
        }

        public void Fill(DataTable dTable)
        {
            DatabaseObject m_object;
            foreach (DataRow dr in dTable.Rows)
            {
                m_object = new DatabaseObject();
                m_object.Name = dr[0].ToString();
                // Both the word and the one-letter type code are accepted. Any other text,
                // including an empty or DBNull value, is taken as a Table.
                switch (Convert.ToString(dr[1]).ToLower())
                {
                    case "table":
                    case "u":
                        m_object.Type = DatabaseObjectTypeEnum.Table;
                        break;
                    case "view":
                    case "v":
                        m_object.Type = DatabaseObjectTypeEnum.View;
                        break;
                    default:
                        m_object.Type = DatabaseObjectTypeEnum.Table;
                        break;
                }
                m_objectList.Add(m_object);
            }
        }

        public bool Fill(DatabaseConnectionInfo dbInfo)
        {
            OleDbConnection oleDbConnection = new OleDbConnection();
            // The reader's type is replaced by the connection's type before the query is chosen.
            // The connection string is used as stored, so it must be a full OLE DB string with a
            // Provider.
            this.m_type = dbInfo.DBType;
            oleDbConnection.ConnectionString = dbInfo.ConnectionString;
            try
            {
                oleDbConnection.Open();

                OleDbCommand oleDbCommand = new OleDbCommand();
                oleDbCommand.Connection = oleDbConnection;
                oleDbCommand.CommandText = GetQuerySql();

                OleDbDataAdapter dbd = new OleDbDataAdapter();
                DataSet dataSet = new DataSet();
                dbd.SelectCommand = oleDbCommand;
                dbd.Fill(dataSet);
                dbd.Dispose();
                if (dataSet.Tables.Count > 0)
                {
                    Fill(dataSet.Tables[0]);
                    return true;
                }
                return false;
            }
            catch
            {
                // Any failure, from opening the connection to running the query, is reported only
                // as false.
                return false;
            }
            finally
            {
                // Runs on every path, including the early returns, so the connection is closed
                // however the method exits.
                oleDbConnection.Close();
            }
        }
        /// <summary>
        /// 判断对象是否存在
        /// </summary>
        /// <param name="objName"></param>
        /// <returns></returns>
        public bool Exist(string objName)
        {
            foreach (DatabaseObject m in m_objectList)
            {
                // Exact, case-sensitive comparison.
                if (m.Name == objName)
                    return true;
            }
            return false;
        }
    }
}
