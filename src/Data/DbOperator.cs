namespace altaTec.Data
{
    /// <summary>
    /// The member order sets the numeric values, SQLServer = 0 through Null = 6. Reordering would
    /// change any stored or compared integers.
    /// </summary>
    public enum eDatabaseTypes
    {
        /// <summary>
        /// SQLServer数据库
        /// </summary>
        SQLServer,
        /// <summary>
        /// Oracle数据库
        /// </summary>
        Oracle,
        /// <summary>
        /// Microsoft Access数据库
        /// </summary>
        Access,
        /// <summary>
        /// IBM DB2数据库
        /// </summary>
        DB2,
        /// <summary>
        /// Sybase数据库
        /// </summary>
        Sybase,
        /// <summary>
        /// MySQL数据库
        /// </summary>
        MySQL,
        /// <summary>
        /// 非法的数据库
        /// </summary>
        Null
    }

    /// <summary>
    /// Has the same members and order as eDatabaseTypes. The two are separate types and need an
    /// explicit cast between them.
    /// </summary>
    public enum DatabaseTypeEnum
    {
        /// <summary>
        /// SQLServer数据库
        /// </summary>
        SQLServer,
        /// <summary>
        /// Oracle数据库
        /// </summary>
        Oracle,
        /// <summary>
        /// Microsoft Access数据库
        /// </summary>
        Access,
        /// <summary>
        /// IBM DB2数据库
        /// </summary>
        DB2,
        /// <summary>
        /// Sybase数据库
        /// </summary>
        Sybase,
        /// <summary>
        /// MySQL数据库
        /// </summary>
        MySQL,
        /// <summary>
        /// 非法的数据库
        /// </summary>
        Null
    }

    /// <summary>
    /// Null marks an invalid object type. The members take values 0 through 5 in the order listed.
    /// </summary>
    public enum DatabaseObjectTypeEnum
    {
        /// <summary>
        /// 表
        /// </summary>
        Table,
        /// <summary>
        /// 视图
        /// </summary>
        View,
        /// <summary>
        /// 函数
        /// </summary>
        Function,
        /// <summary>
        /// 触发器
        /// </summary>
        Trigger,
        /// <summary>
        /// 存储过程
        /// </summary>
        Procedure,
        /// <summary>
        /// 无效对象
        /// </summary>
        Null
    }

    /// <summary>
    /// 数据写入模式
    /// </summary>
    public enum DataWriteModeEnum
    {
        /// <summary>
        /// 添加新数据
        /// </summary>
        Add,
        /// <summary>
        /// 更新,若数据不存在则添加
        /// </summary>
        Update,
        /// <summary>
        /// 删除数据
        /// </summary>
        Delete,
        /// <summary>
        /// 更新,若不存在则不操作
        /// </summary>
        Ignore
    }

    /// <summary>
    /// Numbering starts at 1, so default(ReturnResult) is 0 and matches no named member.
    /// </summary>
    public enum ReturnResult
    {
        OK = 1,
        No,
        Cancel,
        Yes,
        None,
        Err,
        Ignore,
        Abort
    }

    /// <summary>
    /// Default is 0, so a newly created value of this type starts as Default.
    /// </summary>
    public enum EditStateEnum
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default,
        /// <summary>
        /// 新增() 等数据表的一列数据调用此状态
        /// </summary>
        New,
        /// <summary>
        /// 更新()  等数据表的一列数据调用此状态
        /// </summary>
        Updated,
        /// <summary>
        /// 删除() 等数据表的一列数据调用此状态
        /// </summary>
        Deleted
    }

    /// <summary>
    /// 事务状态
    /// </summary>
    public enum TransactionStatus
    {
        /// <summary>
        /// 自动启动事务
        /// </summary>
        Auto,
        /// <summary>
        /// 激活事务状态
        /// </summary>
        Enabled,
        /// <summary>
        /// 禁用事务状态
        /// </summary>
        Disabled
    }

    /// <summary>
    /// eMIS中使用的数据库提供者类型
    /// </summary>
    public enum eDbcnProviderType
    {
        /// <summary>
        /// System.Data.SqlClient.SqlConnection
        /// </summary>
        SqlClient,
        /// <summary>
        /// System.Data.OracleClient.OracleConnection
        /// </summary>
        OracleClient,
        /// <summary>
        /// System.Data.OleDb.OleDbConnection
        /// </summary>
        OleDb,
        /// <summary>
        /// System.Data.Odbc.OdbcConnection
        /// </summary>
        Odbc,
        /// <summary>
        /// 无效
        /// </summary>
        Null
    }

    /// <summary>
    /// eMIS中使用的数据库提供者(供连接字符串的&lt;connectionStrings&gt;使用(ref:_char))
    /// </summary>
    public enum eDbcnProviders
    {
        /// <summary>
        /// 可访问SQLSERVER数据库,对应=SqlClient
        /// </summary>
        SqlClient,
        /// <summary>
        /// 可访问ORACLE数据库,对应=OracleClient
        /// </summary>
        OracleClient,
        /// <summary>
        /// 可访问SQLSERVER数据库,对应=OleDb
        /// </summary>
        OleDbForSql,
        /// <summary>
        /// 可访问ORACLE数据库,对应=OleDb
        /// </summary>
        OleDbForOracle,
        /// <summary>
        /// 可访问ORACLE数据库,对应=OleDb
        /// </summary>
        OraOleDbForOracle,
        /// <summary>
        /// 未定义
        /// </summary>
        Undefined,
        /// <summary>
        /// Members from here on have no comments. Their values continue after Undefined (5), so
        /// altaTecDbServiceForSql is 6 and MySqlClient is 13.
        /// </summary>
        altaTecDbServiceForSql,
        altaTecDbServiceForOracle,
        OleDbForSqlBySSPI,
        SqlClientBySSPI,
        OracleClientBySSPI,
        altaTecDbService2ForSql,
        altaTecDbService2ForOracle,
        MySqlClient,
    }

    /// <summary>
    /// C#中枚举不能为字符串类型,所以我们采用结构体的常量来解决这个问题(_char)
    /// </summary>
    public struct eDbcnProviderText
    {
        /// <summary>
        /// 可访问SQLSERVER数据库,对应=eDbcnProviders.SqlClient
        /// </summary>
        public const string SqlClient = "mssql";

        /// <summary>
        /// 可访问ORACLE数据库,对应=eDbcnProviders.OracleClient
        /// </summary>
        public const string OracleClient = "oracle";

        /// <summary>
        /// 可访问SQLSERVER数据库,对应=eDbcnProviders.OleDbForSql
        /// </summary>
        public const string OleDbForSql = "oledb-sql";

        /// <summary>
        /// 可访问ORACLE数据库,对应=eDbcnProviders.OleDbForOracle
        /// </summary>
        public const string OleDbForOracle = "oledb-oracle";

        /// <summary>
        /// 可访问ORACLE数据库,对应=eDbcnProviders.OraOleDbForOracle
        /// </summary>
        public const string OraOleDbForOracle = "oraoledb-oracle";

        /// <summary>
        /// 可访问SQLSERVER数据库,对应=eDbcnProviders.altaTecDbServiceForSql
        /// </summary>
        public const string altaTecDbServiceForSql = "emisdbservice-sql";

        /// <summary>
        /// 可访问ORACLE数据库,对应=eDbcnProviders.altaTecDbServiceForOracle
        /// </summary>
        public const string altaTecDbServiceForOracle = "emisdbservice-oracle";

        /// <summary>
        /// 可访问SQLSERVER数据库,对应=eDbcnProviders.OleDbForSqlBySSPI
        /// </summary>
        public const string OleDbForSqlBySSPI = "oledb-sql-sspi";

        /// <summary>
        /// Text keys pair with eDbcnProviders members by name. Each constant's value is the text
        /// used for the matching enum member.
        /// </summary>
        public const string SqlClientBySSPI = "mssql-sspi";

        public const string OracleClientBySSPI = "oracle-sspi";

        /// <summary>
        /// altaTec4.0 数据库服务器 SQL
        /// </summary>
        public const string altaTecDbService2ForSql = "emisdbservice2-sql";

        /// <summary>
        /// altaTec4.0 数据库服务器 Oracle
        /// </summary>
        public const string altaTecDbService2ForOracle = "emisdbservice2-oracle";

        /// <summary>
        /// MySQL
        /// </summary>
        public const string MySqlClient = "mysql";
    }

    /// <summary>
    /// 行处理
    /// </summary>
    public struct eRowActionType
    {
        /// <summary>
        /// Short codes that mark how a row is handled. The comment on Override says "ignore", but
        /// its value is "ovr".
        /// </summary>
        public const string Add = "add";//新增
        public const string Delete = "del";//删除
        public const string Modify = "mod";//修改
        public const string Override = "ovr";//忽略
    }
}
