/*
 * Reads one page of rows from a single table through OLE DB and returns it as a DataTable, an
 * XmlDocument or an open reader. Callers set the table, columns, filter, sort and paging through
 * the properties, then BuildSQL turns them into a select in m_sql and an executor runs that text.
 * The overloads that take SQL skip BuildSQL and run the given text instead. Paging happens
 * client-side by skipping m_startRow rows and keeping at most m_pageSize, although GetXML can hand
 * paging to a stored procedure instead. Failures are caught, their message is stored for ErrDesc,
 * and a null or empty result is returned.
 */
using System;
using System.Data.OleDb;
using System.Xml;
using System.Data;
using System.Text;

namespace altaTec.Data
{
    public class DataGetter
    {
        /// <summary>
        /// Command text shared between the builders (BuildSQL, GetXML) and the executors
        /// (ExecuteSql, GetXMLString). Each public call overwrites it, so calls on one instance
        /// must not overlap.
        /// </summary>
        protected string m_sql;
        protected int m_pageSize = 10;
        protected int m_pageNumber = 1;
        protected int m_pageCount = 0;

        protected string m_connString;

        private string m_selectColumns = "*";
        private string m_where = "";
        private string m_orderBy = "";
        private string m_tableName = "";
        private string m_primaryKey = "id";

        /// <summary>
        /// Selects which paging command GetXML(true) builds; SQL Server is the starting value.
        /// </summary>
        private DatabaseTypeEnum m_dbType = DatabaseTypeEnum.SQLServer;
        private int m_recordCount = 0;
        /// <summary>
        /// Counts the rows written by the last GetXMLString call; ExecuteSql does not update it.
        /// </summary>
        private int m_selectedCount = 0;
        /// <summary>
        /// Zero-based number of rows to skip, set only by BuildSQL. GetData(sql) and the
        /// database-paging path of GetXML reuse whatever an earlier BuildSQL left here, which is 0
        /// on a new instance.
        /// </summary>
        private int m_startRow = 0;
        /// <summary>
        /// Holds the last failure message; successful calls leave it unchanged, so check the return
        /// value before reading it.
        /// </summary>
        private string m_errDesc = "";

        public DataGetter(string connectionString)
        {
            m_connString = connectionString;
        }

        public DataGetter(string connectionString, DatabaseTypeEnum dbType)
        {
            m_connString = connectionString;
            m_dbType = dbType;
        }

        public string TableName
        {
            get { return m_tableName; }
            set { m_tableName = value; }
        }

        public string Key
        {
            get { return m_primaryKey; }
            set { m_primaryKey = value; }
        }

        public string SelectColumns
        {
            get { return m_selectColumns; }
            set { m_selectColumns = value; }
        }

        public string Where
        {
            get { return m_where; }
            set { m_where = value; }
        }

        public string OrderBy
        {
            get { return m_orderBy; }
            set { m_orderBy = value; }
        }

        public int PageSize
        {
            get { return m_pageSize; }
            set { m_pageSize = value; }
        }

        public int PageNumber
        {
            // Page numbers are one-based: page 1 gives m_startRow 0 in BuildSQL.
            get { return m_pageNumber; }
            set { m_pageNumber = value; }
        }

        public int PageCount
        {
            get { return m_pageCount; }
        }

        public int RecordCount
        {
            get { return m_recordCount; }
        }

        public int SelectedCount
        {
            get { return m_selectedCount; }
        }

        public string ErrDesc
        {
            get { return m_errDesc; }
        }

        /// <summary>
        /// Runs the caller's SQL, but the result is still trimmed with the current m_startRow and
        /// m_pageSize, which this overload does not recompute.
        /// </summary>
        public DataTable GetData(string sql)
        {
            m_sql = sql;
            return ExecuteSql();
        }

        public DataTable GetData()
        {
            // BuildSQL must run first because it writes m_sql and also recomputes m_startRow from
            // the page settings.
            BuildSQL();
            return ExecuteSql();
        }

        /// <summary>
        /// Fills a DataTable with the whole result of m_sql and then cuts it down to the current
        /// page in memory, so every row of the result is fetched even for a late page.
        /// </summary>
        private DataTable ExecuteSql()
        {
            OleDbConnection conn = new OleDbConnection(m_connString);
            try
            {
                conn.Open();
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = conn;
                cmd.CommandText = m_sql;
                DataTable dtbl = new DataTable();
                // The table takes m_tableName even when explicit SQL is run.
                dtbl.TableName = m_tableName;
                OleDbDataAdapter adapter = new OleDbDataAdapter();
                adapter.SelectCommand = cmd;
                adapter.Fill(dtbl);
                // Example: page size 10 and page 3 give m_startRow 20. With 25 rows the first 20
                // are removed and 5 remain; with 15 rows the table is cleared because no row lies
                // past row 20.
                if (m_startRow < dtbl.Rows.Count)
                {
                    for (int i = 0; i < m_startRow; i++) dtbl.Rows.RemoveAt(0);
                }
                else
                {
                    dtbl.Rows.Clear();
                }
                // Drops rows from the end until at most m_pageSize remain; a page size of 0 or
                // less empties the table.
                while (dtbl.Rows.Count > m_pageSize)
                {
                    dtbl.Rows.RemoveAt(dtbl.Rows.Count - 1);
                }

                return dtbl;
            }
            catch (Exception e)
            {
                // On any failure the message is kept for ErrDesc and null is returned, and the
                // finally block still closes the connection.
                m_errDesc = e.Message;
                return null;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Builds the XML text with two queries over one connection. The first counts all matching
        /// rows; the second runs m_sql and writes a header element with each column's type, then
        /// the data rows of the current page.
        /// </summary>
        private string GetXMLString()
        {
            StringBuilder strXML = new StringBuilder("<?xml version='1.0' encoding='gb2312'?>\r\n<root>\r\n");
            // With no select columns nothing is queried and an empty string is returned, which
            // GetXML turns into an empty document.
            if (m_selectColumns.Length == 0) return string.Empty;

            OleDbConnection conn = new OleDbConnection(m_connString);
            try
            {
                conn.Open();
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = conn;
                // Uses the same where-prefix rule as BuildSQL: a filter already starting with
                // "where" is appended as it is, otherwise " where " is added. An empty filter
                // counts the whole table.
                cmd.CommandText = "select count(*) from " + m_tableName + (m_where.Length == 0 ? "" : (m_where.Trim().ToLower().StartsWith("where") ? " " : " where ") + m_where);
                OleDbDataReader dr = cmd.ExecuteReader();
                // If the count query returns no row, m_recordCount keeps its previous value.
                if (dr.Read()) m_recordCount = Convert.ToInt32(dr[0]);
                dr.Close();

                strXML.AppendLine("<table name='" + m_tableName + "' key='" + m_primaryKey + "'>" +
                    "<count>" + Convert.ToString(m_recordCount) + "</count>" +
                    "</table>");

                cmd.CommandText = m_sql;
                dr = cmd.ExecuteReader();

                int r = 0;
                // This first element named after the table comes before the data rows; it lists
                // every column with an empty value and its type's full name, e.g. System.Int32.
                strXML.AppendLine("<"+m_tableName+" state=''>");
                for (int i = 0; i < dr.FieldCount; i++)
                    strXML.AppendLine("<" + dr.GetName(i) + " type='" + dr.GetFieldType(i).FullName + "'></" + dr.GetName(i) + ">");
                strXML.AppendLine("</" + m_tableName + ">");
                
                m_selectedCount = 0;
                while (dr.Read())
                {
                    // Rows before m_startRow are read and skipped; with m_startRow 20, the counter
                    // r must reach 20 before output starts.
                    if (r >= m_startRow)
                    {
                        strXML.AppendLine("<" + m_tableName + " state=''>");
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            string fieldValue = dr[i].ToString();
                            switch (dr.GetFieldType(i).Name)
                            {
                                case "String":
                                    // String values containing <, > or & are wrapped in CDATA, so
                                    // a<b becomes <![CDATA[a<b]]>. Values of other types are
                                    // written as their ToString text.
                                    if (fieldValue.IndexOf('>') > -1 || fieldValue.IndexOf('<') > -1 || fieldValue.IndexOf('&') > -1)
                                        fieldValue = "<![CDATA[" + fieldValue + "]]>";
                                    break;
                            }
                            strXML.AppendLine("<" + dr.GetName(i) + ">" + fieldValue + "</" + dr.GetName(i) + ">");
                        }
                        strXML.AppendLine("</" + m_tableName + ">");
                        m_selectedCount++;
                    }

                    // Stops once a full page has been written, so with page size 10 at most 10
                    // data rows follow the header element.
                    if (m_selectedCount >= m_pageSize) break;

                    r++;
                }
                dr.Close();
                strXML.AppendLine("</root>");
                return strXML.ToString();
            }
            catch (Exception e)
            {
                // Errors yield an empty string with the message in ErrDesc; the connection is
                // closed in finally either way.
                m_errDesc = e.Message;
                return string.Empty;
            }
            finally
            {
                conn.Close();
            }
        }

        public XmlDocument GetXML()
        {
            // Defaults to letting the database page the result.
            return GetXML(true);
        }

        public XmlDocument GetXML(bool isPagingByDB)
        {
            XmlDocument xmlDoc = new XmlDocument();
            if (isPagingByDB)
            {
                switch (m_dbType)
                {
                    case DatabaseTypeEnum.Oracle:
                        m_sql = "";
                        break;
                    case DatabaseTypeEnum.SQLServer:
                        // Builds a call to a stored procedure named pagers with the page number,
                        // page size and the quoted key, columns, table, filter and order. Example:
                        // page 2 of size 10 on table t keyed id, all columns, no filter and no
                        // order gives pagers 2,10,'id','*','t','1=1',''.
                        m_sql = "pagers " + m_pageNumber.ToString() + "," + m_pageSize.ToString() + "," +
                            QuoteLiteral(m_primaryKey) + "," + QuoteLiteral(m_selectColumns) + "," + QuoteLiteral(m_tableName) + "," +
                            QuoteLiteral(m_where.Length == 0 ? "1=1" : m_where) + "," + QuoteLiteral(m_orderBy);
            
                        break;
                }
            }
            else
            {
                // Client-side paging: BuildSQL writes a plain select and sets m_startRow, and
                // GetXMLString then skips and limits the rows itself.
                BuildSQL();
            }
            string xmlString = GetXMLString();
            // When GetXMLString returns an empty string (on failure or with no columns), a new
            // empty XmlDocument is returned, so LoadXml is never given empty text.
            if (xmlString.Length > 0) xmlDoc.LoadXml(xmlString);
            return xmlDoc;
        }

        /// <summary>
        /// Wraps text in single quotes and doubles any quote inside it, so O'Neil becomes 'O''Neil'
        /// and null becomes ''.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "'" + (value == null ? "" : value.Replace("'", "''")) + "'";
        }

        /// <summary>
        /// Overwrites the instance's query settings with the arguments, so later calls without
        /// arguments reuse them.
        /// </summary>
        public XmlDocument GetXML(bool isPagingByDB, string tableName, string key, string select,
            string where, string orderBy, int pageNumber, int pageSize)
        {
            this.m_tableName = tableName;
            this.m_primaryKey = key;
            this.m_selectColumns = select;
            this.m_where = where;
            this.m_orderBy = orderBy;
            this.m_pageNumber = pageNumber;
            this.m_pageSize = pageSize;

            return GetXML(isPagingByDB);
        }

        /// <summary>
        /// Returns an open reader over BuildSQL's select, with no paging trim applied.
        /// CommandBehavior.CloseConnection closes the connection when the reader closes, so the
        /// caller must close or dispose the reader.
        /// </summary>
        public OleDbDataReader GetOleDbDataReader()
        {
            OleDbConnection conn = new OleDbConnection(m_connString);
            try
            {
                BuildSQL();
                conn.Open();
                OleDbCommand cmd = new OleDbCommand();
                cmd.CommandText = m_sql;
                cmd.Connection = conn;
                OleDbDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return dr;
            }
            catch (Exception e)
            {
                // On failure the connection is closed here, since no reader exists to own it, and
                // null is returned.
                m_errDesc = e.Message;
                conn.Close();
                return null;
            }
        }

        /// <summary>
        /// Works like the parameterless overload but runs the given text without touching m_sql or
        /// m_startRow.
        /// </summary>
        public OleDbDataReader GetOleDbDataReader(string sql)
        {
            OleDbConnection conn = new OleDbConnection(m_connString);
            try
            {
                conn.Open();
                OleDbCommand cmd = new OleDbCommand();
                cmd.CommandText = sql;
                cmd.Connection = conn;
                OleDbDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return dr;
            }
            catch (Exception e)
            {
                m_errDesc = e.Message;
                conn.Close();
                return null;
            }
        }

        /// <summary>
        /// Composes "select columns from table", an optional where clause and an optional order by
        /// clause into m_sql, and sets m_startRow to size * (page - 1): size 10 and page 3 give 20.
        /// With a page size of 0 or less, m_startRow is left unchanged.
        /// </summary>
        private void BuildSQL()
        {
            if (m_pageSize > 0) m_startRow = m_pageSize * (m_pageNumber - 1);

            m_sql = "select " + m_selectColumns + " from " + m_tableName;
            if (m_where.Length > 0)
            {
                // The filter is trimmed and lower-cased only for the comparison, so " WHERE a=1"
                // is appended as written and "a=1" becomes " where a=1".
                if (m_where.Trim().ToLower().StartsWith("where")) m_sql += " " + m_where;
                else m_sql += " where " + m_where;
            }
            if (m_orderBy.Length > 0) m_sql += " order by " + m_orderBy;
        }
    }
}
