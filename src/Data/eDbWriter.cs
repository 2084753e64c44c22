/*
 * Applies row changes described in XML to a database. XmlToTable turns each child element of the
 * document root into one DataTable. It takes column types from the XML, or from the live table
 * when the XML lists none, and marks each row Added, Modified or Deleted from its state attribute.
 * Save converts all tables first, then opens the operator's connection. It optionally checks each
 * table against the database schema, saves the tables in document order, and closes the connection
 * even if a save throws.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;

namespace altaTec.Data
{
    /// <summary>
	/// eDbWriter 的摘要说明。
	/// 功能：执行xml代表的sql数据包到数据库中。
    /// </summary>
	public class eDbWriter
	{
		private string _connectionString;
        private eDbcnProviders _provider = eDbcnProviders.OleDbForSql;

		public eDbWriter(string connectionString, string dbType, string provider)
		{
            _connectionString = connectionString;
            _provider = DataCommon.ToDbcnProvider(dbType, provider);
		}
        public eDbWriter(string connectionString, eDbcnProviders provider)
        {
            _connectionString = connectionString;
            _provider = provider;
        }

        public void Save(XmlDocument xmlDoc)
        {
            // Schema checking is on unless the two-argument overload is called with false.
            Save(xmlDoc, true);
        }

        public void Save(XmlDocument xmlDoc, bool isCheckTableSchema)
        {
            DataSet ds = new DataSet();
            // All XML is converted before a connection is opened, so a malformed table element
            // throws before anything is saved.
            XmlNodeList xmlNodes = xmlDoc.DocumentElement.ChildNodes;
            foreach (XmlNode xmlNode in xmlNodes)
            {
                DataTable dt = XmlToTable(xmlNode);
                ds.Tables.Add(dt);
            }
            eDbManager dbMan = new eDbManager(_connectionString, _provider);
            eDbOperator dbOp = dbMan.CreateDbOperator();
            dbOp.OpenConnection();
            try
            {
                for (int i = 0; i < ds.Tables.Count; i++)
                {
                    if (isCheckTableSchema)
                    {
                        dbOp.CheckTableSchema(ds.Tables[i], ds.Tables[i].TableName);
                    }
                    dbOp.Save(ds.Tables[i]);
                }
            }
            finally
            {
                dbOp.CloseConnection();
            }
        }

        public void Save(string xmlString)
        {
            Save(xmlString, true);
        }

        public void Save(string xmlString, bool isCheckTableSchema)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched while
            // loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlString);
            Save(xmlDoc, isCheckTableSchema);
        }

        //XmlToTABLE

        private DataTable XmlToTable(XmlNode xmlNode)
        {
            string tableName = "";
            string key = "";
            // Both name and key attributes are required. For example, name="Orders" key="Id,Line"
            // yields a table Orders with a two-column primary key; "Id;Line" gives the same key.
            if (xmlNode.Attributes["name"] == null)
            {
                throw new Exception("err01:格式错误-未读取到表名!");
            }
            tableName = xmlNode.Attributes["name"].Value;

            if (xmlNode.Attributes["key"] == null)
            {
                throw new Exception("err02:格式错误-未读取到关键字");
            }
            key = xmlNode.Attributes["key"].Value;

            DataTable dt = new DataTable(tableName);
            // A columns child is required. Each of its children names a column by its element name
            // and gives the column type in a type attribute.
            XmlNodeList columnNodeList = xmlNode.SelectSingleNode("columns").ChildNodes;
            XmlNodeList rowNodeList = xmlNode.SelectNodes("row");
            if (columnNodeList.Count > 0)
            {
                for (int i = 0; i < columnNodeList.Count; i++)
                {
                    string type=columnNodeList[i].Attributes["type"].Value;
                    dt.Columns.Add(columnNodeList[i].Name, TypeConvertor.ToNetType(DataCommon.ToDbType(type)));
                }
            }
            else
            {
                // When the columns element is empty, the schema comes from the database: the
                // condition 1=2 matches no rows, so Fill adds only the columns.
                eDbManager dbMan = new eDbManager(_connectionString, _provider);
                eDataAdapter da = dbMan.CreateDataAdapter();
                da.SelectCommandText = "select * from " + tableName + " where 1=2";
                da.Fill(dt);
            }

            string[] keys = key.Split(new char[] { ',', ';' });
            DataColumn[] pks = new DataColumn[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                pks[i] = dt.Columns[keys[i]];
            }
            dt.PrimaryKey = pks;
            // Rows whose state is not one of these four codes are skipped. Because of ToLower,
            // "ADD" and "add" are treated alike.
            List<string> states=new List<string>{"add","del","mod","ovr"};
            for (int i = 0; i < rowNodeList.Count; i++)
            {
                string state = rowNodeList[i].Attributes["state"].Value.ToLower();
                if (states.Contains(state))
                {
                    DataRow dr = dt.NewRow();
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        // Values are read by position: the j-th child of a row element fills the
                        // j-th column, so row children must follow column order. A child with no
                        // content becomes DBNull.
                        XmlNode node = rowNodeList[i].ChildNodes[j].FirstChild;
                        if (node == null)
                        {
                            dr[j] = DBNull.Value;
                        }
                        else
                        {
                            dr[j] = node.Value;
                        }
                    }
                    dt.Rows.Add(dr);
                    // AcceptChanges makes the row Unchanged, so the following call sets exactly
                    // the state the XML asks for. Delete on an Unchanged row marks it Deleted
                    // instead of removing it, so the save issues a delete.
                    dr.AcceptChanges();
                    switch (state)
                    {
                        case "add":
                            dr.SetAdded();
                            break;
                        case "mod":
                            dr.SetModified();
                            break;
                        case "del":
                            dr.Delete();
                            break;
                        case "ovr":
                            // ovr replaces a row: the original is marked Deleted and an identical
                            // copy is marked Added, so saving produces a delete followed by an
                            // insert with the same values.
                            DataRow dr1 = dt.NewRow();
                            foreach (DataColumn dc in dt.Columns)
                            {
                                dr1[dc] = dr[dc];
                            }
                            dr.Delete();
                            dt.Rows.Add(dr1);
                            dr1.AcceptChanges();
                            dr1.SetAdded();
                            break;
                    }
                }
            }

            return dt;
        }

    }
}
