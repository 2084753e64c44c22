/*
 * Holds a provider kind and a connection string and builds the matching eDataAdapter or
 * eDbOperator subclass for them. The constructors fill the two fields in one of three ways:
 * directly, through DataCommon.ToDbcnProvider for a provider name, or through eDbcnStringBuilder
 * from server, database and login parts. For the four service providers the string is instead a
 * '|'-separated triple that the factory methods split. Part 0 becomes the target's connection
 * string, part 1 the connection id, and part 2 the password behind the MD5 security code. The
 * static overloads build an object from a provider name or class name with no connection settings.
 */
using System;
using System.Data;
using System.Reflection;
using altaTec.WS;
using altaTec.Security;

namespace altaTec.Data
{
    /// <summary>
    /// 负责创建各类数据库的DataAdapter和DbOperator对象
    /// </summary>
    public class eDbManager
    {
        #region Contructors
        /// <summary>
        /// Holds either a provider connection string or, for the service providers, the
        /// '|'-separated triple. The factory methods read it at call time, so a change through
        /// ConnectionString applies only to objects created afterwards.
        /// </summary>
        protected string _connectionString = "";
        /// <summary>
        /// OleDbForSql is the starting value; CreateDataAdapter handles it in its default branch as
        /// an OLE DB adapter.
        /// </summary>
        protected eDbcnProviders _provider = eDbcnProviders.OleDbForSql;

        public eDbManager(string connectionString, eDbcnProviders provider)
        {
            _connectionString = connectionString;
            _provider = provider;
        }

        public eDbManager(string connectionString, string providerText)
        {
            _connectionString = connectionString;
            _provider = DataCommon.ToDbcnProvider(providerText);
        }

        public eDbManager(string configString)
        {
            // Only the first- and second-generation SQL service providers get the packed
            // Server|Database|Password form here; every other provider takes the decoded
            // ConnectionString as it is.
            WebConfigItem config = WebConfigManager.Decode(configString);
            _provider = config.Provider;
            if (_provider == eDbcnProviders.altaTecDbServiceForSql ||
                _provider == eDbcnProviders.altaTecDbService2ForSql)
            {
                // Example: server s, database 3 and password p give s|3|p, which is later split
                // into connection s, connection id 3 and a hash of p.
                _connectionString = string.Format("{0}|{1}|{2}", config.Server, config.Database, config.Password);
            }
            else
            {
                _connectionString = config.ConnectionString;
            }
        }

        public eDbManager(string dataSource, string database, string uid, string pwd, string providerText)
        {
            _provider = DataCommon.ToDbcnProvider(providerText);
            // The provider must be resolved first because eDbcnStringBuilder takes it to pick the
            // string format.
            _connectionString = eDbcnStringBuilder.GetConnectionString(dataSource, database, uid, pwd, _provider);
        }

        public eDbManager(string dataSource, string database, string uid, string pwd, eDbcnProviders provider)
        {
            _provider = provider;
            _connectionString = eDbcnStringBuilder.GetConnectionString(dataSource, database, uid, pwd, _provider);
        }

        public eDbManager(string dataSource, string uid, string pwd, string providerText)
        {
            _provider = DataCommon.ToDbcnProvider(providerText);
            _connectionString = eDbcnStringBuilder.GetConnectionString(dataSource, uid, pwd, _provider);
        }

        public eDbManager(string dataSource, string uid, string pwd, eDbcnProviders provider)
        {
            _provider = provider;
            _connectionString = eDbcnStringBuilder.GetConnectionString(dataSource, uid, pwd, _provider);
        }
        #endregion

        #region Properties
        /// <summary>
        /// 获取或设置数据库连接字符串
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Changes the string and the provider together; setting ConnectionString alone keeps the
        /// old provider.
        /// </summary>
        public void SetConnectionString(string connectionString, string providerText)
        {
            _connectionString = connectionString;
            _provider = DataCommon.ToDbcnProvider(providerText);
        }

        /// <summary>
        /// 返回当前数据库类型
        /// </summary>
        public eDatabaseTypes DbType
        {
            // Derived from the provider on every read, so it follows SetConnectionString.
            get { return DataCommon.GetDbType(_provider); }
        }

        /// <summary>
        /// 返回当前数据库连接类型
        /// </summary>
        public eDbcnProviders DbcnProvider
        {
            get { return _provider; }
        }
        #endregion


        #region 动态创建数据对象
        /// <summary>
        /// 创建DataAdapter扩展对象
        /// </summary>
        /// <returns></returns>
        public eDataAdapter CreateDataAdapter()
        {
            // Works in two steps: pick the adapter class by provider, then give the non-service
            // adapters the whole connection string if it is non-empty. Service adapters are
            // created by class name from a separately loaded extensions assembly and configured
            // from the split triple inside the switch.
            eDataAdapter adapter = null;
            switch (_provider)
            {
                case eDbcnProviders.SqlClient:
                case eDbcnProviders.SqlClientBySSPI:
                    adapter = new eSqlDataAdapter();
                    break;
                case eDbcnProviders.OracleClient:
                case eDbcnProviders.OracleClientBySSPI:
                    adapter = new eOracleDataAdapter();
                    break;
                case eDbcnProviders.altaTecDbServiceForSql:
                case eDbcnProviders.altaTecDbServiceForOracle:
                case eDbcnProviders.altaTecDbService2ForSql:
                case eDbcnProviders.altaTecDbService2ForOracle:
                    adapter = (eDataAdapter)Assembly.Load("altaTec.Data.Extensions")
                        .CreateInstance("altaTec.Data.eWSDataAdapter");
                    
                    // Needs at least three '|'-separated parts, otherwise info[2] throws. An empty
                    // part 1 gives connection id 0; any other text goes through Convert.ToInt16,
                    // so non-numeric text or values outside -32768 to 32767 throw. The casts below
                    // need the adapter to implement IWSDbOperator.
                    string[] info = _connectionString.Split('|');
                    adapter.ConnectionString = info[0];
                    // 第二代服务与 CreateDbOperator 相同，以 "user@mail.example:密码" 的MD5作为安全码
                    ((IWSDbOperator)adapter).SecurityCode = Security.Common.HashStringWithMD5(
                        _provider == eDbcnProviders.altaTecDbServiceForSql || _provider == eDbcnProviders.altaTecDbServiceForOracle
                            ? info[2] : string.Format("user@mail.example:{0}", info[2]));
                    ((IWSDbOperator)adapter).ConnectionId = (string.IsNullOrEmpty(info[1])) ? (short)0 : Convert.ToInt16(info[1]);
                    break;
                case eDbcnProviders.MySqlClient:
                    adapter = new MySql.eMySqlDataAdapter();
                    break;
                // Any provider not listed above, including the OLE DB kinds, gets an OLE DB
                // adapter.
                default:
                    adapter = new eOleDbDataAdapter();
                    break;
            }
            // An empty string leaves the adapter's own default. Service adapters are skipped here
            // because part 0 was already assigned in the switch.
            if (_connectionString.Length > 0)
            {
                switch (_provider)
                {
                    case eDbcnProviders.altaTecDbServiceForSql:
                    case eDbcnProviders.altaTecDbServiceForOracle:
                    case eDbcnProviders.altaTecDbService2ForSql:
                    case eDbcnProviders.altaTecDbService2ForOracle:
                        break;
                    default:
                        adapter.ConnectionString = _connectionString;
                        break;
                }
            }
            return adapter;
        }

        /// <summary>
        /// Resolves the name with DataCommon.ToDbcnProvider; a name that matches none of the listed
        /// providers is used as a full class name. Type.GetType with true throws if the class
        /// cannot be found, and the adapter comes back with no connection string.
        /// </summary>
        public static eDataAdapter CreateDataAdapter(string name)
        {
            string className = "";
            switch (DataCommon.ToDbcnProvider(name))
            {
                case eDbcnProviders.SqlClient:
                    className = "altaTec.Data.eSqlDataAdapter";
                    break;
                case eDbcnProviders.OracleClient:
                    className = "altaTec.Data.eOracleDataAdapter";
                    break;
                case eDbcnProviders.OleDbForSql:
                case eDbcnProviders.OleDbForOracle:
                    className = "altaTec.Data.eOleDbDataAdapter";
                    break;
                case eDbcnProviders.altaTecDbServiceForSql:
                    // The first-generation SQL service provider is rejected here with an
                    // exception.
                    throw new Exception("尚未支持");
                case eDbcnProviders.MySqlClient:
                    className = "altaTec.Data.MySql.eMySqlDataAdapter";
                    break;
                default:
                    className = name;
                    break;
            }
            Type type = Type.GetType(className,true);
            eDataAdapter adapter = (eDataAdapter)Activator.CreateInstance(type);

            return adapter;
        }

        /// <summary>
        /// 创建DbOperator扩展对象
        /// </summary>
        /// <returns></returns>

        public eDbOperator CreateDbOperator()
        {
            // Direct providers come back with the connection string set but not opened. The four
            // service branches set SecurityCode and ConnectionId first and call OpenConnection
            // last, so they return an open operator.
            eDbOperator dbOperator = null;
            switch (_provider)
            {
                case eDbcnProviders.SqlClient:
                case eDbcnProviders.SqlClientBySSPI:
                    dbOperator = new eSqlDbOperator();
                    // SqlClient operators take the string through the property; the other direct
                    // providers take it through their constructor.
                    dbOperator.ConnectionString = _connectionString;
                    break;
                case eDbcnProviders.OracleClient:
                case eDbcnProviders.OracleClientBySSPI:
                    dbOperator = new eOracleDbOperator(_connectionString);
                    break;
                case eDbcnProviders.altaTecDbServiceForSql:
                    // Gets the object from the static overload by name, then configures it from
                    // the split triple. The triple needs three parts, and part 1 follows the same
                    // Int16 rule as in CreateDataAdapter.
                    dbOperator = CreateDbOperator("emisdbservice-sql");
                    string[] info = _connectionString.Split('|');
                    dbOperator.ConnectionString = info[0];
                    // 服务端密码区分大小写，之间使用MD5进行简单加密传递
                    ((IWSDbOperator)dbOperator).SecurityCode = Security.Common.HashStringWithMD5(info[2]);
                    ((IWSDbOperator)dbOperator).ConnectionId = (string.IsNullOrEmpty(info[1])) ? (short)0 : Convert.ToInt16(info[1]);
                    dbOperator.OpenConnection();
                    break;
                case eDbcnProviders.altaTecDbService2ForSql:
                    dbOperator = CreateDbOperator("emisdbservice2-sql");
                    string[] info2 = _connectionString.Split('|');
                    dbOperator.ConnectionString = info2[0];
                    // Second-generation services hash a statement that joins a fixed prefix with
                    // the password, while first-generation ones hash the password alone. The two
                    // forms give different security codes for the same password.
                    string pwdstatement = string.Format("user@mail.example:{0}", info2[2]);
                    ((IWSDbOperator)dbOperator).SecurityCode = Security.Common.HashStringWithMD5(pwdstatement);
                    ((IWSDbOperator)dbOperator).ConnectionId = (string.IsNullOrEmpty(info2[1])) ? (short)0 : Convert.ToInt16(info2[1]);
                    dbOperator.OpenConnection();
                    break;
                case eDbcnProviders.altaTecDbService2ForOracle:
                    dbOperator = CreateDbOperator("emisdbservice2-oracle");
                    string[] info3 = _connectionString.Split('|');
                    dbOperator.ConnectionString = info3[0];
                    string altatec_pwdstatement = string.Format("user@mail.example:{0}", info3[2]);
                    ((IWSDbOperator)dbOperator).SecurityCode = Security.Common.HashStringWithMD5(altatec_pwdstatement);
                    ((IWSDbOperator)dbOperator).ConnectionId = (string.IsNullOrEmpty(info3[1])) ? (short)0 : Convert.ToInt16(info3[1]);
                    dbOperator.OpenConnection();
                    break;
                case eDbcnProviders.altaTecDbServiceForOracle:
                    // Follows the same steps as the first-generation SQL branch, including the
                    // password-only hash.
                    dbOperator = CreateDbOperator("emisdbservice-oracle");
                    string[] info4 = _connectionString.Split('|');
                    dbOperator.ConnectionString = info4[0];
                    // 服务端密码区分大小写，之间使用MD5进行简单加密传递
                    ((IWSDbOperator)dbOperator).SecurityCode = Security.Common.HashStringWithMD5(info4[2]);
                    ((IWSDbOperator)dbOperator).ConnectionId = (string.IsNullOrEmpty(info4[1])) ? (short)0 : Convert.ToInt16(info4[1]);
                    dbOperator.OpenConnection();
                    break;
                case eDbcnProviders.OleDbForOracle:
                case eDbcnProviders.OraOleDbForOracle:
                    dbOperator = new eOleDbOracleDbOperator(_connectionString);
                    break;
                case eDbcnProviders.OleDbForSql:
                case eDbcnProviders.OleDbForSqlBySSPI:
                    dbOperator = new eOleDbSqlDbOperator(_connectionString);
                    break;
                case eDbcnProviders.MySqlClient:
                    dbOperator = new altaTec.Data.MySql.eMySqlDbOperator(_connectionString);
                    break;
                default:
                    // Unlisted providers throw here, unlike CreateDataAdapter, which falls back to
                    // an OLE DB adapter.
                    throw new Exception("驱动类型未定义！");
            }
            return dbOperator;
        }

        /// <summary>
        /// 动态创建对象。
        /// </summary>
        /// <param name="name">
        /// 官方名称或者类全名
        /// </param>
        /// <returns></returns>
        public static eDbOperator CreateDbOperator(string name)
        {
            // Service and MySQL operators are created from fixed class names, in the extensions
            // assembly or in this assembly, and returned at once. The other listed providers set a
            // class name that is loaded below, and an unknown name is taken as a full class name.
            string className = "";
            Type type=null;
            switch (DataCommon.ToDbcnProvider(name))
            {
                case eDbcnProviders.SqlClient:
                    className = "altaTec.Data.eSqlDbOperator";
                    break;
                case eDbcnProviders.OracleClient:
                    className = "altaTec.Data.eOracleDbOperator";
                    break;
                case eDbcnProviders.OleDbForSql:
                    className = "altaTec.Data.eOleDbSqlDbOperator";
                    break;
                case eDbcnProviders.OleDbForOracle:
                    className = "altaTec.Data.eOleDbOracleDbOperator";
                    break;
                case eDbcnProviders.altaTecDbServiceForSql:
                    return (eDbOperator)Assembly.Load("altaTec.Data.Extensions")
                        .CreateInstance("altaTec.Data.eWSSQLDbOperator");
                case eDbcnProviders.altaTecDbServiceForOracle:
                    return (eDbOperator)Assembly.Load("altaTec.Data.Extensions")
                        .CreateInstance("altaTec.Data.eWSOracleDbOperator");
                case eDbcnProviders.MySqlClient:
                    className = "altaTec.Data.MySql.eMySqlDbOperator";
                    return (eDbOperator)Assembly.GetExecutingAssembly()
                        .CreateInstance("altaTec.Data.MySql.eMySqlDbOperator");
                case eDbcnProviders.altaTecDbService2ForSql:
                    type = Assembly.Load("altaTec.Data.Extensions").GetType("altaTec.Data.eWS2SQLDbOperator");
                    return (eDbOperator)Activator.CreateInstance(type);
                case eDbcnProviders.altaTecDbService2ForOracle:
                    return (eDbOperator)Assembly.Load("altaTec.Data.Extensions")
                        .CreateInstance("altaTec.Data.eWS2OracleDbOperator");
                default:
                    className = name;
                    break;
            }
            // Throws when className names no loadable type, because throwOnError is true.
            type = Type.GetType(className,true);
            eDbOperator dbOperator = (eDbOperator)Activator.CreateInstance(type);

            return dbOperator;
        }

        protected static eDbOperator CreateDbOperatorByName(string name)
        {
            eDbOperator dbOperator = null;
            try
            {
                // Resolves a full type name and creates an instance; load failures reach the
                // caller, and a type that is not an eDbOperator fails the cast.
                Type type = Type.GetType(name, true);
                dbOperator = (eDbOperator)Activator.CreateInstance(type);
            }
            catch (TypeLoadException ex)
            {
                throw ex;
            }
            return dbOperator;
        }

        #endregion
    }
}
