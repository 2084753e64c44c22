/*
 * Holds login, server, database and provider settings and turns them into a connection string for
 * the chosen provider. Display attributes let the settings be edited in a property grid.
 * Constructors only store values; ConnectionString rebuilds the string from the current fields on
 * every read, using the static GetConnectionString, which picks key names per provider. DBType
 * sorts the providers into three database families. Several hidden properties are aliases that
 * read and write the same fields as their visible counterparts.
 */
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace altaTec.Data
{
    public class eDbcnStringBuilder
    {
        private const string c_category_db = "数据源";

        /// <summary>
        /// With four arguments the provider defaults to the OLE DB provider for SQL Server.
        /// </summary>
        public eDbcnStringBuilder(string userId, string password, string server, string database) : this(userId, password, server, database, eDbcnProviders.OleDbForSql) { }
        /// <summary>
        /// With three arguments the provider defaults to OLE DB for Oracle and the database name is
        /// empty, matching the Oracle cases below, which add no catalog.
        /// </summary>
        public eDbcnStringBuilder(string userId, string password, string server) : this(userId, password, server, string.Empty, eDbcnProviders.OleDbForOracle) { }
        public eDbcnStringBuilder(string userId, string password, string server,eDbcnProviders provider) : this(userId, password, server, string.Empty, provider) { }

        /// <summary>
        /// These defaults apply only with the parameterless constructor; the other constructors
        /// overwrite every field except _port and the cached connection string.
        /// </summary>
        protected string _uid = "sa";
        protected string _pwd = "";
        protected string _server = "127.0.0.1";
        protected string _database = "";
        private string _connectionString = "";
        protected string _port= string.Empty;
        protected eDbcnProviders _provider = eDbcnProviders.OleDbForSql;
        public eDbcnStringBuilder(){}
        public eDbcnStringBuilder(string userId, string password, string server,string database,eDbcnProviders provider)
        {
            _uid = userId;
            _pwd = password;
            _database = database;
            _server = server;
            _provider = provider;
        }
        /// <summary>
        /// The provider arrives as text and is mapped through DataCommon.ToDbcnProvider.
        /// </summary>
        public eDbcnStringBuilder(string userId, string password, string server, string database,string provider)
        {
            _uid = userId;
            _pwd = password;
            _database = database;
            _server = server;
            _provider = DataCommon.ToDbcnProvider(provider);
        }
         
        [DisplayName("数据库驱动")]
        [Category(c_category_db)]
        public eDbcnProviders Provider
        {
            get { return _provider; }
            set { _provider=value;}
        }
        [Category(c_category_db)]
        [DisplayName("数据库类型")]
        public eDatabaseTypes DBType
        {
            // Any provider not listed in the switch yields eDatabaseTypes.Null.
            get
            {
                eDatabaseTypes dbType = eDatabaseTypes.Null;
                switch (_provider)
                {
                    case eDbcnProviders.OracleClient:
                    case eDbcnProviders.OleDbForOracle:
                    case eDbcnProviders.OraOleDbForOracle:
                    case eDbcnProviders.altaTecDbServiceForOracle:
                    case eDbcnProviders.altaTecDbService2ForOracle:
                    case eDbcnProviders.OracleClientBySSPI:
                        dbType = eDatabaseTypes.Oracle;
                        break;
                    case eDbcnProviders.SqlClient:
                    case eDbcnProviders.OleDbForSql:
                    case eDbcnProviders.altaTecDbServiceForSql:
                    case eDbcnProviders.OleDbForSqlBySSPI:
                    case eDbcnProviders.SqlClientBySSPI:
                    case eDbcnProviders.altaTecDbService2ForSql:
                        dbType = eDatabaseTypes.SQLServer;
                        break;
                    case eDbcnProviders.MySqlClient:
                        dbType = eDatabaseTypes.MySQL;
                        break;
                }
                return dbType;
            }
        }

        [DisplayName("数据库服务器名")]
        [Description("数据库服务器IP或服务器名，数据库为oracle时为本地服务名，使用web service时为URL")]
        [Category(c_category_db)]
        public string DataSource
        {
            get { return _server; }
            set { _server = value; }
        }
        /// <summary>
        /// Hidden alias of DataSource. Uid and Pwd below are likewise hidden aliases sharing fields
        /// with UserId and Password.
        /// </summary>
        [Browsable(false)]
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }
        [DisplayName("数据库名")]
        [Category(c_category_db)]
        [Description("数据库为oracle时不需设置，使用web service时为连接索引号")]
        public string Database
        {
            get { return _database; }
            set { _database = value; }
        }
        [DisplayName("端口号")]
        [Category(c_category_db)]
        [Browsable(false)]
        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        [DisplayName("数据库用户名")]
        [Category(c_category_db)]
        public string UserId
        {
            get { return _uid; }
            set { _uid = value; }
        }
        [Browsable(false)]
        public string Uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        [DisplayName("数据库密码")]
        [PasswordPropertyText(true)]
        [Category(c_category_db)]
        [Description("使用web service时为预设WEB服务密码")]
        public string Password
        {
            get { return _pwd; }
            set { _pwd = value; }
        }
        [Browsable(false)]
        public string Pwd
        {
            get { return _pwd; }
            set { _pwd = value; }
        }

        [DisplayName("连库字符串")]
        [Category("只读")]
        [Browsable(false)]
        public string ConnectionString
        {
            // Recomputed on each read, so a change to any property shows up in the next read; the
            // field only keeps the last result.
            get
            {
                _connectionString = GetConnectionString(_server, _database, _uid, _pwd, _provider);
                return _connectionString;
            }
        }

        /// <summary>
        /// For providers that take no catalog, such as the Oracle ones, the database argument is
        /// passed as empty.
        /// </summary>
        public static string GetConnectionString(string dataSource, string uid, string pwd, eDbcnProviders provider)
        {
            return GetConnectionString(dataSource, string.Empty, uid, pwd, provider);
        }
        /// <summary>
        /// A fresh DbConnectionStringBuilder per call handles quoting, so a value containing a
        /// semicolon stays a single value. A provider missing from the switch returns an empty
        /// string.
        /// </summary>
        public static string GetConnectionString(string server,string database,string uid,string pwd, eDbcnProviders provider)
        {
            string connectionString = "";
            DbConnectionStringBuilder scb = new DbConnectionStringBuilder();
            switch (provider)
            {
                // Native SQL Server client with a SQL login and an explicit catalog.
                case eDbcnProviders.SqlClient:
                    scb.Add("Data Source", server);
                    scb.Add("Initial Catalog", database);
                    scb.Add("User Id", uid);
                    scb.Add("Password", pwd);
                    connectionString = scb.ConnectionString;
                    break;
                case eDbcnProviders.OracleClient:
                    scb.Add("Data Source", server);
                    scb.Add("User Id", uid);
                    scb.Add("Password", pwd);
                    connectionString = scb.ConnectionString;
                    break;
                // The two OLE DB Oracle cases differ only in the provider name.
                case eDbcnProviders.OleDbForOracle:
                    scb.Add("Provider", "MSDAORA.1");
                    scb.Add("Data Source", server);
                    scb.Add("User Id", uid);
                    scb.Add("Password", pwd);
                    scb.Add("Persist Security Info", "True");
                    connectionString = scb.ConnectionString;
                    break;
                case eDbcnProviders.OraOleDbForOracle:
                    scb.Add("Provider", "OraOLEDB.Oracle");
                    scb.Add("Data Source", server);
                    scb.Add("User Id", uid);
                    scb.Add("Password", pwd);
                    scb.Add("Persist Security Info", "True");
                    connectionString = scb.ConnectionString;
                    break;
                // SQL Server through OLE DB uses the keys "Server" and "database" instead of "Data
                // Source" and "Initial Catalog".
                case eDbcnProviders.OleDbForSql:
                    scb.Add("Provider", "sqloledb");
                    scb.Add("Server", server);
                    scb.Add("database",database);
                    scb.Add("User Id", uid);
                    scb.Add("Password", pwd);
                    connectionString=scb.ConnectionString;
                    break;
                // The web-service providers get no key-value string, only three fields joined by
                // '|' with the user id left out. For example, server "svc", database "3" and
                // password "p" give "svc|3|p".
                case eDbcnProviders.altaTecDbServiceForSql:
                case eDbcnProviders.altaTecDbServiceForOracle:
                case eDbcnProviders.altaTecDbService2ForSql:
                case eDbcnProviders.altaTecDbService2ForOracle:
                     connectionString=string.Format("{0}|{1}|{2}",server,database,pwd);
                    break;
                // Windows authentication: no user id or password is added, only the server and
                // catalog.
                case eDbcnProviders.OleDbForSqlBySSPI:
                    scb.Add("Provider", "SQLOLEDB.1");
                    scb.Add("Integrated Security", "SSPI");
                    scb.Add("Persist Security Info", "False");
                    scb.Add("Initial Catalog", database);
                    scb.Add("Data Source", server);
                    connectionString = scb.ConnectionString;
                    break;
                // Unlike the other integrated-security cases, this one still passes user id and
                // password, and uses "yes" rather than "SSPI".
                case eDbcnProviders.OracleClientBySSPI:
                    scb.Add("Integrated Security", "yes");
                    scb.Add("Provider", "msdaora");
                    scb.Add("Data Source", server);
                    scb.Add("User Id", uid);
                    scb.Add("Password", pwd);
                    connectionString = scb.ConnectionString;
                    break;
                // Same as the OLE DB integrated case, but without a Provider key, for the native
                // SQL Server client.
                case eDbcnProviders.SqlClientBySSPI:
                    scb.Add("Integrated Security", "SSPI");
                    scb.Add("Persist Security Info", "False");
                    scb.Add("Initial Catalog", database);
                    scb.Add("Data Source", server);
                    connectionString = scb.ConnectionString;
                    break;
                // MySQL takes a lowercase "server" key plus Database.
                case eDbcnProviders.MySqlClient:
                    scb.Add("server", server);
                    scb.Add("Database", database);
                    scb.Add("User Id", uid);
                    scb.Add("Password", pwd);
                    connectionString = scb.ConnectionString;
                    break;
            }
            return connectionString;
        }
    }
}
