/*
 * Keeps a connection string together with the database type and connection provider, either
 * inferred from the string by eDbConnectionStringBuilder or given as names. The instance factories
 * switch on the stored provider type to create a data adapter or database operator and hand it the
 * connection string. The static factories map a name to a type name and instantiate it by
 * reflection without setting any connection string. After the parameterless constructor both types
 * stay Null until SetConnectionString supplies them, and CreateDataAdapter throws in that state.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.OracleClient;
using System.Web.Configuration;

namespace altaTec.Data
{
	/// <summary>
	/// 提供数据库连接字符串设置
	/// <seealso>DatabaseConnectionInfo</seealso>
	/// </summary>
	public class eDBA
	{
		#region 构造函数
		protected string _connectionString = "";
		protected eDatabaseTypes _dbType = eDatabaseTypes.Null;
		protected eDbcnProviderType _providerType = eDbcnProviderType.Null;
		
		public eDBA()
		{
			
		}
		public eDBA(string connectionString)
		{
			_connectionString = connectionString;
			AnalyseConnectionString();
		}
		/// <summary>
		/// Takes the types as given without parsing the connection string, so they may disagree
		/// with it.
		/// </summary>
		public eDBA(string connectionString, eDatabaseTypes dbType, eDbcnProviderType providerType)
		{
			_connectionString = connectionString;
			_dbType = dbType;
			_providerType = providerType;
		}
		/// <summary>
		/// Names are mapped by ToDatabaseType and ToDbcnProviderType, and unknown names become
		/// Null.
		/// </summary>
		public eDBA(string connectionString, string dbType, string providerType)
		{
			_connectionString = connectionString;
			_dbType = ToDatabaseType(dbType);
			_providerType = ToDbcnProviderType(providerType);
		}
		#endregion

		#region 属性
		/// <summary>
		/// Setting this does not re-derive the database or provider type; SetConnectionString does.
		/// </summary>
		public string ConnectionString
		{
			get{return _connectionString;}
			set
			{
				_connectionString = value;
			}
		}
		public eDatabaseTypes DatabaseType
		{
			get{return _dbType;}
			set{_dbType = value;}
		}
		#endregion

		#region 方法
		/// <summary>
		/// 尝试获取配置字符串
		/// </summary>
		/// <param name="keyword"></param>
		/// <returns></returns>
		public static string GetStringFromWebConfigAppSettings(string keyword)
		{
			// Returns null when the key is absent from appSettings.
			string ret = WebConfigurationManager.AppSettings[keyword];
			return ret;
		}

		public void SetConnectionString(string connectionString)
		{
			_connectionString = connectionString;
			AnalyseConnectionString();
		}
		public void SetConnectionString(string connectionString, string dbType, string providerType)
		{
			_connectionString = connectionString;
			_dbType = ToDatabaseType(dbType);
			_providerType = ToDbcnProviderType(providerType);
		}
		/// <summary>
		/// 分析连接字符串
		/// 分析： Provider, Data Source, 
		/// </summary>
		protected void AnalyseConnectionString()
		{
			eDbConnectionStringBuilder csb = new eDbConnectionStringBuilder();
			csb.ConnectionString = _connectionString;
			this._dbType = csb.DatabaseType;
			this._providerType = csb.ProviderType;
		}

		/// <summary>
		/// 将字符串转换成对应的提供程序类型
		/// </summary>
		/// <param name="providerType"></param>
		/// <returns></returns>
		protected static eDbcnProviderType ToDbcnProviderType(string providerType)
		{
			eDbcnProviderType ret = eDbcnProviderType.Null;
			// Matching ignores case, so "MSSQL" and "Sql Server" both give SqlClient; a null
			// argument throws on ToLower.
			switch(providerType.ToLower())
			{
				case "oledb":
					ret = eDbcnProviderType.OleDb;
					break;
				case "sqlserver":
				case "sqlclient":
				case "sql":
				case "mssql":
				case "sql server":
					ret = eDbcnProviderType.SqlClient;
					break;
				case "oracle":
				case "oracleclient":
					ret = eDbcnProviderType.OracleClient;
					break;
				case "odbc":
					ret = eDbcnProviderType.Odbc;
					break;
				default:
					ret = eDbcnProviderType.Null;
					break;
			}
			return ret;
		}

		/// <summary>
		/// 将字符串转换成数据库类型
		/// </summary>
		/// <param name="dbType"></param>
		/// <returns></returns>
		protected static eDatabaseTypes ToDatabaseType(string dbType)
		{
			eDatabaseTypes ret = eDatabaseTypes.Null;
			// Also accepts the provider-style aliases, so "sqlclient" yields SQLServer; Access has
			// no alias here.
			switch (dbType.ToLower())
			{
				case "sqlserver":
				case "mssql":
				case "sql server":
				case "sqlclient":
				case "sql":
					ret = eDatabaseTypes.SQLServer;
					break;
				case "oracle":
					ret = eDatabaseTypes.Oracle;
					break;
				case "mysql":
					ret = eDatabaseTypes.MySQL;
					break;
				case "sybase":
					ret = eDatabaseTypes.Sybase;
					break;
				case "db2":
					ret = eDatabaseTypes.DB2;
					break;
				default:
					ret = eDatabaseTypes.Null;
					break;
			}
			return ret;
		}

		/// <summary>
		/// 建立数据适配器
		/// 注：此方法将根据数据库连接类型返回对应的数据适配器类型
		/// </summary>
		/// <returns></returns>
		public eDataAdapter CreateDataAdapter()
		{
			// Both types must be known, but the database type is only checked here and the adapter
			// is chosen by provider alone.
			if (this._dbType == eDatabaseTypes.Null)
			{
				throw new Exception("err:未定义数据库类型！");
			}
			if (this._providerType == eDbcnProviderType.Null)
			{
				throw new Exception("err:未知驱动！");
			}
			eDataAdapter dataAdapter = null;
			switch (_providerType)
			{
				case eDbcnProviderType.SqlClient:
					dataAdapter = new eSqlDataAdapter();
					break;
				case eDbcnProviderType.OracleClient:
					dataAdapter = new eOracleDataAdapter();
					break;
				case eDbcnProviderType.Odbc:
					throw new Exception("err:尚未支持ODBC驱动！");
				// OleDb, and any other known provider not listed above, gets the OleDb adapter.
				default:
					dataAdapter = new eOleDbDataAdapter();
					break;
			}
			// An empty connection string is not assigned, leaving the adapter's own default.
			if(_connectionString.Length > 0)
				dataAdapter.ConnectionString = _connectionString;
			return dataAdapter;
		}
		/// <summary>
		/// 根据字符串创建数据适配器
		/// </summary>
		/// <param name="name">该参数可以是数据库类型名、提供程序（driverClient）类型名、类型全名</param>
		/// <returns></returns>
		public static eDataAdapter CreateDataAdapter(string name)
		{
			string typeName = "";
			switch (ToDbcnProviderType(name))
			{
				case eDbcnProviderType.SqlClient:
					typeName = "altaTec.Data.eSqlDataAdapter";
					break;
				case eDbcnProviderType.OracleClient:
					typeName = "altaTec.Data.eOracleDataAdapter";
					break;
				case eDbcnProviderType.OleDb:
					typeName = "altaTec.Data.eOleDbDataAdapter";
					break;
				case eDbcnProviderType.Odbc:
					typeName = "altaTec.Data.eOdbcDataAdapter";
					break;
				default:
					// An unrecognised name is treated as a type name. Type.GetType with
					// throwOnError true throws when it cannot resolve it, a name without an
					// assembly is searched in the calling assembly and the core library, and the
					// cast throws if the type is not an eDataAdapter.
					typeName = name;
					break;
			}
			Type type = Type.GetType(typeName, true);
			eDataAdapter ret = (eDataAdapter)Activator.CreateInstance(type);
			return ret;
		}
		/// <summary>
		/// 根据连接字符串建立对应的数据操作对象
		/// </summary>
		/// <returns></returns>
		public eDbOperator CreateDbOperator()
		{
			eDbOperator ret = null;
			switch (_providerType)
			{
				case eDbcnProviderType.SqlClient:
					ret = new eSqlDbOperator();
					break;
				case eDbcnProviderType.OracleClient:
					ret = new eOracleDbOperator();
					break;
				case eDbcnProviderType.Odbc:
					throw new Exception("err:尚未支持ODBC驱动！");
				default:
					// OleDb 按连接字符串的数据库选择操作器：Oracle 之外均为 SQL Server
					eDbConnectionStringBuilder csb = new eDbConnectionStringBuilder();
					csb.ConnectionString = _connectionString;
					ret = csb.DatabaseType == eDatabaseTypes.Oracle ? (eDbOperator)new eOleDbOracleDbOperator() : new eOleDbSqlDbOperator();
					break;
			}
			if(_connectionString.Length > 0)
				ret.ConnectionString = _connectionString;
			return ret;
		}
		/// <summary>
		/// 根据字符串创建数据操作对象
		/// </summary>
		/// <param name="name">该参数可以是数据库类型名、提供程序（driverClient）类型名、类型全名</param>
		/// <returns></returns>
		public static eDbOperator CreateDbOperator(string name)
		{
			string typeName = "";
			switch (ToDbcnProviderType(name))
			{
				case eDbcnProviderType.SqlClient:
					typeName = "altaTec.Data.eSqlDbOperator";
					break;
				case eDbcnProviderType.OracleClient:
					typeName = "altaTec.Data.eOracleDbOperator";
					break;
				case eDbcnProviderType.OleDb:
					// OleDb maps to the SQL Server operator here, without looking at any
					// connection string.
					typeName = "altaTec.Data.eOleDbSqlDbOperator";
					break;
				case eDbcnProviderType.Odbc:
					typeName = "altaTec.Data.eOdbcDbOperator";
					break;
				default:
					typeName = name;
					break;
			}
			Type type = Type.GetType(typeName, true);
			eDbOperator ret = (eDbOperator)Activator.CreateInstance(type);
			return ret;
		}
		/// <summary>
		/// 根据类型名创建对应的数据库操作对象
		/// </summary>
		/// <param name="name">该参数可以是数据库类型名、提供程序（driverClient）类型名、类型全名</param>
		/// <returns></returns>
		protected static eDbOperator CreateDbOperatorByName(string name)
		{
			eDbOperator ret = null;
			try
			{
				Type type = Type.GetType(name, true);
				ret = (eDbOperator)Activator.CreateInstance(type);
			}
			catch (TypeLoadException tle)
			{
				throw tle;
			}
			return ret;
		}
		#endregion
	}
}
