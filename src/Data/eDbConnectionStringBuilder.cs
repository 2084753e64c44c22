/*
 * Wraps a DbConnectionStringBuilder to classify connection strings and to compose common ones.
 * DatabaseType and ProviderType are computed on each read from the Provider key, or, when it is
 * absent, from a commandlogging key that SetMySql adds. The Set methods clear the builder and
 * write a fresh key set. AnalyseConnectionString copies server, database, user and password values
 * into separate fields that nothing else updates.
 */
using System;
using System.Data.Common;

namespace altaTec.Data
{
//  OLEDB Data Source：连接OLEDB支持的数据源 
//  Provider: MSDataShape 代表MicroSoft DataShapeProvider 
//  SQL Server Data Source：SQLSERVER支持的数据源 
//  ODBC Data Source：连接ODBC支持的数据源
//
//  Analyse Using OleDb :
//  Microsoft OLE DB Provider for SQL Server 使用OLEDB连接SQLSERVER；关键字Provider值为SQLOLEDB.1
//  Microsoft OLE DB Provider for Oracle 用OLEDB连接Oracle ；关键字Provider值为MSDAORA.1 (Microsoft ORACLE PROVIDER FOR OLE DB 1.0)
//  Microsoft OLE DB Provider for DB2 使用OLEDB连接DB2 ; Data Source要包含主机名和端口号 ;关键字Provider值为DB2OLEDB 

	/// <summary>
	/// ADO.NET数据库连接字符串辅助类
	/// 可以根据此类解析出数据库类型、驱动类型。
	/// </summary>
	public class eDbConnectionStringBuilder
	{
		#region 属性

		/// <summary>
		/// 数据库连接字符串
		/// </summary>
		public string ConnectionString
		{
			// Assigning parses the string into keys but does not refresh DataSource, Database, Uid
			// or Pwd; AnalyseConnectionString does that.
			get { return _builder.ConnectionString; }
			set { _builder.ConnectionString = value; }
		}

		public int Count
		{
			get{return _builder.Count;}
		}
		#endregion

		#region 字段
		private DbConnectionStringBuilder _builder = new DbConnectionStringBuilder();

		/// <summary>
		/// These are filled only by AnalyseConnectionString, and setting them through the
		/// properties does not change the connection string.
		/// </summary>
		private string _dataSource = string.Empty;
		private string _database = string.Empty;
		private string _uid = string.Empty;
		private string _pwd = string.Empty;
		#endregion

		public DbConnectionStringBuilder Builder
		{
			get{return _builder;}
		}

		public bool ContainsKey(string keyword)
		{
			return _builder.ContainsKey(keyword);
		}

		#region 源、数据库、用户、口令等常用属性
		public string DataSource
		{
			get{return _dataSource;}
			set{_dataSource = value;}
		}
		public string Database
		{
			get{return _database;}
			set{_database = value;}
		}
		public string Uid
		{
			get{return _uid;}
			set{_uid = value;}
		}
		public string Pwd
		{
			get{return _pwd;}
			set{_pwd = value;}
		}
		#endregion
		#region 属性
		/// <summary>
		/// 数据库类型
		/// </summary>
		public eDatabaseTypes DatabaseType
		{
			get
			{
				eDatabaseTypes ret = eDatabaseTypes.Null;
				// DbConnectionStringBuilder keys ignore case, so Provider and PROVIDER both match,
				// and the value is lowercased before the switch. Example:
				// "Provider=SQLOLEDB.1;..." gives SQLServer, Microsoft.Jet.OLEDB.4.0 gives Access,
				// and an unlisted provider gives Null.
				if (_builder.ContainsKey("provider"))
				{
					switch (_builder["provider"].ToString().ToLower())
					{
						case "sqloledb":
						case "sqloledb.1":
							ret = eDatabaseTypes.SQLServer;
							break;
						case "msdaora":
						case "msdaora.1":
						case "oraoledb.oracle":
							ret = eDatabaseTypes.Oracle;
							break;
						case "mysqlprov":
							ret = eDatabaseTypes.MySQL;
							break;
						case "microsoft.jet.oledb.4.0":
							ret = eDatabaseTypes.Access;
							break;
					}
				}
				else
				{
					// SetMySql 写入的 commandlogging 标明MySQL连接
					ret = _builder.ContainsKey("commandlogging") ? eDatabaseTypes.MySQL : eDatabaseTypes.SQLServer;
				}
				return ret;
			}
		}
		/// <summary>
		/// 连接驱动类型
		/// </summary>
		public eDbcnProviderType ProviderType
		{
			get
			{
				eDbcnProviderType ret = eDbcnProviderType.Null;
				// Any Provider value means OleDb. Without one, a commandlogging key gives Null, so
				// strings built by SetMySql have no provider type; otherwise SqlClient is assumed.
				if (_builder.ContainsKey("provider"))
				{
					ret = eDbcnProviderType.OleDb;
				}
				else
				{
					ret = _builder.ContainsKey("commandlogging") ? eDbcnProviderType.Null : eDbcnProviderType.SqlClient;
				}
				return ret;
			}
		}
		#endregion

		#region 设置
		public void SetSqlServerOleDb(string server, string database, string uid, string pwd)
		{
			// Clearing first keeps keys from a previous string from mixing into the new one.
			_builder.Clear();
			_builder.Add("Provider", "sqloledb");
			_builder.Add("server", server);
			_builder.Add("database", database);
			_builder.Add("user id", uid);
			_builder.Add("password", pwd);
		}
		/// <summary>
		/// 设置SqlServer连接字符串
		/// </summary>
		/// <param name="server"></param>
		/// <param name="database"></param>
		/// <param name="uid"></param>
		/// <param name="pwd"></param>
		public void SetSqlServer(string server, string database, string uid, string pwd)
		{
			_builder.Clear();
			_builder.Add("Data Source", server);
			_builder.Add("Initial Catalog", database);
			_builder.Add("user id", uid);
			_builder.Add("password", pwd);
		}
		public void SetOracleOleDb(string dataSource, string uid, string pwd)
		{
			_builder.Clear();
			_builder.Add("Provider", "msdaora");
			_builder.Add("Data Source", dataSource);
			_builder.Add("User Id", uid);
			_builder.Add("password", pwd);
		}
		public void SetOracle(string dataSource, string uid, string pwd)
		{
			_builder.Clear();
			// Uses the same keys as SetOracleOleDb but a different provider name; DatabaseType
			// reports Oracle for both.
			_builder.Add("Provider", "OraOLEDB.Oracle");
			_builder.Add("Data Source", dataSource);
			_builder.Add("User Id", uid);
			_builder.Add("password", pwd);
		}
		public void SetMySqlOleDb(string dataSource, string uid, string pwd)
		{
			_builder.Clear();
			_builder.Add("Provider", "mysqlprov");
			_builder.Add("Data Source", dataSource);
			_builder.Add("User Id", uid);
			_builder.Add("password", pwd);
		}
		public void SetMySql(string server, string database, string uid, string pwd)
		{
			_builder.Clear();
			_builder.Add("Data Source", server);
			_builder.Add("Initial Catalog", database);
			_builder.Add("user id", uid);
			_builder.Add("password", pwd);
			// This key is what DatabaseType and ProviderType test to tell these strings apart from
			// SetSqlServer's, which have the same other keys.
			_builder.Add("commandlogging", "false");//must add

		}
		public void SetAccessOleDb(string dataSource, string uid, string pwd)
		{
			_builder.Clear();
			_builder.Add("Provider", "Microsoft.Jet.OLEDB.4.0");
			_builder.Add("Data Source", dataSource);
			_builder.Add("User Id", uid);
			_builder.Add("password", pwd);
		}

		public void SetExcelOleDb(string dataSource)
		{
			_builder.Clear();
			_builder.Add("Provider", "Microsoft.Jet.OLEDB.4.0");
			_builder.Add("Data Source", dataSource);
			// The inner value is quoted so its semicolons stay inside one key instead of splitting
			// the string; with the Jet provider, DatabaseType reports Access.
			_builder.Add("Extended Properties", "'Excel 8.0;HDR=Yes;IMEX=1'");
		}
		#endregion
		#region 分析
		public void AnalyseConnectionString(string connectionString)
		{
			_builder.ConnectionString = connectionString;
			AnalyseConnectionString();
		}

		/// <summary>
		/// 分析关键属性
		/// </summary>
		public void AnalyseConnectionString()
		{
			/*	connectionString 分析过程：
			 * 将源、数据库、用户名、口令分别设置到 _dataSource, _database, _uid, _pwd 中
			 * 
			 * DbConnectionStringBuilder 中可用的关键字名必须是一个 string。注意因为 "server" 和 "Integrated Security" 可以设置为任何值，所以，此类无法验证关键字的值。
			 * */
			string[] dataSourceFields = new string[]{"server","data source",};
			string[] databaseFields = new string[]{"database","initial catalog"};
			string[] uidFields = new string[]{"user id","uid"};
			string[] pwdFields = new string[]{"password","pwd"};
			// Resetting first keeps a key that is absent from the new string from retaining an old
			// value.
			_dataSource = _database = _uid = _pwd = string.Empty;
			// A later alias overrides an earlier one: with both server and data source present,
			// data source wins; likewise initial catalog beats database, uid beats user id, and
			// pwd beats password.
			foreach (string field in dataSourceFields)
			{
				GetValueByKey(field, ref _dataSource);
			}
			foreach (string field in databaseFields)
			{
				GetValueByKey(field, ref _database);
			}
			foreach (string field in uidFields)
			{
				GetValueByKey(field, ref _uid);
			}
			foreach (string field in pwdFields)
			{
				GetValueByKey(field, ref _pwd);
			}
		}

		/// <summary>
		/// 尝试从已分析好的字串中取出指定关键字的值赋给val
		/// 若不存在则不做操作
		/// </summary>
		/// <param name="key"></param>
		/// <param name="val"></param>
		private void GetValueByKey(string key, ref string val)
		{
			// Leaves val unchanged when the key is missing; Convert.ToString turns a null value
			// into an empty string.
			if (_builder.ContainsKey(key))
			{
				val = Convert.ToString(_builder[key]);
			}
		}
		#endregion
	}
}
