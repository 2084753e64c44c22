/*
 * Implements the base operator's data access against SQL Server through one shared SqlConnection
 * and an optional shared SqlTransaction. Each public data method first calls OpenDb, attaches the
 * shared transaction to its command when one exists, and runs the command. Many then call CloseDb,
 * which closes the connection only while _autoCloseDb is true; OpenConnection clears that flag so
 * the connection stays open between calls. The row-writing methods (Write, Save, Append, Rewrite)
 * build parameterised insert, update and delete commands from a DataTable's columns and run them
 * row by row under the transaction that GetTransaction picks from _transactionState. To make
 * several calls one unit of work, call BeginTrans, then the data methods, then CommitTrans or
 * RollbackTrans.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Data;
using System.Text;
using System.Data.Common;

namespace altaTec.Data
{
    /// <summary>
    /// MS SQLServer 实现 eDbOperator 中定义的所有抽象方法
    /// </summary>
    internal class eSqlDbOperator:eDbOperator
    {
        #region 构造函数

        /// <summary>
        /// Starts with an empty connection string. OpenDb copies _connectionString into the
        /// connection each time it opens, so the string must hold a valid value before the first
        /// call that opens.
        /// </summary>
        public eSqlDbOperator():this(string.Empty)
        { }

        public eSqlDbOperator(string connectionString)
        {
            _connectionString = connectionString;
            // DbType is fixed to SQL Server. The isolation level starts at ReadCommitted and is
            // used by BeginTrans(), GetTransaction, LocalTransBegin and the local transaction in
            // Rewrite.
            _dbType = eDatabaseTypes.SQLServer;
            _isolationLevel = IsolationLevel.ReadCommitted;
        }

        #endregion

        #region 数据库操作

        /// <summary>
        /// The connection every command on this operator shares. Its connection string is set when
        /// OpenDb or TryConnect opens it, not here.
        /// </summary>
        private SqlConnection _cn = new SqlConnection();
        /// <summary>
        /// The shared transaction, set by BeginTrans and LocalTransBegin. IsTrans tests it for
        /// null, and every command builder enlists the command in it while it is set.
        /// </summary>
        protected SqlTransaction _trans = null;

        /// <summary>
        /// 数据库类型
        /// </summary>
        public override eDatabaseTypes DbType
        {
            get { return eDatabaseTypes.SQLServer; }
        }

        /// <summary>
        /// 打开数据库
        /// </summary>
        public override void OpenConnection()
        {
            // Clearing _autoCloseDb makes CloseDb do nothing, so the connection stays open across
            // later calls until CloseConnection or CommitTrans closes it.
            _autoCloseDb = false;
            OpenDb();
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public override void CloseConnection()
        {
            // Closes whatever _autoCloseDb says, unlike CloseDb, and skips the call when the
            // connection is already closed. _trans is not cleared here.
            if (_cn.State != ConnectionState.Closed)
            {
                _cn.Close();
            }
        }

        /// <summary>
        /// 判断是否开启事务
        /// </summary>
        public override bool IsTrans
        {
            get
            { 
                // True whenever a transaction object exists, whatever _transactionState holds.
                // Each command builder uses this test to decide whether to enlist.
                return _trans != null;
            }
        }

        /// <summary>
        /// 判断是否开启事务
        /// </summary>
        public override bool EnabledTrans
        {
            get
            {
                // Needs both a shared transaction and the Enabled state. Rewrite uses it to decide
                // between reusing _trans and starting its own transaction.
                return (_trans != null) && (_transactionState == TransactionStatus.Enabled);
            }
            set
            {
                // The setter only changes the state: true gives Enabled and false gives Disabled.
                // It never creates or drops _trans.
                _transactionState = value ? TransactionStatus.Enabled : TransactionStatus.Disabled;
            }
        }

        /// <summary>
        /// 开始事务
        /// </summary>
        public override void BeginTrans()
        {
            // The state is set to Enabled first, so GetTransaction hands later write methods
            // _trans instead of starting, committing and rolling back transactions of their own.
            _transactionState = TransactionStatus.Enabled;
            // OpenConnection also turns auto-close off, because closing the connection in the
            // middle would end the transaction.
            OpenConnection();
            // Uses the stored isolation level, which is ReadCommitted unless an earlier
            // BeginTrans(level) replaced it.
            _trans = _cn.BeginTransaction(_isolationLevel);
        }

        /// <summary>
        /// 开始事务
        /// </summary>
        /// <param name="level"></param>
        public override void BeginTrans(IsolationLevel level)
        {
            _transactionState = TransactionStatus.Enabled;
            OpenConnection();
            // The level is kept, so later BeginTrans() calls and local transactions use it as
            // well.
            _isolationLevel = level;
            _trans = _cn.BeginTransaction(level);
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public override void CommitTrans()
        {
            // With no transaction the commit is skipped, but the connection is still closed and
            // the state still returns to Auto.
            if (_trans != null)
            {
                _trans.Commit();
            }
            // The connection is closed even though _autoCloseDb stays false. The next data call
            // reopens it through OpenDb.
            CloseConnection();
            _trans = null;
            // Back in Auto, every write method again starts and commits its own transaction
            // through GetTransaction.
            _transactionState = TransactionStatus.Auto;
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public override void RollbackTrans()
        {
            // Unlike CommitTrans, this leaves the connection open. Only the transaction is dropped
            // and the state returns to Auto.
            if(_trans!=null)
            {
                _trans.Rollback();
            }
            _trans = null;
            _transactionState = TransactionStatus.Auto;
        }

        /// <summary>
        /// 执行存储过程，返回受影响的记录数
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override int ExecuteProcedure(string procedureName, params object[] args)
        {
            OpenDb();
            SqlCommand cmd = _cn.CreateCommand();
            if (IsTrans)
            {
                cmd.Transaction = _trans;
            }
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = procedureName;
            int ret;
            for (int i = 0; i < args.Length; i++)
            {
                // Arguments are sent in order under the names p0, p1, ..., so they reach only
                // procedure parameters declared with those names. For example, args {5, "x"}
                // become p0=5 and p1="x". With no args the procedure runs without parameters.
                cmd.Parameters.AddWithValue(string.Format("p{0}", i), args[i]);
            }
            ret = cmd.ExecuteNonQuery();
            // Closes only in auto-close mode, so inside BeginTrans the connection stays open for
            // the next call.
            CloseDb();
            return ret;
        }

        /// <summary>
        /// 执行存储过程，返回DataTable
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override DataTable ExecuteProcedureTable(string procedureName,  params object[] args)
        {
            // Unlike ExecuteProcedure, this looks the parameter names up in the catalog and then
            // binds args to them by position, so callers do not need to know the names.
            DataTable dt = new DataTable();
            OpenDb();
            // For a stored procedure, syscolumns holds one row per parameter. It is joined to
            // sysobjects through OBJECT_ID of the procedure name, and colorder keeps the
            // declaration order.
            string sql = "select name from syscolumns where exists(select * from sysobjects where id=OBJECT_ID(@procName) and syscolumns.id=sysobjects.id) order by colorder";
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, _cn))
            {
                //开启事务
                if (IsTrans)
                {
                    adapter.SelectCommand.Transaction = _trans;
                }
                IList<string> paramNames = new List<string>();
                //查找存储过程的参数
                if (args.Length != 0)
                {
                    // The lookup runs only when args are given. With no args, paramNames stays
                    // empty and the procedure is called with no parameters.
                    DataTable dTemp = new DataTable();
                    adapter.SelectCommand.CommandText = sql;
                    adapter.SelectCommand.CommandType = CommandType.Text;
                    adapter.SelectCommand.Parameters.AddWithValue("@procName", procedureName);
                    adapter.Fill(dTemp);
                    foreach (DataRow dr in dTemp.Rows)
                    {
                        paramNames.Add(Convert.ToString(dr[0]));
                    }
                }
                // Removes the @procName lookup parameter so it is not sent to the procedure.
                adapter.SelectCommand.Parameters.Clear();
                adapter.SelectCommand.CommandText = procedureName;
                adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                for (int i = 0; i < paramNames.Count; i++)
                {
                    // Binding stops at the shorter of the two lists. For example, three declared
                    // parameters and two args bind the first two names, and the third parameter is
                    // not sent. Args beyond the declared parameters are dropped.
                    if (i >= args.Length)
                    {
                        break;
                    }
                    adapter.SelectCommand.Parameters.AddWithValue(paramNames[i], args[i]);
                }
                DataSet ds = new DataSet();
                adapter.Fill(ds, "_tab1");
                // The table is copied out of the DataSet so the returned table has no parent set.
                // When the procedure returns several result sets, only the first one, filled as
                // _tab1, is returned.
                dt = ds.Tables["_tab1"].Copy();
            }
            return dt;
        }

        /// <summary>
        /// Opens only when the state is not Open, and assigns the connection string just before
        /// opening. Every public data method calls this first, so callers never need to open
        /// explicitly.
        /// </summary>
        private void OpenDb()
        {
            if (_cn.State != ConnectionState.Open)
            {
                _cn.ConnectionString = _connectionString;
                _cn.Open();
            }
        }

        /// <summary>
        /// Closes only in auto-close mode. Once OpenConnection or BeginTrans has cleared
        /// _autoCloseDb, the connection stays open until CloseConnection or CommitTrans.
        /// </summary>
        private void CloseDb()
        {
            if (_autoCloseDb)
            {
                _cn.Close();
            }
        }

        /// <summary>
        /// 执行非查询（INST，DELETE，UPDATE等操作），返回受影响的记录数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override int ExecuteNonQuery(string sql)
        {
            OpenDb();
            using (SqlCommand cmd = new SqlCommand(sql, _cn))
            {
                // _cmdTimeout from the base class is applied here and in the parameterised
                // ExecuteNonQuery overload. The other commands in this class keep the SqlCommand
                // default timeout.
                cmd.CommandTimeout = _cmdTimeout;
                if (IsTrans)
                {
                    cmd.Transaction = _trans;
                }
                // This method does not call CloseDb, so the connection remains open after it
                // returns.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回DbDataReader对象
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql)
        {
            return ExecuteReader(sql, CommandType.Text);
        }

        /// <summary>
        /// 执行SQL语句，返回DbDataReader对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql, CommandBehavior behavior)
        {
            return ExecuteReader(sql, CommandType.Text, behavior);
        }

        /// <summary>
        /// 执行SQL语句，返回DbDataReader对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="commandType"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql, CommandType commandType)
        {
            // In auto-close mode the reader is created with CloseConnection, so closing the reader
            // also closes the shared connection. Otherwise the connection stays open for later
            // calls.
            return ExecuteReader(sql, commandType, _autoCloseDb?CommandBehavior.CloseConnection:CommandBehavior.Default);
        }

        /// <summary>
        /// 执行SQL语句，返回DbDataReader对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="commandType"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql, CommandType commandType, CommandBehavior behavior)
        {
            OpenDb();
            using (SqlCommand cmd = new SqlCommand(sql))
            {
                cmd.Connection = _cn;
                if (IsTrans)
                {
                    cmd.Transaction = _trans;
                }
                cmd.CommandType = commandType;
                // The behaviour passed in decides whether closing the reader also closes the
                // shared connection. Callers own the returned reader and must close it.
                return cmd.ExecuteReader(behavior);
            }
        }

        /// <summary>
        /// 执行SQL语句，返回单值
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override object ExecuteScalar(string sql)
        {
            OpenDb();
            using (SqlCommand cmd = new SqlCommand(sql, _cn))
            {
                if (IsTrans)
                {
                    cmd.Transaction = _trans;
                }
                // Returns the first column of the first row: null when there are no rows, and
                // DBNull when that value is NULL.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回单值
        /// </summary>
        /// <param name="sql">SQL语句或存储过程名称</param>
        /// <param name="args">SQL语句中的参数</param>
        /// <returns></returns>
        public override object ExecuteScalar(string sql, params object[] args)
        {
            OpenDb();
            using (SqlCommand cmd = new SqlCommand(sql, _cn))
            {
                if (IsTrans)
                {
                    cmd.Transaction = _trans;
                }
                for (int i = 0; i < args.Length; i++)
                {
                    // The SQL text must use the placeholders @p0, @p1, ... in argument order. For
                    // example, "select count(*) from T where a=@p0 and b=@p1" with args {1, 2}
                    // binds a=1 and b=2.
                    cmd.Parameters.AddWithValue(string.Format("@p{0}", i), args[i]);
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回DataTable对象
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override DataTable ExecuteTable(string sql)
        {
            string temp = sql.Trim();
            // Only text that begins with "select " after trimming (case-insensitive) runs as SQL
            // text. Anything else, including a "with" query or "select" followed by a newline or
            // tab, is run as a stored procedure name.
            if (temp.StartsWith("select ", StringComparison.CurrentCultureIgnoreCase))
            {
                return ExecuteTable(sql, CommandType.Text);
            }
            return ExecuteTable(sql, CommandType.StoredProcedure);
        }

        /// <summary>
        /// 执行SQL语句，返回DataTable对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="commandType"></param>
        /// <returns></returns>
        public override DataTable ExecuteTable(string sql, CommandType commandType)
        {
            DataTable dtResult = new DataTable();
            OpenDb();
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, _cn))
            {
                adapter.SelectCommand.CommandType = commandType;
                if (IsTrans)
                {
                    adapter.SelectCommand.Transaction = _trans;
                }
                var ds = new DataSet();
                adapter.Fill(ds, "tab1");
                // Fills a DataSet table named tab1 and returns a copy of it. When the command
                // yields several result sets, only the first is returned.
                dtResult = ds.Tables["tab1"].Copy();
            }
            // Closes only in auto-close mode, as in the other methods.
            CloseDb();
            return dtResult;
        }

        /// <summary>
        /// 执行SQL语句，返回DataTable对象
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="commandType"></param>
        /// <param name="args">SQL的参数，按参数顺序传入</param>
        /// <returns></returns>
        public override DataTable ExecuteTable(string sql, CommandType commandType, params object[] args)
        {
            var dtResult = new DataTable();
            OpenDb();
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, _cn))
            {
                adapter.SelectCommand.CommandType = commandType;
                if (IsTrans)
                {
                    adapter.SelectCommand.Transaction = _trans;
                }
                for (int i = 0; i < args.Length; i++)
                {
                    // Binds @p0, @p1, ... by position, as ExecuteScalar(sql, args) does. With
                    // CommandType.StoredProcedure, those names must match the procedure's
                    // parameter names.
                    adapter.SelectCommand.Parameters.AddWithValue(string.Format("@p{0}", i), args[i]);
                }
                var ds = new DataSet();
                adapter.Fill(ds, "tab1");
                dtResult = ds.Tables["tab1"].Copy();
            }
            CloseDb();
            return dtResult;
        }

        /// <summary>
        /// 返回结构，不包含数据，可用于结构复制
        /// </summary>
        /// <param name="sql">sql语句或表名</param>
        /// <returns></returns>
        public override DataTable ExecuteSchema(string sql)
        {
            // Null or empty input is rejected before the connection is touched.
            if (string.IsNullOrEmpty(sql))
            {
                throw new Exception("未指定表名或语句");
            }
            var dt = new DataTable();
            OpenDb();
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql,_cn))
            {
                // Picks the command type from the text the way ExecuteTable does, except that text
                // not starting with "select " gets TableDirect rather than StoredProcedure.
                if (sql.Trim().StartsWith("select ", StringComparison.CurrentCultureIgnoreCase))
                {
                    adapter.SelectCommand.CommandType = CommandType.Text;
                }
                else
                {
                    adapter.SelectCommand.CommandType = CommandType.TableDirect;
                }
                if (IsTrans)
                {
                    adapter.SelectCommand.Transaction = _trans;
                }
                // SchemaType.Source keeps the source column names and adds key and constraint
                // information. The result is an empty table whose structure can be copied, with no
                // rows read.
                adapter.FillSchema(dt, SchemaType.Source);
            }
            return dt;
        }
        
        /// <summary>
        /// 执行多个语句，并返回多个表
        /// </summary>
        /// <param name="sqls"></param>
        /// <returns></returns>
        public override DataSet ExecuteTables(params string[] sqls)
        {
            DataSet ds = new DataSet();
            OpenDb();
            // Inside BeginTrans the queries run in the pending transaction.
            foreach (string s in sqls)
            {
                // Each statement gets its own adapter and its own table, so the DataSet's tables
                // follow the order of sqls. An empty sqls array returns an empty DataSet.
                SqlDataAdapter adapter = new SqlDataAdapter(s, _cn);
                if (IsTrans)
                {
                    adapter.SelectCommand.Transaction = _trans;
                }
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                ds.Tables.Add(dt);
            }
            CloseDb();
            return ds;
        }

        /// <summary>
        /// DataRow数据行，写入数据库
        /// </summary>
        /// <param name="row">数据行</param>
        /// <param name="insertCommand">插入命令</param>
        /// <returns></returns>
        private int InsertDataRow(DataRow row, SqlCommand insertCommand)
        {
            // The parameters are rebuilt for each row, so one command from GetInsertCommand serves
            // every row. Names use the column's position and skip auto-increment columns. For
            // example, Id (auto), Name and Age bind @value1 and @value2, which match the
            // placeholders GetInsertCommand wrote for the same table.
            insertCommand.Parameters.Clear();

            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                //标识列不作为插入参数
                if (row.Table.Columns[i].AutoIncrement) { continue; }
                // Values are read from the row's default version. A row marked Deleted has no
                // current values, so inserting one fails here.
                insertCommand.Parameters.AddWithValue("@value" + i,Convert.IsDBNull(row[i])?DBNull.Value:row[i]);
            }
            int ret = insertCommand.ExecuteNonQuery();
            return ret;
        }

        /// <summary>
        /// DataRow数据行，写入数据库
        /// </summary>
        /// <param name="row">数据行</param>
        /// <param name="updateCommand">更新命令</param>
        /// <returns></returns>
        /// <remarks>如果有标识列，不应写入，否则会报错</remarks>
        private int UpdateDataRow(DataRow row, SqlCommand updateCommand, string primaryKey)
        {
            // Binds @c plus the column position for every column except auto-increment columns and
            // the key column, in step with GetUpdateCommand's SET list. Both places compare the
            // key name with OrdinalIgnoreCase, so they always skip the same column.
            updateCommand.Parameters.Clear();
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                if (row.Table.Columns[i].AutoIncrement) { continue; }//标识列不作为插入参数
                var colName = row.Table.Columns[i].ColumnName;
                if (colName.Equals(primaryKey, StringComparison.OrdinalIgnoreCase)) { continue; }
                updateCommand.Parameters.AddWithValue("@c" + i, Convert.IsDBNull(row[i]) ?DBNull.Value: row[i]);
            }
            // The key is read from the row's default version. The affected count is returned so
            // Write can tell a missing row, count 0, from a matched one.
            updateCommand.Parameters.AddWithValue("@keyvalue", row[primaryKey]);
            var ret = updateCommand.ExecuteNonQuery();
            return ret;
        }

        /// <summary>
        /// 将数据行立即提交到数据库
        /// </summary>
        /// <param name="row">数据行</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        public override void Update(DataRow row, string tableName, string primaryKey)
        {
            OpenDb();
            // The update command is built from the columns of the row's table, so every non-key,
            // non-auto-increment column of that table must exist in tableName. No local
            // transaction is used; the command enlists only in an existing shared transaction.
            var dbModify = GetUpdateCommand(row.Table, tableName, primaryKey);
            if (IsTrans)
            {
                dbModify.Transaction = _trans;
            }
            UpdateDataRow(row, dbModify, primaryKey);
            CloseDb();
        }

        /// <summary>
        /// 从数据库删除DataRow数据行
        /// </summary>
        /// <param name="row">数据行</param>
        /// <param name="deleteCommand">删除命令</param>
        /// <returns></returns>
        private int DeleteDataRow(System.Data.DataRow row, SqlCommand deleteCommand, string primaryKey)
        {
            deleteCommand.Parameters.Clear();
            // Added rows have no original version, so their key is read from the default version.
            // Deleted rows have no current version, so the original is needed. For a Modified row
            // whose key changed from 5 to 6 in memory, the delete still targets 5.
            switch (row.RowState)
            {
                case DataRowState.Detached:
                case DataRowState.Added:
                    //分离或已添加
                    deleteCommand.Parameters.AddWithValue("@keyvalue", row[primaryKey]);
                    break;
                default:
                    //已删除或已修改，使用原始值删除
                    deleteCommand.Parameters.AddWithValue("@keyvalue", row[primaryKey, DataRowVersion.Original]);
                    break;
            }
            int ret = deleteCommand.ExecuteNonQuery();
            return ret;
        }

        /// <summary>
        /// 从表中根据primaryKey字段删除记录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段名</param>
        /// <param name="keyValue">记录值</param>
        /// <returns></returns>
        public override int Delete(string tableName, string primaryKey, params object[] keyValue)
        {
            OpenDb();
            int ret = 0;
            // Runs one delete per key value and adds up the affected counts. For example, keys 1,
            // 2 and 3 with 2 missing return 2. An empty keyValue runs nothing and returns 0.
            var deleteCommand = GetDeleteCommand(tableName, primaryKey);
            if (IsTrans)
            {
                deleteCommand.Transaction = _trans;
            }
            foreach (object o in keyValue)
            {
                // The parameter is cleared and added again each time, so the same command text
                // serves every key.
                deleteCommand.Parameters.Clear();
                deleteCommand.Parameters.AddWithValue("@keyvalue", o);
                ret += deleteCommand.ExecuteNonQuery();
            }
            CloseDb();
            return ret;
        }

        /// <summary>
        /// 获取数据表的结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override DataTable GetTableSchema(string tableName)
        {
            // Uses the default behaviour, so the schema has column metadata without the extra key
            // information that KeyInfo adds.
            return GetSchemaTable(tableName, CommandBehavior.Default);
        }

        /// <summary>
        /// 根据表名获取表的结构
        /// </summary>
        /// <param name="tableName">数据表名</param>
        /// <param name="behavior">CommandBehavior枚举值</param>
        /// <returns></returns>
        public override DataTable GetTableSchema(string tableName, CommandBehavior behavior)
        {
            return GetSchemaTable(tableName, behavior);
        }

        /// <summary>
        /// 执行多个查询语句，每个语句返回一个表
        /// </summary>
        /// <param name="sqls"></param>
        /// <returns></returns>
        public override DataSet Query(params string[] sqls)
        {
            DataSet data = new DataSet();
            // Each adapter gets the connection string, not the shared connection, so it opens and
            // closes a connection of its own. These queries run outside any shared transaction and
            // leave the shared connection untouched.
            foreach (string s in sqls)
            {
                DataTable t = data.Tables.Add();
                SqlDataAdapter ad = new SqlDataAdapter(s, _connectionString);
                ad.Fill(t);
            }
            return data;
        }

        /// <summary>
        /// 构建插入SqlCommand命令
        /// </summary>
        /// <param name="table">数据表结构</param>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        private SqlCommand GetInsertCommand(DataTable table, string tableName)
        {
            // Leaves out auto-increment columns and names the placeholders by column position. For
            // example, Id (auto), Name and Age give "insert into T(Name,Age)
            // values(@value1,@value2)". No parameters are added here; InsertDataRow adds them for
            // each row. CheckTableSchema can mark the database's identity columns as AutoIncrement
            // so they are left out.
            SqlCommand cmd = new SqlCommand();
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            string sqlInsert = "insert into {0}({1}) values({2})";

            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (!table.Columns[i].AutoIncrement)
                {
                    columns.Append(table.Columns[i].ColumnName + ",");

                    values.Append(string.Format("@value{0},", i));
                }
            }
            // TrimEnd removes the trailing comma from each list. If every column is
            // auto-increment, both lists are empty.
            sqlInsert = string.Format(sqlInsert, tableName, columns.ToString().TrimEnd(','), values.ToString().TrimEnd(',')); //sql参数

            cmd.Connection = _cn;
            cmd.CommandText = sqlInsert;

            // Write, Save, Append and both Rewrite overloads assign their own chosen transaction
            // right after building, replacing this one. SaveNewest keeps the one set here.
            if (IsTrans)
            {
                cmd.Transaction = _trans;
            }

            return cmd;
        }

        /// <summary>
        /// 构建更新SqlCommand命令
        /// </summary>
        /// <param name="table">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        /// <returns></returns>
        private SqlCommand GetUpdateCommand(DataTable table, string tableName, string primaryKey)
        {
            // The SET list leaves out auto-increment columns and the key, and names each
            // placeholder @c plus the column position. WHERE matches the key to @keyvalue. For
            // example, Id (key), Name and Qty give "update T set Name=@c1,Qty=@c2 where
            // Id=@keyvalue".
            SqlCommand cmd = new SqlCommand();

            StringBuilder columns = new StringBuilder();

            string sqlUpdate = "update {0} set {1} where {2}";

            for (int i = 0; i < table.Columns.Count; i++)
            {
                string columnName = table.Columns[i].ColumnName;
                if (!table.Columns[i].AutoIncrement && !columnName.Equals(primaryKey, StringComparison.OrdinalIgnoreCase))
                {
                    columns.Append(string.Format("{0}=@c{1},", columnName,  i));
                }
            }
            string updateValues = columns.ToString().TrimEnd(',');
            string updateCondition = string.Format("{0}=@keyvalue", primaryKey);
            sqlUpdate = string.Format(sqlUpdate, tableName, updateValues, updateCondition);
            cmd.CommandText = sqlUpdate;
            cmd.Connection = _cn;

            if (IsTrans)
            {
                cmd.Transaction = _trans;
            }

            return cmd;
        }

        /// <summary>
        /// 构建删除SqlCommand命令
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        /// <returns></returns>
        private SqlCommand GetDeleteCommand(string tableName, string primaryKey)
        {
            SqlCommand cmd = new SqlCommand();

            // Deletes by a single key column. DeleteDataRow and Delete supply @keyvalue before
            // each run.
            string sqlDelete = "delete from {0} where {1}=@keyvalue";
            //where条件
            cmd.CommandText = string.Format(sqlDelete, tableName, primaryKey);
            cmd.Connection = _cn;

            if (IsTrans)
            {
                cmd.Transaction = _trans;
            }

            return cmd;
        }

        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="behavior">CommonBehavior</param>
        /// <returns></returns>
        private DataTable GetSchemaTable(string tableName, CommandBehavior behavior)
        {
            // "top 0" returns no rows but full column metadata. The reader's GetSchemaTable gives
            // one row per column, with fields such as ColumnName and IsAutoIncrement.
            string strSql = string.Format("select top 0 * from {0}", tableName);
            DbDataReader dr = ExecuteReader(strSql, behavior);
            DataTable schema = dr.GetSchemaTable();
            // The reader is closed before CloseDb. The behaviour passed in here is not
            // CloseConnection unless the caller chose it, so in auto-close mode CloseDb is what
            // closes the connection.
            dr.Close();
            CloseDb();
            return schema;
        }

        /// <summary>
        /// 检查数据表的结构，并补充上自增列项
        /// </summary>
        /// <param name="table">数据表结构</param>
        /// <param name="tableName">表名</param>
        public override void CheckTableSchema(DataTable table, string tableName)
        {
            // Marks the columns the database reports as auto-increment, so GetInsertCommand,
            // GetUpdateCommand and UpdateDataRow leave them out. Every auto-increment column of
            // the database table must exist in table under the same name, because the column
            // lookup by name returns null otherwise.
            DataTable schema = GetSchemaTable(tableName, CommandBehavior.KeyInfo);
            foreach (DataRow dr in schema.Rows)
            {
                if (Convert.ToBoolean(dr["IsAutoIncrement"]))
                {
                    table.Columns[dr["ColumnName"].ToString()].AutoIncrement = true;
                }
            }
        }

        /// <summary>
        /// 有关键字，使用合并更新
        /// </summary>
        /// <param name="dTable"></param>
        public override void Write(DataTable dTable)
        {
            // Only the first primary-key column is passed on, so a composite key is reduced to its
            // first column.
            if (string.IsNullOrEmpty(dTable.TableName))
            {
                throw new Exception("表名未定义");
            }
            if (dTable.PrimaryKey.Length == 0)
            {
                throw new Exception("主键未定义");
            }
            Write(dTable, dTable.TableName,dTable.PrimaryKey[0].ColumnName);
        }
        /// <summary>
        /// 有关键字，使用合并更新
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public override void Write(DataTable dTable, string tableName, string primaryKey)
        {
            // Writes each row as update-or-insert. A row is updated by key first, and an affected
            // count of 0 means no match, so the row is inserted. For example, a row with key 7
            // that is absent from the table gets 0 from the update and is then inserted.
            OpenDb();
            // In Auto this is a new local transaction; in Enabled it is the shared _trans; in
            // Disabled it is null, so the commands run without a transaction.
            SqlTransaction trans =  GetTransaction();
            int updCnt = -1;
            try
            {
                SqlCommand inst = GetInsertCommand(dTable, tableName);
                SqlCommand upd = GetUpdateCommand(dTable, tableName, primaryKey);
                inst.Transaction = trans;
                upd.Transaction = trans;
                SqlCommand countCmd = new SqlCommand();
                countCmd.Connection = _cn;
                countCmd.Transaction = trans;
                foreach (DataRow row in dTable.Rows)
                {
                    //尝试更新该行，如果失败（修改计数为0则添加）
                    updCnt = UpdateDataRow (row,upd,primaryKey);
                    if(updCnt==0)
                    {
                        InsertDataRow(row, inst);
                    }
                }
                // Commits only a transaction started here. In Enabled the caller finishes it with
                // CommitTrans, and in Disabled there is none to commit.
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Rolls back only a local transaction. A shared one is left for the caller to roll
                // back after the exception comes through.
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, and closes only in auto-close mode.
                CloseDb();
            }
        }

        /// <summary>
        /// 根据DataTable的行状态，写入到数据库表中
        /// </summary>
        /// <param name="dTable">数据表</param>
        public override void Save(DataTable dTable)
        {
            if (string.IsNullOrEmpty(dTable.TableName))
            {
                throw new Exception("表名未赋值");
            }
            if (dTable.PrimaryKey.Length == 0)
            {
                throw new Exception("关键字未赋值");
            }
            string tableName = dTable.TableName;
            // As in Write, only the first primary-key column is used.
            string primaryKey = dTable.PrimaryKey[0].ColumnName;
            Save(dTable, tableName, primaryKey);
        }

        /// <summary>
        /// 根据DataTable的行状态，合并到数据库表中
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段（为了可以更新，不插入第一列）</param>
        public override void Save(DataTable dTable,string tableName,string primaryKey)
        {
            // Applies the pending changes according to RowState: Added rows are inserted, Modified
            // rows are updated by key, and Deleted rows are deleted by their original key.
            // Unchanged and Detached rows are skipped. This method does not call AcceptChanges, so
            // callers do that after success if the rows should become Unchanged.
            OpenDb();
            SqlTransaction trans = GetTransaction();
            try
            {
                SqlCommand insert = GetInsertCommand(dTable, tableName);
                SqlCommand update = GetUpdateCommand(dTable, tableName, primaryKey);
                SqlCommand delete = GetDeleteCommand(tableName, primaryKey);

                insert.Transaction = trans;
                update.Transaction = trans;
                delete.Transaction = trans;

                // DataTable.Rows still contains the rows marked Deleted until AcceptChanges, which
                // is how deletions reach the Deleted case.
                foreach (DataRow row in dTable.Rows)
                {
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            InsertDataRow(row, insert); break;
                        case DataRowState.Modified:
                            UpdateDataRow(row, update, primaryKey); break;
                        case DataRowState.Deleted:
                            DeleteDataRow(row, delete, primaryKey); break;
                        default:
                            break;
                    }
                }
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                CloseDb();
            }
        }

        /// <summary>
        /// 根据DataTable的行状态，写入到数据库表中
        /// </summary>
        /// <param name="dSet">数据集</param>
        public override void Save(DataSet dSet)
        {
            // Every table is checked before the connection opens, so one table without a name or
            // key stops the save before anything is written.
            foreach (DataTable dTable in dSet.Tables)
            {
                if (string.IsNullOrEmpty(dTable.TableName))
                {
                    throw new Exception("表名未赋值！");
                }
                if (dTable.PrimaryKey.Length == 0)
                {
                    throw new Exception("至少一个表未指定主键！");
                }
            }

            OpenDb();
            // One transaction covers every table. In Auto mode, a failure in any table rolls back
            // the changes of all of them.
            SqlTransaction trans = GetTransaction();
            try
            {
                // Tables are written in collection order, and rows in row order, so any
                // foreign-key order between tables depends on how the DataSet lists them.
                foreach (DataTable dTable in dSet.Tables)
                {
                    SqlCommand insert = GetInsertCommand(dTable, dTable.TableName);
                    SqlCommand update = GetUpdateCommand(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
                    SqlCommand delete = GetDeleteCommand(dTable.TableName, dTable.PrimaryKey[0].ColumnName);

                    insert.Transaction = trans;
                    update.Transaction = trans;
                    delete.Transaction = trans;

                    foreach (DataRow row in dTable.Rows)
                    {
                        switch (row.RowState)
                        {
                            case DataRowState.Added:
                                InsertDataRow(row, insert); break;
                            case DataRowState.Modified:
                                UpdateDataRow(row, update, dTable.PrimaryKey[0].ColumnName); break;
                            case DataRowState.Deleted:
                                DeleteDataRow(row, delete, dTable.PrimaryKey[0].ColumnName); break;
                            default:
                                break;
                        }
                    }
                }
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                CloseDb();
            }
        }

        /// <summary>
        /// 删除指定关键字的记录后，将数据表追加写入到数据库表中
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="keyColumnName">关键字段</param>
        /// <param name="keyValues">关键字值</param>
        public override void Rewrite(DataTable dTable, string tableName, string keyColumnName,  params object[] keyValues)
        {
            // Deletes every record matching the key values, then appends all rows of dTable.
            // _autoCloseDb is forced off so that Delete and Append, which each end in CloseDb,
            // keep the connection open between them. The saved value is restored in finally.
            bool oldvalue = _autoCloseDb;
            try
            {
                OpenDb();
                _autoCloseDb = false;
                Delete(tableName, keyColumnName, keyValues);
                Append(dTable, tableName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _autoCloseDb = oldvalue;
                // Runs after the flag is restored, so the connection closes here only if
                // auto-close was on before the call.
                CloseDb();
            }
        }

        /// <summary>
        /// 根据整理后的数据表，写入到数据库表中
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        public override void Rewrite(DataTable dTable, string tableName, string primaryKey)
        {
            OpenDb();
            // An outer transaction is reused only when EnabledTrans is true. Otherwise a local one
            // is started here, committed below, or rolled back on failure.
            SqlTransaction trans = EnabledTrans?_trans:_cn.BeginTransaction(_isolationLevel);
            try
            {
                OpenDb();
                SqlCommand insert = GetInsertCommand(dTable, tableName);
                SqlCommand delete = GetDeleteCommand(tableName, primaryKey);

                insert.Transaction = trans;
                delete.Transaction = trans;

                // Each row is deleted by its key and then inserted. A row missing from the
                // database is just inserted, and an existing one is replaced with all its
                // non-identity values.
                foreach (DataRow row in dTable.Rows)
                {
                    DeleteDataRow(row, delete, primaryKey);
                    InsertDataRow(row, insert);
                }
                // Commits only a transaction started in this method. An outer enabled transaction
                // is left for CommitTrans.
                if (!EnabledTrans)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!EnabledTrans)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                CloseDb();
            }
        }

        /// <summary>
        /// 根据整理后的数据表，写入到数据库表中
        /// </summary>
        /// <param name="dTable">数据表</param>
        public override void Rewrite(DataTable dTable)
        {
            try
            {
                if (string.IsNullOrEmpty(dTable.TableName))
                {
                    throw new Exception("未指定表名");
                }
                if (dTable.PrimaryKey.Length == 0)
                {
                    throw new Exception("未指定主键");
                }
                // The first primary-key column serves as the key for the delete-and-insert pass.
                Rewrite(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            { }
        }

        /// <summary>
        /// 根据Insert命令，先删除当前行再强制写入数据库中，最新的数据行
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        public override void SaveNewest(DataTable dTable, string tableName, string primaryKey)
        {
            // Deletes and reinserts each row like Rewrite, but sets no transaction beyond what the
            // builders attach. Outside BeginTrans, each statement therefore commits on its own,
            // and a failure partway leaves the earlier rows written.
            try
            {
                OpenDb();
                SqlCommand insert = GetInsertCommand(dTable, tableName);
                SqlCommand delete = GetDeleteCommand(tableName, primaryKey);

                foreach (DataRow row in dTable.Rows)
                {
                    DeleteDataRow(row, delete, primaryKey);
                    InsertDataRow(row, insert);
                }
            }
            catch (InvalidOperationException ex)
            {
                throw ex;
            }
            finally
            {
                CloseDb();
            }
        }

        /// <summary>
        /// 将数据追加到表后面
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        public override void Append(DataTable dTable, string tableName)
        {
            // Inserts every row whatever its RowState, leaving out auto-increment columns, within
            // the transaction GetTransaction picks.
            OpenDb();
            SqlTransaction trans = GetTransaction();
            try
            {
                SqlCommand insert = GetInsertCommand(dTable, tableName);
                insert.Transaction = trans;

                foreach (DataRow row in dTable.Rows)
                {
                    InsertDataRow(row, insert);
                }
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (_transactionState == TransactionStatus.Auto)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                CloseDb();
            }
        }

        /// <summary>
        /// 将数据追加到表后面
        /// </summary>
        /// <param name="dTable">数据表</param>
        public override void Append(DataTable dTable)
        {
            // The table's own name is the target, with no check for an empty name.
            Append(dTable, dTable.TableName);
        }

        /// <summary>
        /// 使用.NET 数据写入器，快速写入数据表
        /// </summary>
        /// <param name="dTable"></param>
        public override void BulkCopy(DataTable dTable)
        {
            if (string.IsNullOrEmpty(dTable.TableName))
            {
                throw new Exception("未指定表名！");
            }
            BulkCopy(dTable, dTable.TableName);
        }

        /// <summary>
        /// 使用.NET 数据写入器，快速写入数据表
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        public override void BulkCopy(DataTable dTable, string tableName)
        {
            // Uses a connection of its own from the connection string, so it never joins the
            // shared transaction. UseInternalTransaction commits each batch separately. With a
            // batch size of 1000, for example, a failure in the third batch of 2500 rows leaves
            // the first 2000 rows written.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(_connectionString, SqlBulkCopyOptions.UseInternalTransaction))
            {
                try
                {
                    // The target's schema is read through the shared connection before any rows
                    // are sent.
                    DataTable dtschema = GetTableSchema(tableName);
                    //检查数据表的列名，并矫正
                    foreach (DataColumn dc in dTable.Columns)
                    {
                        // DataTable.Select on the schema table does not respect case by default,
                        // so this renames each column to the database's spelling; "customerid"
                        // becomes "CustomerId", for example. A column missing from the target
                        // stops the copy before anything is written.
                        DataRow[] drs = dtschema.Select("columnName='" + dc.ColumnName + "'");
                        if (drs.Length > 0)
                        {
                            dc.ColumnName = drs[0]["columnName"].ToString();
                        }
                        else
                        {
                            throw new Exception(string.Format("列【{0}】不在目标表中！",dc.ColumnName));
                        }
                    }
                    bulkCopy.BatchSize = 1000;
                    // The timeout is in seconds: 1800 seconds gives the whole copy 30 minutes.
                    bulkCopy.BulkCopyTimeout = 1800;
                    bulkCopy.DestinationTableName = tableName;

                    for (int i = 0; i < dTable.Columns.Count; i++)
                    {
                        // Each column is mapped by name to the same name, so the column order of
                        // dTable does not need to match the target table.
                        bulkCopy.ColumnMappings.Add(dTable.Columns[i].ColumnName, dTable.Columns[i].ColumnName);
                    }
                    bulkCopy.WriteToServer(dTable);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 尝试连接数据库
        /// </summary>
        /// <returns></returns>
        public override bool TryConnection()
        {
            try
            {
                // A connection of its own is opened and closed again only to prove the string works,
                // so the shared connection and its transaction stay as they are.
                // Any failure is reported as false instead of thrown.
                SqlConnection cn = new SqlConnection(_connectionString);
                cn.Open();
                cn.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 判断库中是否存在表或视图
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override bool Exists(string name)
        {
            OpenDb();
            using (var cmd = new SqlCommand())
            {
                cmd.Connection = _cn;
                // Text starting with "select" (no trailing space needed here) runs as given and
                // counts as existing when its first value is not null or DBNull. Any other text is
                // matched exactly against sysobjects names, which include tables, views,
                // procedures and other objects alike.
                if (name.StartsWith("select", StringComparison.CurrentCultureIgnoreCase))
                {
                    cmd.CommandText = name;
                }
                else
                {
                    cmd.CommandText = "select * from sysobjects where name=@name";
                    cmd.Parameters.AddWithValue("@name", name);
                }
                var result = cmd.ExecuteScalar();
                if (result == null || Convert.IsDBNull(result))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 获取数据库中的所有表名
        /// </summary>
        /// <returns></returns>
        public override string[] GetTables()
        {
            // xtype 'U' limits sysobjects to user tables, sorted by name, so views are not
            // returned. ExecuteTable sends this as text because it begins with "select ".
            var dt = ExecuteTable("select name from sysobjects where xtype='U' order by name");
            string[] names = new string[dt.Rows.Count];
            for(int i=0;i<dt.Rows.Count;i++)
            {
                names[i] = dt.Rows[i][0].ToString();
            }
            return names;
        }

        /// <summary>
        /// 使用参数化命令，插入值(不含自增列)                  
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columns">字段列表</param>
        /// <param name="values">值列表</param>
        /// <returns></returns>
        public override int Insert(string tableName, string[] columns, object[] values)
        {
            // Builds "insert into T(a,b) values(@p0,@p1)" from columns and binds values by
            // position, so both arrays must line up. For example, columns {"Name","Age"} with
            // values {"x", 30} insert one row.
            try
            {
                OpenDb();
                using (SqlCommand cmd = new SqlCommand())
                {
                    if (IsTrans)
                    {
                        cmd.Transaction = _trans;
                    }
                    string sql = "insert into {0}({1}) values({2})";
                    StringBuilder cols = new StringBuilder();
                    StringBuilder pars = new StringBuilder();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        cols.Append(columns[i]).Append(",");
                        pars.AppendFormat("@p{0},", i);
                    }
                    cmd.CommandText = string.Format(sql, tableName, cols.ToString().TrimEnd(','), pars.ToString().TrimEnd(','));
                    for (int i = 0; i < values.Length; ++i)
                    {
                        cmd.Parameters.AddWithValue(string.Format("p{0}", i), values[i]);
                    }
                    cmd.Connection = _cn;
                    return cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after both success and failure, and closes only in auto-close mode.
                CloseDb();
            }
        }

        /// <summary>
        /// 使用参数化命令，执行非查询SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public override int ExecuteNonQuery(string sql, params object[] values)
        {
            OpenDb();
            using (SqlCommand cmd = new SqlCommand(sql, _cn))
            {
                cmd.CommandTimeout = _cmdTimeout;
                if (IsTrans)
                {
                    cmd.Transaction = _trans;
                }
                for (int i = 0; i < values.Length; i++)
                {
                    // Binds @p0, @p1, ... in order, as ExecuteScalar(sql, args) does, with
                    // _cmdTimeout applied.
                    cmd.Parameters.AddWithValue(string.Format("@p{0}", i), values[i]);
                }
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 使用参数化命令，按条件更新指定字段的值
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columns">字段列表</param>
        /// <param name="values">值列表</param>
        /// <param name="where">更新条件</param>
        /// <returns>受影响的记录数</returns>
        public override int Update(string tableName, string[] columns, object[] values, string where)
        {
            try
            {
                OpenDb();
                // where goes into the statement as raw text after WHERE. The values bind to @p0,
                // @p1, ... in the same order as columns.
                using (SqlCommand cmd = GetUpdateCommand(tableName, columns, values, where))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                CloseDb();
            }
        }

        /// <summary>
        /// 使用参数化命令，按关键字值逐条更新指定字段的值
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columns">字段列表</param>
        /// <param name="values">值列表</param>
        /// <param name="primaryKey">关键字段名</param>
        /// <param name="keyValue">关键字值</param>
        /// <returns>受影响的记录数</returns>
        public override int Update(string tableName, string[] columns, object[] values, string primaryKey, params object[] keyValue)
        {
            try
            {
                OpenDb();
                int ret = 0;
                // One command is built with @keyvalue in the condition. For each key, only that
                // parameter's value changes and the affected counts are added up: keys {3, 4} that
                // each match one row return 2, for example. An empty keyValue returns 0.
                using (SqlCommand cmd = GetUpdateCommand(tableName, columns, values, primaryKey + "=@keyvalue"))
                {
                    // The parameter is added once with DBNull as a placeholder, so the loop only
                    // has to change its value.
                    SqlParameter key = cmd.Parameters.AddWithValue("@keyvalue", DBNull.Value);
                    foreach (object o in keyValue)
                    {
                        key.Value = o;
                        ret += cmd.ExecuteNonQuery();
                    }
                }
                return ret;
            }
            finally
            {
                CloseDb();
            }
        }

        /// <summary>
        /// 构建按条件更新指定字段的SqlCommand命令，值按 @p0、@p1... 绑定
        /// </summary>
        private SqlCommand GetUpdateCommand(string tableName, string[] columns, object[] values, string where)
        {
            // For example, columns {A, B} with where "Id=1" give "update T set A=@p0,B=@p1 where
            // Id=1". Unlike the DataTable overload, the parameters are added here, so values needs
            // at least as many items as columns.
            SqlCommand cmd = new SqlCommand();
            StringBuilder sets = new StringBuilder();
            for (int i = 0; i < columns.Length; i++)
            {
                sets.AppendFormat("{0}=@p{1},", columns[i], i);
                cmd.Parameters.AddWithValue(string.Format("@p{0}", i), values[i]);
            }
            cmd.CommandText = string.Format("update {0} set {1} where {2}", tableName, sets.ToString().TrimEnd(','), where);
            cmd.Connection = _cn;
            if (IsTrans)
            {
                cmd.Transaction = _trans;
            }
            return cmd;
        }

        #endregion

        /// <summary>
        /// 获取SqlClient可以枚举到的SQL Server数据源（服务器\实例）
        /// </summary>
        /// <returns></returns>
        public override string[] GetDataSources()
        {
            // SqlDataSourceEnumerator lists the SQL Server instances it can find on the network.
            DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();
            string[] names = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string instance = Convert.ToString(dt.Rows[i]["InstanceName"]);
                // A default instance has an empty InstanceName and appears as the server name
                // alone; a named one appears as server\instance. For example, ServerName HOST with
                // InstanceName SQLEXPRESS gives HOST\SQLEXPRESS.
                names[i] = Convert.ToString(dt.Rows[i]["ServerName"]) + (string.IsNullOrEmpty(instance) ? "" : "\\" + instance);
            }
            return names;
        }

        /// <summary>
        /// 文件下载由Web服务操作器提供，此处返回null
        /// </summary>
        public override byte[] Download(string fileName)
        {
            return null;
        }

        /// <summary>
        /// 文件上载由Web服务操作器提供，此处返回null
        /// </summary>
        public override string Upload(byte[] fileStream, string fileName)
        {
            return null;
        }

        /// <summary>
        /// 获取数据表的最大的唯一ID，即取值的最大值+1
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="keyField"></param>
        /// <returns></returns>
        public override int GetMaxID(string tableName, string keyField)
        {
            // isnull turns an empty table's max into 0, so the result there is 1; otherwise it is
            // max+1, so a max of 41 gives 42. The key field must hold numbers that fit in an int
            // for Convert.ToInt32.
            var sql = string.Format("select isnull(max({0}),0)+1 from {1}", keyField, tableName);
            var ret = ExecuteScalar(sql);
            return Convert.ToInt32(ret);
        }

        /// <summary>
        /// 获取数据库中的视图和表名
        /// </summary>
        /// <returns></returns>
        public override DataTable GetDbObjects()
        {
            return this.ExecuteTable(c_sql_tables_views);            
        }

        public override DataTable GetDbObjects(bool tables = true, bool views = true, bool procs = false)
        {
            // The base class helper builds the query from the three flags, which choose tables,
            // views and procedures.
            return this.ExecuteTable(this.GetDbObjectsMsSqlSQL(tables, views, procs));
        }

        /// <summary>
        /// 获取数据库服务器时间
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDbDate()
        {
            // getdate() returns the server's local time, so the result does not depend on this
            // machine's clock.
            var ret = ExecuteScalar("select getdate()");
            return Convert.ToDateTime(ret);
        }

        /// <summary>
        /// 尝试连接数据库
        /// </summary>
        /// <returns></returns>
        public override string TryConnect()
        {
            // Unlike TryConnection, this uses the shared connection and returns the exception
            // message instead of false. It must run while the shared connection is closed, because
            // changing an open connection's string or reopening it throws, and that message would
            // be returned.
            try
            {
                _cn.ConnectionString = _connectionString;
                _cn.Open();
                _cn.Close();
                return ReturnValue.OK;
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }

        #region 内部事务方法

        protected override void LocalTransBegin()
        {
            // These hooks act only in Auto mode. With Enabled or Disabled they leave _trans alone,
            // so a transaction from BeginTrans is never replaced, committed or dropped by them.
            if (_transactionState == TransactionStatus.Auto)
            {
                // Storing the new transaction in _trans makes IsTrans true, so every command built
                // afterwards enlists until LocalTransReset clears it.
                _trans = _cn.BeginTransaction(_isolationLevel);                
            }
        }

        protected override void LocalTransCommit()
        {
            if (_transactionState == TransactionStatus.Auto)
            {
                // Expects the _trans that LocalTransBegin stored.
                _trans.Commit();
            }
        }

        protected override void LocalTransRollback()
        {
            if (_transactionState == TransactionStatus.Auto)
            {
                _trans.Rollback();
            }
        }

        protected override void LocalTransReset()
        {
            if (_transactionState == TransactionStatus.Auto)
            {
                // Clearing _trans turns IsTrans false again, so later commands run outside a
                // transaction.
                _trans = null;
            }
        }

        /// <summary>
        /// Auto returns a new local transaction that the caller must commit or roll back; Write,
        /// Save and Append do that only in Auto. Enabled returns the shared _trans, which
        /// CommitTrans or RollbackTrans finishes. Disabled returns null. Callers call OpenDb first,
        /// because BeginTransaction needs an open connection.
        /// </summary>
        private SqlTransaction GetTransaction()
        {
            switch (_transactionState)
            {
                case TransactionStatus.Auto:
                    return _cn.BeginTransaction(_isolationLevel);
                case TransactionStatus.Enabled:
                    return _trans;
                case TransactionStatus.Disabled:
                    return null;
                default:
                    return null;
            }
        }
        #endregion
    }
}
