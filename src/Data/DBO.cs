/*
 * Holds login settings for one Oracle or SQL Server database, builds an OLE DB connection string
 * from them, and lists the database's tables and views. The Tables, Views and TableAndView getters
 * call Init on their first read. Init refreshes the connection string, runs one catalogue query
 * chosen by DBType, and caches the results. If Init fails, the init flag stays unset so the next
 * getter retries, and the exception message is kept in ErrDesc instead of being thrown.
 */
using System;
using System.Collections;
using System.Data.OleDb;

namespace altaTec.Data
{
	/// <summary>
	/// 数据库对象
	/// </summary>
	public class DBO
	{
		public DBO()
		{
		}


		/// <summary>
		/// The database name is written only into the SQL Server connection string.
		/// </summary>
		public DBO(DatabaseTypeEnum dbtype,string uid, string pwd, string server,string database)
		{
			m_server = server;
			m_pwd = pwd;
			m_uid = uid;
			m_database = database;
			m_dbType = dbtype;
		}
		/// <summary>
		/// Database stays empty here; the Oracle connection string does not read it.
		/// </summary>
		public DBO(DatabaseTypeEnum dbtype,string uid,string pwd,string server)
		{
			m_server = server;
			m_pwd = pwd;
			m_uid = uid;
			m_dbType = DatabaseTypeEnum.Oracle;
			m_dbType = dbtype;				
		}

		/// <summary>
		/// SQL Server is the default, so an object built with the parameterless constructor targets
		/// SQL Server until DBType or SetDBType changes it.
		/// </summary>
		private DatabaseTypeEnum m_dbType=DatabaseTypeEnum.SQLServer;
        
		/// <summary>
		/// 数据库类型
		/// </summary>
		public DatabaseTypeEnum DBType
		{
			get
			{
				return m_dbType;
			}
			set
			{
				m_dbType = value;
			}
		}
		private string m_uid="";
		private string m_pwd="";
		private string m_server="";
		private string m_database="";

		/// <summary>
		/// Sql主机或Oracle实例名
		/// </summary>
		public string Server
		{
			get
			{
				return m_server;
			}
			set
			{
				m_server = value;
			}
		}
		public string Database
		{
			get
			{
				return m_database;
			}
			set
			{
				m_database = value;
			}
		}
		public string UID
		{
			get
			{
				return m_uid;
			}
			set
			{
				m_uid = value;
			}
		}
		public string PWD
		{
			get
			{
				return m_pwd;
			}
			set
			{
				m_pwd = value;
			}
		}
		private string m_connString="";
		private string m_errDesc="";
		private bool m_isInit =false;

		/// <summary>
		/// Filled by Init. The two lists hold names split by kind, and tableAndView holds one row
		/// per catalogue row: the name in column 0 and the kind text in column 1.
		/// </summary>
		private ArrayList tableList =new ArrayList();
		private ArrayList viewList = new ArrayList();
		private string[,] tableAndView = new string[0,2];
		public string[] Tables
		{
			get
			{
				// Only the first read queries the database; later reads return the cached names
				// until Init is called again.
				if(!m_isInit)
				{
					Init();
				}
				return (string[])tableList.ToArray(typeof(string));
			}
		}
		public string[] Views
		{
			get
			{
				if(!m_isInit)
				{
					Init();
				}
				return (string[])viewList.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// 二维数组 a[,0]为数据表名或视图名，a[,1]为对应的表或视图
		/// </summary>
		public string[,] TableAndView
		{
			get
			{
				if(!m_isInit)
				{
					Init();
				}
				// Returns the cached array itself, not a new array as Tables and Views do.
				return tableAndView;
			}
		}
		/// <summary>
		/// 错误信息
		/// </summary>
		public string ErrDesc
		{
			get
			{
				return m_errDesc;
			}
		}

		/// <summary>
		/// 设置数据库类型
		/// </summary>
		/// <param name="dbtype">oracle/sql</param>
		/// <returns></returns>
		public bool SetDBType(string dbtype)
		{
			// Matching ignores case: "SQL Server" lowercases to "sql server" and selects
			// SQLServer. Any unknown text sets Null, after which GetConnectionString returns an
			// empty string.
			switch(dbtype.ToLower())
			{
				case "oracle":
				case "1":
					m_dbType = DatabaseTypeEnum.Oracle;
					break;
				case "sql":
				case "sqlserver":
				case "sql server":
				case "0":
					m_dbType = DatabaseTypeEnum.SQLServer;
					break;
				default:
					m_dbType = DatabaseTypeEnum.Null;
					break;
			}
			if(m_dbType == DatabaseTypeEnum.Null)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// 建立并返回连接字符串
		/// </summary>
		/// <returns></returns>
		public string GetConnectionString()
		{
			switch(m_dbType)
			{
				case DatabaseTypeEnum.Oracle:
					m_connString = "Provider=msdaora;"
						+"Data Source=" + m_server + ";"
						+"User Id=" + m_uid + ";"
						+"Password=" + m_pwd + ";";
					break;
				case DatabaseTypeEnum.SQLServer:
					m_connString = "Provider=sqloledb;"
						+"Server=" + m_server + ";"
						+"Database=" + m_database + ";"
						+"User Id=" + m_uid + ";"
						+"Password=" + m_pwd;
					break;
				default:
					m_connString="";
					break;
			}
			return m_connString;
		}

		/// <summary>
		/// 初始化Talbes,Views,tableAndView
		/// </summary>
		/// <returns>成功返回true,否则返回false,并将错误信息赋和ErrDesc</returns>
		public bool Init()
		{
			string sql="";
			// Rebuilds m_connString from the current properties, so setter changes made since the
			// last call take effect.
			GetConnectionString();
			OleDbConnection conn = new OleDbConnection(m_connString);
			try
			{
				switch(m_dbType)
				{
					case DatabaseTypeEnum.Oracle:
						sql = "select tname,tabtype from tab";
						break;
					default:
					// Any type other than Oracle, including Null, runs this query. It labels xtype
					// U rows TABLE and V rows VIEW, and ordering by xtype puts tables before
					// views.
					case DatabaseTypeEnum.SQLServer:
						sql = "select name,case xtype when 'U' then 'TABLE' else 'VIEW' end from sysobjects "
							+"where xtype='U' or xtype='V' order by xtype,name";
						break;
				}
				conn.Open();
				OleDbCommand cmd = new OleDbCommand(sql,conn);
				System.Data.DataSet ds=new System.Data.DataSet();
				OleDbDataAdapter ad = new OleDbDataAdapter(cmd); 
				ad.Fill(ds);
				
				// The lists are cleared only after the query succeeds, so a failed refresh leaves
				// the previous names in place.
				tableList.Clear();
				viewList.Clear();
				if(ds.Tables.Count>0)
				{
					tableAndView = new string[ds.Tables[0].Rows.Count,2];
					int i=0;
					foreach(System.Data.DataRow dr in ds.Tables[0].Rows)
					{
						// A row whose kind is neither TABLE nor VIEW still goes into tableAndView,
						// but into neither list.
						if(dr[1].ToString()=="TABLE")
						{
							tableList.Add(dr[0].ToString());
						}
						else if(dr[1].ToString()=="VIEW")
						{
							viewList.Add(dr[0].ToString());
						}
						tableAndView[i,0]=dr[0].ToString();
						tableAndView[i,1]=dr[1].ToString();
						i++;
					}
				}
				m_errDesc="";
				m_isInit = true;
				return true;
			}
			catch(Exception e)
			{
				// The error is not rethrown; callers must check the return value or ErrDesc.
				m_errDesc=e.Message;
				m_isInit = false;
				return false;
			}
			finally
			{
				conn.Close();
			}
		}

    }
}
