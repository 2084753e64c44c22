/*
 * Holds the login details for one SQL Server or Oracle database and converts between them and an
 * OLE DB connection string. Details enter through the two typed constructors, through the setters,
 * or as a whole string that AnalyzeConnectionString splits into server, database, user, password
 * and engine type. GetOleDbConnectionString goes the other way and builds a fresh string from the
 * fields. It does not change the stored ConnectionString, which only returns the text last handed
 * in. A string produced by GetOleDbConnectionString parses back into the same fields.
 */
using System;

namespace altaTec.Data
{
    public class DatabaseConnectionInfo
    {
        private string _uid = "";
        private string _pwd = "";
        private string _server = "";
        private string _database = "";
        /// <summary>
        /// SQLServer is the fallback engine: the empty constructor keeps it, and so does any parsed
        /// string without a recognised Provider.
        /// </summary>
        private DatabaseTypeEnum _dbType = DatabaseTypeEnum.SQLServer;
        private string _connectionString = "";
        /// <summary>
        /// Written only when SetConnectionString catches a parse error and never cleared
        /// afterwards, so a later success leaves the old message in place.
        /// </summary>
        private string _errDesc = "";

        private string _id = "";
        private string _desc = "";

        /// <summary>
        /// 采用SQL SERVER方式构建
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="server"></param>
        /// <param name="database"></param>
        public DatabaseConnectionInfo(string userId, string password, string server, string database)
        {
            // The four-argument form always means SQL Server and the three-argument form below
            // always means Oracle. ConnectionString stays empty in both until SetConnectionString
            // is called.
            _dbType = DatabaseTypeEnum.SQLServer;
            _uid = userId;
            _pwd = password;
            _database = database;
            _server = server;
        }
        /// <summary>
        /// 采用ORACLE方式构建
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="server"></param>
        public DatabaseConnectionInfo(string userId, string password, string server)
        {
            _dbType = DatabaseTypeEnum.Oracle;
            _uid = userId;
            _pwd = password;
            _database = "";
            _server = server;
        }
        /// <summary>
        /// 采用连接字符串构建
        /// </summary>
        /// <param name="connectionString"></param>
        public DatabaseConnectionInfo(string connectionString)
        {
            // Unlike SetConnectionString, this constructor does not catch, so a null string throws
            // a NullReferenceException out of the constructor.
            _connectionString = connectionString;
            //分析连接字串
            AnalyzeConnectionString();
        }
        public DatabaseConnectionInfo()
        {
        }
        /// <summary>
        /// 数据库类型
        /// </summary>
        public DatabaseTypeEnum DBType
        {
            get { return _dbType; }
            set { _dbType = value; }
        }
        /// <summary>
        /// 连接服务器名称
        /// </summary>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string Database
        {
            get { return _database; }
            set { _database = value; }
        }
        /// <summary>
        /// 登陆ID
        /// </summary>
        public string UserId
        {
            get { return _uid; }
            set { _uid = value; }
        }
        /// <summary>
        /// 登陆密码
        /// </summary>
        public string Password
        {
            get { return _pwd; }
            set { _pwd = value; }
        }
        /// <summary>
        /// 应用程序连接字符串
        /// </summary>
        public string ConnectionString
        {
            // Read-only: it changes only through the string constructor or SetConnectionString.
            get { return _connectionString; }
        }
        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrDesc
        {
            get { return _errDesc; }
        }

        public string ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        /// <summary>
        /// 设置连接字符串
        /// </summary>
        /// <param name="connectionString"></param>
        public bool SetConnectionString(string connectionString)
        {
            // The string is stored before parsing, so it is kept even when parsing fails and false
            // is returned.
            _connectionString = connectionString;
            try
            {
                // Fields the new string does not mention keep their previous values rather than
                // being cleared.
                AnalyzeConnectionString();
                return true;
            }
            catch (Exception e)
            {
                _errDesc = e.Message;
                return false;
            }
        }
        /// <summary>
        /// 分析连接字符串
        /// </summary>
        private void AnalyzeConnectionString()
        {
            try
            {
                // Splitting on ';' and then '=' means a pair whose value itself contains '='
                // produces more than two parts and is skipped below. Values are taken as written,
                // without trimming or unquoting.
                string[] connString = this._connectionString.Split(';');
                for (int i = 0; i < connString.Length; i++)
                {
                    if (connString[i].Length == 0)
                        continue;
                    string[] subConnString = connString[i].Split('=');
                    if (subConnString.Length != 2)
                        continue;
                    // Keys are compared lowercased with spaces removed. So "User Id", "USERID" and
                    // "uid" all land on the same case, and "Data Source" becomes "datasource".
                    switch (subConnString[0].ToLower().Replace(" ", string.Empty))
                    {
                        case "provider": //连接数据库类型
                            {
                                // Only these two OLE DB provider names set the engine; any other
                                // provider leaves _dbType as it was.
                                if (subConnString[1].Equals("msdaora", StringComparison.OrdinalIgnoreCase))
                                {
                                    _dbType = DatabaseTypeEnum.Oracle;
                                }
                                else if (subConnString[1].Equals("sqloledb", StringComparison.OrdinalIgnoreCase))
                                {
                                    _dbType = DatabaseTypeEnum.SQLServer;
                                }
                            } break;
                        case "server": //连接服务器名称
                            _server = subConnString[1];
                            break;
                        case "datasource": //连接服务器名称
                            _server = subConnString[1];
                            break;
                        case "database": //数据库名称
                            _database = subConnString[1];
                            break;
                        case "userid": //登陆ID
                        case "uid":
                            _uid = subConnString[1];
                            break;
                        case "password": //登陆密码
                            _pwd = subConnString[1];
                            break;
                        case "pwd": //登陆密码
                            _pwd = subConnString[1];
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }


        private string SubString(string str, string startFlag, string endFlag)
        {
            int start = str.IndexOf(startFlag, StringComparison.OrdinalIgnoreCase);
            int end = str.IndexOf(endFlag, start, StringComparison.OrdinalIgnoreCase);
            int length = end - start;

            if (length > 0)
                return str.Substring(start, length);
            else
                return string.Empty;

        }
        /// <summary>
        /// 产生导出的数据库连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetOleDbConnectionString()
        {
            string str_connString = "";
            // Example: with server "db1", database "sales", user "u1" and password "p1", the SQL
            // Server branch gives "Provider=sqloledb;Server=db1;Database=sales;User
            // Id=u1;Password=p1". The Oracle branch ignores the database and ends with ';'. Any
            // other engine value yields an empty string.
            switch (_dbType)
            {
                case DatabaseTypeEnum.Oracle: //ORACLE
                    str_connString = "Provider=msdaora;Data Source=" + _server + ";User Id=" + _uid + ";Password=" + _pwd + ";";
                    break;
                case DatabaseTypeEnum.SQLServer:
                    str_connString = "Provider=sqloledb;Server=" + _server + ";Database=" + _database + ";User Id=" + _uid + ";Password=" + _pwd;
                    break;
                default:
                    str_connString = "";
                    break;
            }
            return str_connString;
        }
        /// <summary>
        /// Picks the engine from the database name alone: an empty database means Oracle, anything
        /// else means SQL Server. A null database throws on Length.
        /// </summary>
        public static string GetOleDbConnectionString(string userId, string password, string server, string database)
        {
            string str_connString = "";
            if (database.Length == 0)
                str_connString = "Provider=msdaora;Data Source=" + server + ";User Id=" + userId + ";Password=" + password + ";";
            else
                str_connString = "Provider=sqloledb;Server=" + server + ";Database=" + database + ";User Id=" + userId + ";Password=" + password;
            return str_connString;
        }
        public static string GetOleDbConnectionString(string userId, string password, string server)
        {
            // Passing an empty database forces the Oracle form.
            return GetOleDbConnectionString(userId, password, server, string.Empty);
        }
    }
}
