/*
 * Defines the members every concrete database operator must supply. These cover connection and
 * manual transaction control, and commands that return counts, readers, scalars, tables or data
 * sets. They also cover saving, rewriting and appending DataTables, simple insert, update and
 * delete helpers, schema and object listing, and file upload and download. The base class itself
 * holds only shared state: connection string, command timeout, isolation level and transaction
 * status. It also holds SQL text for listing database objects on SQL Server and Oracle. eDbManager
 * picks and configures a concrete subclass per provider, and callers then work through these
 * abstract members.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;

using altaTec.Data;

using altaTec.Security;

namespace altaTec.Data
{
    /// <summary>
    /// IDbOperator 是 altaTec3 数据库操作接口。
    /// 提供以下功能：
    /// 1. 日常增删改查等操作
    /// 2. 手动管理的事务操作
    /// 3. 获取数据库对象结构信息
    /// 4. 数据上载与下载
    /// </summary>
    public abstract class eDbOperator
    {
        /// <summary>
        /// Subclasses start from auto-close on, no database type, a 30-second timeout, Chaos
        /// isolation and Auto transaction status, and may change any of them.
        /// </summary>
        protected bool _autoCloseDb = true;
        protected eDatabaseTypes _dbType = eDatabaseTypes.Null;

        protected string _connectionString;
        protected int _cmdTimeout = 30;

        protected const IsolationLevel default_IsolationLevel = IsolationLevel.Chaos;
        protected IsolationLevel _isolationLevel = default_IsolationLevel;
        protected TransactionStatus _transactionState = TransactionStatus.Auto;

        /// <summary>
        /// Lists SQL Server objects: {0} takes a where clause, and xtype codes U, V and P are shown
        /// as TABLE, VIEW and PROC while any other code appears as itself. Results sort by type,
        /// then name.
        /// </summary>
        protected const string c_sql_objects = "select name,case xtype when 'U' then 'TABLE' when 'V' then 'VIEW' when 'P' then 'PROC' else xtype end as type from sysobjects {0} order by xtype, name";
        /// <summary>
        /// Uses a fixed filter for tables and views only, with lowercase type labels unlike the
        /// uppercase labels above.
        /// </summary>
        protected const string c_sql_tables_views = "select name,case xtype when 'U' then 'table' when 'V' then 'view' end as type from sysobjects where xtype in('U','V') order by xtype, name";

        /// <summary>
        /// Lists Oracle objects from the tab view with a {0} filter slot; the fixed
        /// tables-and-views query below also returns synonyms.
        /// </summary>
        protected const string c_oracle_objects = "select tname as name,tabType as type from tab {0} order by tabType,tname";
        protected const string c_oracle_tables_views = "select tname as name,tabType as type from tab where tabType in('VIEW','TABLE','SYNONYM') order by tabType,tname";

        protected string GetDbObjectsOracleSQL(
            bool tables = true,
            bool views = true,
            bool procs = false
        )
        {
            StringBuilder sb = new StringBuilder();
            // The flags map to TABLE, VIEW and P on the tab type column.
            sb.Append("tabType in(''");
            if (tables)
            {
                sb.AppendFormat(",'TABLE'");
            }
            if (views)
            {
                sb.AppendFormat(",'VIEW'");
            }
            if (procs)
            {
                sb.AppendFormat(",'P'");
            }
            sb.Append(")");
            return string.Format(c_oracle_objects, sb.ToString());
        }

        /// <summary>
        /// Builds the where clause for c_sql_objects from the flags. The list starts with an empty
        /// literal so it stays valid when every flag is false, and then matches no object. With the
        /// defaults it produces select ... from sysobjects  where xtype in('','U','V') order by
        /// xtype, name.
        /// </summary>
        protected string GetDbObjectsMsSqlSQL(
            bool tables = true,
            bool views = true,
            bool procs = false
        )
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(" where xtype in(''");
            if (tables)
            {
                sb.AppendFormat(",'U'");
            }
            if (views)
            {
                sb.AppendFormat(",'V'");
            }
            if (procs)
            {
                sb.AppendFormat(",'P'");
            }
            sb.Append(")");
            return string.Format(c_sql_objects, sb.ToString());
        }

        /// <summary>
        /// 是否启用事务
        /// </summary>
        public abstract bool EnabledTrans { get; set; }

        /// <summary>
        /// Only readable here, unlike EnabledTrans, which callers can also set.
        /// </summary>
        public abstract bool IsTrans { get; }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public abstract eDatabaseTypes DbType { get; }

        #region 基本操作
        /// <summary>
        /// 超时限制，默认为30秒。
        /// </summary>
        public int CommandTimeout
        {
            // Measured in seconds and starting at 30; the value is only stored here for subclasses
            // to use.
            get { return _cmdTimeout; }
            set { _cmdTimeout = value; }
        }

        /// <summary>
        /// 数据库联接
        /// </summary>
        public string ConnectionString
        {
            // Setting it opens nothing; eDbManager assigns it before calling OpenConnection on
            // service operators.
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// 打开连接
        /// </summary>
        public abstract void OpenConnection();
        /// <summary>
        /// 关闭连接
        /// </summary>
        public abstract void CloseConnection();

        /// <summary>
        /// 开始手动控制事务
        /// </summary>
        public abstract void BeginTrans();

        /// <summary>
        /// 指定以下隔离等级开始手动控制事务
        /// </summary>
        public abstract void BeginTrans(IsolationLevel level);

        /// <summary>
        /// 提交手动控制的事务
        /// </summary>
        public abstract void CommitTrans();

        /// <summary>
        /// 回滚和操纵事务。
        /// </summary>
        public abstract void RollbackTrans();
        #endregion

        #region 执行DB命令对象
        /// <summary>
        /// 执行SQL，返回受影响记录数目。
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public abstract int ExecuteNonQuery(string sql);

        /// <summary>
        /// 执行SQL，SQL可以为SQL语句或存储过程名称
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public abstract DbDataReader ExecuteReader(string sql);
        /// <summary>
        /// CommandBehavior and CommandType are separate enum types, so each ExecuteReader call
        /// binds to exactly one overload.
        /// </summary>
        public abstract DbDataReader ExecuteReader(string sql, CommandBehavior behavior);
        public abstract DbDataReader ExecuteReader(string sql, CommandType commandType);
        public abstract DbDataReader ExecuteReader(string sql, CommandType commandType, CommandBehavior behavior);

        public abstract object ExecuteScalar(string sql);
        /// <summary>
        /// A call with only the SQL binds to ExecuteScalar(string) under C# overload rules, not to
        /// this params form with an empty array; pass arguments to reach this one.
        /// </summary>
        public abstract object ExecuteScalar(string sql, params object[] args);

        /// <summary>
        /// Arguments are passed positionally through params; ExecuteProcedureTable below takes the
        /// same arguments but returns a DataTable.
        /// </summary>
        public abstract int ExecuteProcedure(string procedureName, params object[] args);
        public abstract DataTable ExecuteProcedureTable(string procedureName, params object[] args);

        public abstract DataTable ExecuteTable(string sql);
        public abstract DataTable ExecuteTable(string sql, CommandType commandType);
        public abstract DataTable ExecuteTable(string sql, CommandType commandType, params object[] args);
        /// <summary>
        /// Takes any number of statements through params and returns a single DataSet for all of
        /// them.
        /// </summary>
        public abstract DataSet ExecuteTables(params string[] sqls);

        /// <summary>
        /// Save is overloaded for a table with an explicit target and key, a table alone, and a
        /// whole DataSet.
        /// </summary>
        public abstract void Save(DataTable dTable, string tableName, string primaryKey);
        public abstract void Save(DataTable dTable);
        public abstract void Save(DataSet dSet);
        public abstract DataTable ExecuteSchema(string commandText);
        #endregion

        #region XML操作
        public abstract void SaveNewest(DataTable dTable, string tableName, string primaryKey);
        #endregion
        #region 常规写操作
        /// <summary>
        /// 覆盖DataTable的内容，如果DataTable和数据库不匹配，将会同时调整数据表结构
        /// </summary>
        /// <param name="dTable"></param>
        public abstract void Write(DataTable dTable);

        /// <summary>
        /// 覆盖DataTable的内容，指定数据库中对应的表名，和指定主键
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public abstract void Write(DataTable dTable, string tableName, string primaryKey);

        /// <summary>
        /// 重写数据库对应的表，即先清空表的数据，然后追加数据
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public abstract void Rewrite(DataTable dTable, string tableName, string primaryKey);
        /// <summary>
        /// A call with three strings binds to the Rewrite above, not to this one with no key
        /// values; pass at least one key value to reach this overload.
        /// </summary>
        public abstract void Rewrite(DataTable dTable, string tableName, string keyColumnName, params object[] keyValues);

        public abstract void Rewrite(DataTable dTable);

        /// <summary>
        /// 将数据追加到数据库的最后
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        public abstract void Append(DataTable dTable, string tableName);
        public abstract void Append(DataTable dTable);

        public abstract void BulkCopy(DataTable dTalbe);
        public abstract void BulkCopy(DataTable dTable, string tableName);
        #endregion
        #region 简化操作
        /// <summary>
        /// keyValue is params, so the key values follow the key column name as separate arguments.
        /// </summary>
        public abstract int Delete(string tableName, string primaryKey, params object[] keyValue);

        /// <summary>
        /// 从DataRow更新
        /// </summary>
        /// <param name="row"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public abstract void Update(DataRow row, string tableName, string primaryKey);

        public abstract int Insert(string tableName, string[] columns, object[] values);
        /// <summary>
        /// With four arguments whose last one is a string, C# binds to this where-clause form
        /// rather than to the key form with no key values; add key values to select the overload
        /// below.
        /// </summary>
        public abstract int Update(string tableName, string[] columns, object[] values, string where);
        public abstract int Update(string tableName, string[] columns, object[] values, string primaryKey, params object[] keyValue);
        #endregion
        #region 直接执行操作
        /// <summary>
        /// ExecuteNonQuery(sql) with no values binds to the single-argument overload declared
        /// earlier, not to this one.
        /// </summary>
        public abstract int ExecuteNonQuery(string sql, params object[] values);
        #endregion
        #region 数据库信息
        public abstract DataTable GetTableSchema(string tableName);
        public abstract DataTable GetTableSchema(string tableName, CommandBehavior behavior);
        public abstract void CheckTableSchema(DataTable table, string tableName);

        public abstract DataSet Query(params string[] sqls);

        /// <summary>
        /// 尝试是否可以连接
        /// </summary>
        /// <returns></returns>
        public abstract bool TryConnection();
        public abstract string TryConnect();

        /// <summary>
        /// 判断指定名称的表或视图是否存在
        /// </summary>
        /// <param name="name">要判定的表或视图</param>
        /// <returns></returns>
        public abstract bool Exists(string name);

        /// <summary>
        /// 获取数据库中所有表
        /// </summary>
        /// <returns></returns>

        public abstract string[] GetTables();

        public abstract string[] GetDataSources();

        public abstract DataTable GetDbObjects();
        /// <summary>
        /// GetDbObjects() with no arguments binds to the parameterless overload above; pass or name
        /// a flag to reach this one, whose defaults list tables and views but not procedures.
        /// </summary>
        public abstract DataTable GetDbObjects(bool tables=true, bool views=true, bool procs=false);
        #endregion
        #region 上载与下载
        public abstract byte[] Download(string fileName);
        public abstract string Upload(byte[] fileStream, string fileName);
        #endregion

        #region 其它公共操作

        /// <summary>
        /// 获取某一对象的最大数字编码
        /// </summary>
        /// <param name="tableName">对象名称，可以是表或视图名</param>
        /// <param name="keyField">关键字段名，一般为数字关键字</param>
        /// <returns></returns>
        public abstract int GetMaxID(string tableName, string keyField);
        /// <summary>
        /// 在数据库端，获取数据库当前日期。
        /// </summary>
        /// <returns></returns>
        public abstract DateTime GetDbDate();
        #endregion
        #region 本地事务操作
        /// <summary>
        /// Protected hooks for a subclass's own local transaction handling, separate from the
        /// public BeginTrans, CommitTrans and RollbackTrans.
        /// </summary>
        protected abstract void LocalTransBegin();
        protected abstract void LocalTransCommit();
        protected abstract void LocalTransRollback();
        protected abstract void LocalTransReset();
        #endregion

    }
}
