/*
 * Implements the database-operator contract over OLE DB, using one OleDbConnection and at most one
 * pending OleDbTransaction. Each operation calls OpenDb, builds commands bound to that connection
 * with positional '?' parameters, attaches the pending transaction when there is one, executes,
 * and then calls CloseDb, which closes the connection only while _autoCloseDb is set.
 * OpenConnection clears that flag so that a run of calls shares one open connection. BeginTrans
 * opens the connection, starts a transaction and sets the state to Enabled; CommitTrans and
 * RollbackTrans set it back to Auto. Save, Write, Append and Rewrite build insert, update and
 * delete SQL from the DataTable's columns, skip auto-increment columns, and in Auto state start
 * and end their own transaction.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Data.Common;

namespace altaTec.Data
{
    /// <summary>
    /// OleDB访问数据库操作，数据库相关的成员由 eOleDbSqlDbOperator、eOleDbOracleDbOperator 实现
    /// </summary>
    abstract class eOleDbDbOperator : eDbOperator
    {

        #region 构造

        /// <summary>
        /// The one connection that every command here is bound to. OpenDb copies _connectionString
        /// into it each time it opens the connection from a non-open state.
        /// </summary>
        protected OleDbConnection _cn = new OleDbConnection();
        /// <summary>
        /// The pending transaction. BeginTrans or LocalTransBegin sets it, and commit, rollback or
        /// reset clears it to null. IsTrans reads it, and the command builders attach it to each
        /// command they create.
        /// </summary>
        protected OleDbTransaction _trans = null;

        public eOleDbDbOperator()
            : base()
        { }

        public eOleDbDbOperator(string connectionString) {
            // Only the string is stored here. The connection is not opened until the first OpenDb.
            _connectionString = connectionString;
        }

        #endregion 构造

        #region 方法

        #region 连接

        public override void OpenConnection()
        {
            // With auto-close off, every later CloseDb does nothing. The connection then stays
            // open across calls until CloseConnection or CommitTrans closes it.
            _autoCloseDb = false;
            OpenDb();
        }

        public override void CloseConnection()
        {
            // Closes the connection whatever _autoCloseDb says. The state check means a connection
            // that is already closed is not closed again.
            if (_cn.State != ConnectionState.Closed)
                _cn.Close();
        }

        protected void OpenDb()
        {
            // Returns early when the connection is already open, so nested calls share it, for
            // example Rewrite calling Delete and then Append. ADO.NET does not allow the
            // connection string to change on an open connection, so the string is assigned only on
            // this path.
            if (_cn.State == ConnectionState.Open)
                return;
            _cn.ConnectionString = _connectionString;
            _cn.Open();
        }

        protected void CloseDb()
        {
            // In auto-close mode, each operation's closing call releases the connection. After
            // OpenConnection or BeginTrans this does nothing.
            if (_autoCloseDb)
                _cn.Close();
        }

        #endregion 连接

        #region 事务

        /// <summary>
        /// 是否已创建事务
        /// </summary>
        public override bool IsTrans
        {
            // Depends only on whether a transaction object exists, not on _transactionState. Every
            // command builder uses this test to decide whether to attach _trans.
            get { return _trans != null; }
        }

        /// <summary>
        /// 是否使用事务
        /// </summary>
        public override bool EnabledTrans
        {
            // True only when a transaction exists and the state is Enabled. The setter changes
            // only the state and creates no transaction, so setting it to true with no pending
            // _trans still reads back false.
            get { return _trans != null && _transactionState == TransactionStatus.Enabled; }
            set { _transactionState = value ? TransactionStatus.Enabled : TransactionStatus.Disabled; }
        }

        public override void BeginTrans()
        {
            // The state is set first, then OpenConnection opens the connection and turns
            // auto-close off, and only then is the transaction begun. BeginTransaction needs an
            // open connection, and with auto-close off, CloseDb cannot close the connection under
            // the transaction.
            _transactionState = TransactionStatus.Enabled;
            OpenConnection();
            _trans = _cn.BeginTransaction(IsolationLevel.Chaos);
        }

        public override void BeginTrans(IsolationLevel level)
        {
            // Same sequence as the overload above, but it uses the isolation level the caller
            // passes in.
            _transactionState = TransactionStatus.Enabled;
            OpenConnection();
            _trans = _cn.BeginTransaction(level);
        }

        public override void CommitTrans()
        {
            // Commits, closes the connection, and returns the state to Auto, so that later write
            // calls create their own transactions through GetTransaction. _autoCloseDb is not
            // reset here and stays false.
            if (_trans != null)
                _trans.Commit();
            CloseConnection();
            _trans = null;
            _transactionState = TransactionStatus.Auto;     //事务提交后设置为自动
        }

        public override void RollbackTrans()
        {
            // Rolls back and returns to Auto. Unlike CommitTrans, this leaves the connection open.
            if (_trans != null)
                _trans.Rollback();
            _trans = null;
            _transactionState = TransactionStatus.Auto;     //事务回退后设置为自动
        }

        #endregion 事务

        #region 执行

        /// <summary>
        /// 执行SQL语句，返回影响记录数
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>影响记录数</returns>
        public override int ExecuteNonQuery(string sql)
        {
            // Opens the connection, runs the statement with the _cmdTimeout timeout inside any
            // pending transaction, and returns the row count the provider reports.
            OpenDb();
            int res = 0;
            using (OleDbCommand cmd = new OleDbCommand(sql, _cn))
            {
                cmd.CommandTimeout = _cmdTimeout;
                if (IsTrans)
                    cmd.Transaction = _trans;
                res = cmd.ExecuteNonQuery();
            }
            CloseDb();
            return res;
        }

        public override DbDataReader ExecuteReader(string sql) {
            // Shortcut that runs the SQL as plain text, choosing the behavior the same way as the
            // next overloads.
            return ExecuteReader(sql, CommandType.Text);
        }

        public override DbDataReader ExecuteReader(string sql, CommandBehavior behavior) {
            return ExecuteReader(sql, CommandType.Text, behavior);
        }

        public override DbDataReader ExecuteReader(string sql, CommandType commandType) {
            // No CloseDb runs after a reader is returned. So in auto-close mode the reader gets
            // CloseConnection, and closing the reader then closes the connection.
            return ExecuteReader(sql, commandType, _autoCloseDb ? CommandBehavior.CloseConnection : CommandBehavior.Default);
        }

        public override DbDataReader ExecuteReader(string sql, CommandType commandType, CommandBehavior behavior) {
            // The reader is returned while it is still open, and the connection must stay open
            // until the caller closes it. The behavior passed in decides whether closing the
            // reader also closes the connection.
            OpenDb();

            using (OleDbCommand cmd = new OleDbCommand(sql)) {
                cmd.CommandType = commandType;
                if (IsTrans)
                    cmd.Transaction = _trans;
                cmd.Connection = _cn;

                return cmd.ExecuteReader(behavior);
            }
        }

        public override object ExecuteScalar(string sql) {
            // Returns the first column of the first row, or null when the query returns no rows.
            OpenDb();

            object res;
            using (OleDbCommand cmd = new OleDbCommand(sql, _cn)) {
                if (IsTrans)
                    cmd.Transaction = _trans;
                res = cmd.ExecuteScalar();
            }

            CloseDb();
            return res;
        }

        /// <summary>
        /// OLE DB binds text-command parameters by position, so the names p0, p1 and so on are only
        /// labels. For example, "select name from t where id=? and kind=?" with args (5, "a") binds
        /// 5 to the first '?' and "a" to the second.
        /// </summary>
        public override object ExecuteScalar(string sql, params object[] args) {
            OpenDb();

            object res;
            using (OleDbCommand cmd = new OleDbCommand(sql, _cn)) {
                if (IsTrans)
                    cmd.Transaction = _trans;
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue(string.Format("p{0}", i), args[i]);
                res = cmd.ExecuteScalar();
            }

            CloseDb();
            return res;
        }

        /// <summary>
        /// 更新DataRow对象。要求表必须包含主键，并且主键已赋值(Table.PrimaryKey.Length>0)
        /// </summary>
        /// <param name="dTable"></param>
        public override void Save(DataTable dTable) {
            // Requires a table name and at least one primary-key column. Only PrimaryKey[0] is
            // used, so with a key of {OrderId, LineNo} rows are matched by OrderId alone.
            if (string.IsNullOrEmpty(dTable.TableName))
                throw new Exception("表名未赋值");
            if (dTable.PrimaryKey.Length == 0)
                throw new Exception("关键字未赋值");

            string tableName = dTable.TableName;
            string primaryKey = dTable.PrimaryKey[0].ColumnName;

            Save(dTable, tableName, primaryKey);
        }

        /// <summary>
        /// 更新DataRow对象
        /// </summary>
        /// <param name="dTable"></param>
        public override void Save(DataTable dTable, string tableName, string primaryKey) {
            // GetTransaction supplies a new transaction in Auto state, the caller's transaction in
            // Enabled state, or null in Disabled state. The three commands are built once, and
            // each row helper clears and refills their parameters.
            OpenDb();
            OleDbTransaction trans = GetTransaction();

            try {
                OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
                OleDbCommand updateCommand = GetUpdateCommand(dTable, tableName, primaryKey);
                OleDbCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
                // Replaces whatever transaction the builders attached with the one GetTransaction
                // chose. In Disabled state that is null, and the commands run without a
                // transaction.
                insertCommand.Transaction = trans;
                updateCommand.Transaction = trans;
                deleteCommand.Transaction = trans;

                // Each row is handled by its RowState: Added rows are inserted, Modified rows
                // updated, and Deleted rows deleted. Unchanged and Detached rows are skipped.
                foreach (DataRow row in dTable.Rows) {
                    switch (row.RowState) {
                        case DataRowState.Added:
                            InsertDataRow(row, insertCommand);
                            break;
                        case DataRowState.Modified:
                            UpdateDataRow(row, updateCommand, primaryKey);
                            break;
                        case DataRowState.Deleted: 
                            // The current values of a Deleted row cannot be read, so DeleteDataRow
                            // takes the key from the Original version.
                            DeleteDataRow(row, deleteCommand, primaryKey);
                            break;
                    }
                }

                // Only in Auto state did GetTransaction start a transaction for this call, so only
                // then is it committed here. In Enabled state the caller's transaction is left for
                // CommitTrans or RollbackTrans to end.
                if (_transactionState == TransactionStatus.Auto)
                    trans.Commit();
            }
            catch (Exception ex) {
                // Undoes the writes of this call in Auto state, then rethrows. The finally block
                // still runs CloseDb.
                if (_transactionState == TransactionStatus.Auto)
                    trans.Rollback();
                throw ex;
            }
            finally {
                CloseDb();
            }
        }

        public override void Save(DataSet dSet) {
            // Every table is checked before the connection opens, so a table with no name or no
            // key stops the call before any row is written.
            foreach (DataTable dTable in dSet.Tables) {
                if (string.IsNullOrEmpty(dTable.TableName))
                    throw new Exception("表名未赋值！");
                if (dTable.PrimaryKey.Length == 0)
                    throw new Exception("至少一个表未指定主键！");
            }

            OpenDb();
            // In Auto state, one transaction covers all tables, and a failure in any table rolls
            // back the rows of every table.
            OleDbTransaction trans = GetTransaction();

            try {
                // The connection is already open at this point, so this call returns at once.
                OpenDb();

                // Tables are written in the order of dSet.Tables, and each one gets its own
                // commands built from its own first key column.
                foreach (DataTable dTable in dSet.Tables) {
                    OleDbCommand insertCommand = GetInsertCommand(dTable, dTable.TableName);
                    OleDbCommand updateCommand = GetUpdateCommand(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
                    OleDbCommand deleteCommand = GetDeleteCommand(dTable.TableName, dTable.PrimaryKey[0].ColumnName);
                    insertCommand.Transaction = trans;
                    updateCommand.Transaction = trans;
                    deleteCommand.Transaction = trans;

                    foreach (DataRow row in dTable.Rows) {
                        switch (row.RowState) {
                            case DataRowState.Added:
                                InsertDataRow(row, insertCommand);
                                break;
                            case DataRowState.Modified:
                                UpdateDataRow(row, updateCommand, dTable.PrimaryKey[0].ColumnName);
                                break;
                            case DataRowState.Deleted: 
                                DeleteDataRow(row, deleteCommand, dTable.PrimaryKey[0].ColumnName);
                                break;
                        }
                    }
                }

                if (_transactionState == TransactionStatus.Auto)
                    trans.Commit();
            }
            catch (Exception ex) {
                if (_transactionState == TransactionStatus.Auto)
                    trans.Rollback();
                throw ex;
            }
            finally {
                CloseDb();
            }
        }

        /// <summary>
        /// 先删除要更新行（相关主键行），再添加更新行
        /// </summary>
        /// <param name="dTable">除要更新的DataTable记录集</param>
        /// <param name="tableName">表名</param>
        /// <param name="keyColumnName">键列名，表名</param>
        /// <param name="keyValues">要更新的主键数组</param>
        public override void Rewrite(DataTable dTable, string tableName, string keyColumnName, params object[] keyValues) {
            // Auto-close is suspended so that Delete and Append share this open connection,
            // and Append's transaction handling runs on it. The saved flag is restored
            // afterwards, also when either throws, and CloseDb then applies it.
            bool autoclosedb = _autoCloseDb;
            try {
                OpenDb();

                _autoCloseDb = false;
                // Delete removes each row whose key is listed, then Append inserts every row of
                // dTable whatever its RowState. For example, keyValues (3, 4) and rows keyed 3 and
                // 4 replace the old records with the new ones.
                Delete(tableName, keyColumnName, keyValues);
                Append(dTable, tableName);
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                _autoCloseDb = autoclosedb;
                CloseDb();
            }
        }

        /// <summary>
        /// 清空要写入的DataTable的数据。先删除，再添加
        /// </summary>
        /// <param name="dTable">要写入数据的DataTable记录集</param>
        public override void Rewrite(DataTable dTable, string tableName, string primaryKey) {

            OpenDb();
            // Uses the caller's transaction when EnabledTrans is true. Otherwise it begins a new
            // Chaos-level transaction that this call owns and ends itself.
            OleDbTransaction trans = EnabledTrans ? _trans : _cn.BeginTransaction(IsolationLevel.Chaos);

            try {
                // The connection was opened just above, so this returns at once.
                OpenDb();

                OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
                OleDbCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
                insertCommand.Transaction = trans;
                deleteCommand.Transaction = trans;

                // For each row, the record with its key is deleted and the row is then inserted.
                // The delete uses the current key for Added rows and the original key for all
                // other rows.
                foreach (DataRow row in dTable.Rows) {
                    DeleteDataRow(row, deleteCommand, primaryKey);
                    InsertDataRow(row, insertCommand);
                }

                // Ends only the transaction begun in this call. A transaction owned by the caller
                // stays pending.
                if (!EnabledTrans)
                    trans.Commit();
            }
            catch (Exception ex) {
                // Rolls back only the transaction this call created, and then rethrows.
                if (!EnabledTrans)
                    trans.Rollback();
                throw ex;
            }
            finally {
                CloseDb();
            }
        }

        /// <summary>
        /// 清空要写入的DataTable的数据（使用主键）。先删除，再添加
        /// </summary>
        /// <param name="dTable">要写入数据的DataTable记录集</param>
        public override void Rewrite(DataTable dTable) {
            try {
                // Checks the table name and key the same way as Save, then passes PrimaryKey[0] as
                // the key column.
                if (String.IsNullOrEmpty(dTable.TableName))
                    throw new Exception("未指定表名");
                if (dTable.PrimaryKey.Length == 0)
                    throw new Exception("未指定主键");

                Rewrite(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
            }
        }

        /// <summary>
        /// 重写以DataRow的状态无关，直接以DataTable进行处理
        /// </summary>
        /// <param name="dTable"></param>
        public override void SaveNewest(DataTable dTable, string tableName, string primaryKey) {
            // Deletes and then inserts each row like Rewrite, but starts no transaction of its
            // own. The commands carry _trans only when the builders found one pending.
            OpenDb();

            OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
            OleDbCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);

            foreach (DataRow row in dTable.Rows) {
                DeleteDataRow(row, deleteCommand, primaryKey);
                InsertDataRow(row, insertCommand);
            }

            CloseDb();
        }

        /// <summary>
        /// 数据库的存储过程，返回参数必须为out类型
        /// </summary>
        /// <param name="procedureName">过程名</param>
        /// <param name="args">参数</param>
        public override int ExecuteProcedure(string procedureName, params object[] args) {
            OpenDb();
            // The command comes from the connection. The arguments bind by position to the
            // procedure's parameters.
            OleDbCommand cmd = _cn.CreateCommand();
            if (IsTrans)
                cmd.Transaction = _trans;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = procedureName;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue(string.Format("p{0}", i), args[i]);
            // Returns the row count the provider reports for the procedure, not an output value.
            int val = cmd.ExecuteNonQuery();
            CloseDb();
            return val;
        }

        public override DataTable ExecuteProcedureTable(string procedureName, params object[] args) {
            DataTable dTable = new DataTable();

            OpenDb();
            // The adapter's select command text is the procedure name, and its command type is
            // switched to StoredProcedure below before Fill runs.
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(procedureName, _cn)) {
                if (IsTrans)
                    adapter.SelectCommand.Transaction = _trans;

                for (int i = 0; i < args.Length; i++) {
                    adapter.SelectCommand.Parameters.AddWithValue(string.Format("p{0}", i), args[i]);
                }
                adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                DataSet dSet = new DataSet();
                // The first result set fills the table named "tab1". Copy gives back a table that
                // the local DataSet does not own.
                adapter.Fill(dSet, "tab1");
                dTable = dSet.Tables["tab1"].Copy();
            }
            CloseDb();
            return dTable;
        }

        #endregion 执行

        #region 数据表

        /// <summary>
        /// 将DataTable数据追加到数据库表中，自动增加ID
        /// 各自操作将数据库访问次数增到到N+1次，效率较低，但方便对一条DataRow对象操作
        /// </summary>
        /// <param name="dTable">要写入的数据对象</param>
        /// <param name="tableName">表名</param>
        public override void Append(DataTable dTable, string tableName) {
            OpenDb();
            // The same transaction choice as in Rewrite: the caller's transaction when
            // EnabledTrans is true, otherwise a new one that this call commits or rolls back.
            OleDbTransaction trans = EnabledTrans ? _trans : _cn.BeginTransaction(IsolationLevel.Chaos);

            try {
                // The insert omits auto-increment columns, so the database generates their values.
                // One statement runs per row.
                OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
                insertCommand.Transaction = trans;

                // Every row is inserted whatever its RowState.
                foreach (DataRow row in dTable.Rows)
                    InsertDataRow(row, insertCommand);

                if (!EnabledTrans)
                    trans.Commit();
            }
            catch (Exception ex) {
                if (!EnabledTrans)
                    trans.Rollback();
                throw ex;
            }
            finally {
                CloseDb();
            }
        }

        public override void Append(DataTable dTable) {
            // Only a table name is required here, because an insert needs no key.
            if (string.IsNullOrEmpty(dTable.TableName))
                throw new Exception("表名未定义！");
            Append(dTable, dTable.TableName);
        }

        public override void BulkCopy(DataTable dTable, string tableName) {
            // Always throws in this class.
            throw new Exception("此方法仅支持SQL Server数据库");
        }

        public override void BulkCopy(DataTable dTalbe) {
            // Always throws, like the other overload.
            throw new Exception("此方法仅支持SQL Server数据库");
        }

        public override int Delete(string tableName, string primaryKey, params object[] keyValue) {
            OpenDb();
            int val = 0;
            // One command is reused for all keys; each run clears the parameter and binds the next
            // key. For example, keys (1, 2, 99) with 99 absent return 1 + 1 + 0 = 2. An empty list
            // executes nothing and returns 0.
            OleDbCommand cmd = GetDeleteCommand(tableName, primaryKey);
            foreach (object k in keyValue) {
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("?", k);
                val += cmd.ExecuteNonQuery();
            }
            CloseDb();
            return val;
        }

        #endregion 数据表

        /// <summary>
        /// 更新DataRow对象
        /// </summary>
        /// <param name="row"></param>
        public override void Update(DataRow row, string tableName, string primaryKey) {
            OpenDb();
            // The update is built from the row's own table and run once. The affected-row count is
            // not returned.
            OleDbCommand updateCommand = GetUpdateCommand(row.Table, tableName, primaryKey);
            UpdateDataRow(row, updateCommand, primaryKey);
            CloseDb();
        }

        /// <summary>
        /// 测试连接
        /// </summary>
        /// <returns></returns>
        public override bool TryConnection() {
            // Opens and closes the connection once using the current string. Any exception gives
            // false.
            try {
                _cn.ConnectionString = _connectionString;
                _cn.Open();
                _cn.Close();
                return true;
            }
            catch {
                return false;
            }
        }

        #region 数据结构

        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="tableName">表名，要求Schema\dbo.Table格式</param>
        /// <returns></returns>
        public override DataTable GetTableSchema(string tableName) {
            // Reads column metadata with the default behavior, which adds no key details.
            return GetSchemaTable(tableName, CommandBehavior.Default);
        }

        public override DataTable GetTableSchema(string tableName, CommandBehavior behavior) {
            return GetSchemaTable(tableName, behavior);
        }

        public override void CheckTableSchema(DataTable table, string tableName) {
            // KeyInfo makes the schema include key and auto-increment details.
            DataTable schemaTable = GetSchemaTable(tableName, CommandBehavior.KeyInfo);
            string columnName;

            foreach (DataRow row in schemaTable.Rows) {
                columnName = row["columnName"].ToString();

                // Marks a column of table as AutoIncrement when the database reports it as one.
                // The insert and update builders then leave that column out.
                if (Convert.ToBoolean(row["IsAutoIncrement"]) && table.Columns.Contains(columnName))
                    table.Columns[columnName].AutoIncrement = true;
            }
        }

        #endregion 数据结构

        #region 执行查询

        /// <summary>
        /// 执行查询，将多个Sql语句执行为多个DataTable，存入到DataSet中
        /// </summary>
        /// <param name="sqls">多个SQL语句</param>
        /// <returns>返回DataSet结果</returns>
        public override DataSet Query(params string[] sqls)
        {
            DataSet dSet = new DataSet();
            // Each SQL statement fills a new table, in the order given. The adapter is built from
            // the connection string, not _cn, so Fill opens and closes a connection of its own and
            // runs outside _trans.
            foreach (string sql in sqls)
            {
                DataTable dTable = dSet.Tables.Add();
                OleDbDataAdapter adapter = new OleDbDataAdapter(sql, _connectionString);
                adapter.Fill(dTable);
            }
            return dSet;
        }

        public override DataTable ExecuteTable(string sql) {
            string tempsql = sql.Trim();
            // Trimmed text that starts with "select " (ignoring case) runs as text, and anything
            // else runs as a stored procedure. For example, "SELECT * FROM t" is text, while
            // "select\n* from t" and "with x as ..." are procedures.
            if (tempsql.StartsWith("select ", StringComparison.CurrentCultureIgnoreCase))
                return ExecuteTable(sql, CommandType.Text);
            else
                return ExecuteTable(sql, CommandType.StoredProcedure);
        }

        public override DataTable ExecuteTable(string sql, CommandType commandType) {
            OpenDb();
            DataTable dTable = new DataTable();
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(sql, _cn)) {
                adapter.SelectCommand.CommandType = commandType;
                if (IsTrans)
                    adapter.SelectCommand.Transaction = _trans;
                // Procedure results are filled into a DataSet under "tab" and copied out. Text
                // results fill the table directly.
                if (commandType == CommandType.StoredProcedure) {
                    DataSet dSet = new DataSet();
                    adapter.Fill(dSet, "tab");
                    dTable = dSet.Tables["tab"].Copy();
                }
                else
                    adapter.Fill(dTable);
            }
            CloseDb();
            return dTable;
        }

        public override DataTable ExecuteTable(string sql, CommandType commandType, params object[] args) {
            OpenDb();
            DataTable dTable = new DataTable();

            using (OleDbDataAdapter adapter = new OleDbDataAdapter(sql, _cn)) {
                adapter.SelectCommand.CommandType = commandType;
                // Attaches _trans only when EnabledTrans is true, which also requires Enabled
                // state. Other methods here test only IsTrans.
                if (EnabledTrans)
                    adapter.SelectCommand.Transaction = _trans;
                // Positional arguments bind in order to the '?' placeholders, or to the
                // procedure's parameters.
                for (int i = 0; i < args.Length; i++) {
                    adapter.SelectCommand.Parameters.AddWithValue(string.Format("p{0}", i), args[i]);
                }
                if (commandType == CommandType.StoredProcedure) {
                    DataSet dSet = new DataSet();
                    adapter.Fill(dSet, "tab");
                    dTable = dSet.Tables["tab"].Copy();
                }
                else
                    adapter.Fill(dTable);
            }
            CloseDb();
            return dTable;
        }

        public override DataTable ExecuteSchema(string sql) {
            // An empty or null argument is rejected before the connection opens.
            if (string.IsNullOrEmpty(sql))
                throw new Exception("未指定表名或语句");

            DataTable dTable = new DataTable();
            OpenDb();
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(sql, _cn)) {
                // Text starting with "select " runs as a query. Any other text is taken as a table
                // name through TableDirect.
                if (sql.Trim().StartsWith("select ", StringComparison.CurrentCultureIgnoreCase))
                    adapter.SelectCommand.CommandType = CommandType.Text;
                else
                    adapter.SelectCommand.CommandType = CommandType.TableDirect;

                if (IsTrans)
                    adapter.SelectCommand.Transaction = _trans;

                // FillSchema loads columns and key details into dTable without reading any data
                // rows.
                adapter.FillSchema(dTable, SchemaType.Source);
            }
            CloseDb();
            return dTable;
        }

        public override DataSet ExecuteTables(params string[] sqls) {
            // The tables in the result keep the order of sqls.
            DataSet dSet = new DataSet("dset");
            OpenDb();

            foreach (string sql in sqls) {
                // Every query runs on _cn, in the caller's transaction when one is pending.
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(sql, _cn)) {
                    if (IsTrans)
                        adapter.SelectCommand.Transaction = _trans;
                    DataTable dTable = new DataTable();
                    adapter.Fill(dTable);
                    dSet.Tables.Add(dTable);
                }
            }
            CloseDb();
            return dSet;
        }

        #endregion

        #region 数据载入

        /// <summary>
        /// 将DataTable数据更新到数据库表中，使用表名，主键默认处理
        /// </summary>
        /// <param name="dTable">DataTable对象</param>
        public override void Write(DataTable dTable) {
            if (string.IsNullOrEmpty(dTable.TableName))
                throw new Exception("表名未定义");
            if (dTable.PrimaryKey.Length == 0)
                throw new Exception("主键未定义");

            Write(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
        }

        /// <summary>
        /// 将DataTable数据更新到数据库表中
        /// </summary>
        /// <param name="dTable">要载入的数据</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">主键列名</param>
        public override void Write(DataTable dTable, string tableName, string primaryKey) {
            OpenDb();
            // Transaction choice as in Save: new in Auto state, the caller's in Enabled state,
            // none in Disabled state.
            OleDbTransaction trans = GetTransaction();
            int val = -1;

            try {
                OleDbCommand insertCommand = GetInsertCommand(dTable, tableName);
                OleDbCommand updateCommand = GetUpdateCommand(dTable, tableName, primaryKey);
                insertCommand.Transaction = trans;
                updateCommand.Transaction = trans;

                OleDbCommand checkCommand = new OleDbCommand();
                checkCommand.Transaction = trans;
                checkCommand.Connection = _cn;

                // Every row is tried as an update first, whatever its RowState. If no record has
                // its key, it is inserted. For example, if key 7 exists the update returns 1 and
                // no insert runs; if key 8 is absent the update returns 0 and an insert follows.
                foreach (DataRow dRow in dTable.Rows) {
                    //优先更新数据
                    val = UpdateDataRow(dRow, updateCommand, primaryKey);
                    if (val == 0)
                        InsertDataRow(dRow, insertCommand);
                }

                // As in Save: only a transaction that GetTransaction started here is ended here.
                if (_transactionState == TransactionStatus.Auto)
                    trans.Commit();
            }
            catch (Exception ex) {
                // In Auto state, rolls back every row written so far in this call, and then
                // rethrows.
                if (_transactionState == TransactionStatus.Auto)
                    trans.Rollback();
                throw ex;
            }
            finally {
                CloseDb();
            }
        }

        #endregion 数据载入

        #region 私有方法

        /// <summary>
        /// 返回Insert命令内容
        /// </summary>
        /// <param name="table"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private OleDbCommand GetInsertCommand(DataTable table, string tableName) {
            // For columns Id (auto-increment), Name and Qty, this builds "insert into T(Name,Qty)
            // values(?,?)". Parameters are added per row by InsertDataRow, following the same
            // column order and skip rule.
            OleDbCommand cmd = new OleDbCommand();
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            string insertSql = "insert into {0}({1}) values({2})";

            for (int i = 0; i < table.Columns.Count; i++) {
                if (!table.Columns[i].AutoIncrement) {
                    columns.Append(table.Columns[i].ColumnName + ",");
                    values.Append("?,");
                }
            }

            insertSql = string.Format(insertSql, tableName, columns.ToString().TrimEnd(','), values.ToString().TrimEnd(','));
            cmd.Connection = _cn;
            cmd.CommandText = insertSql;
            if (IsTrans)
                cmd.Transaction = _trans;
            return cmd;
        }

        /// <summary>
        /// For columns Id, Name and Qty with key "id", this builds "update T set Name=?,Qty=? where
        /// id=?". The key is matched ignoring case and is left out of the set list. UpdateDataRow
        /// adds the parameters in this same order, with the key last.
        /// </summary>
        private OleDbCommand GetUpdateCommand(DataTable table, string tableName, string primaryKey) {
            OleDbCommand cmd = new OleDbCommand();
            StringBuilder columns = new StringBuilder();
            StringBuilder values = new StringBuilder();
            string updateSql = "update {0} set {1} where {2}";
            string tempColumn;

            for (int i = 0; i < table.Columns.Count; i++) {
                tempColumn = table.Columns[i].ColumnName;
                if (!table.Columns[i].AutoIncrement && !tempColumn.Equals(primaryKey, StringComparison.OrdinalIgnoreCase)) {
                    columns.Append(string.Format("{0}=?,", tempColumn));
                }
            }

            string columnNames = columns.ToString().TrimEnd(',');
            string keyColumn = string.Format("{0}=?", primaryKey);
            updateSql = string.Format(updateSql, tableName, columnNames, keyColumn);
            cmd.CommandText = updateSql;
            cmd.Connection = _cn;
            if (IsTrans)
                cmd.Transaction = _trans;
            return cmd;
        }

        private OleDbCommand GetDeleteCommand(string tableName, string primaryKey) {
            OleDbCommand cmd = new OleDbCommand();
            // For example, "delete from T where Id=?". DeleteDataRow supplies the single key
            // value.
            string deleteSql = "delete from {0} where {1}=?";
            cmd.CommandText = string.Format(deleteSql, tableName, primaryKey);
            cmd.Connection = _cn;
            if (IsTrans)
                cmd.Transaction = _trans;
            return cmd;
        }

        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private DataTable GetSchemaTable(string tableName, CommandBehavior behavior) {
            // "where 1=2" returns no rows, but the reader still describes every column. The reader
            // is closed first, and then CloseDb applies the auto-close rule, since the behavior
            // passed in may not include CloseConnection.
            string sql = string.Format("select * from {0} where 1=2", tableName);
            OleDbDataReader dr = (OleDbDataReader)ExecuteReader(sql, behavior);
            DataTable table = dr.GetSchemaTable();
            dr.Close();
            CloseDb();
            return table;
        }

        /// <summary>
        /// 将更新DataRow
        /// </summary>
        /// <param name="row"></param>
        /// <param name="updateCommand"></param>
        private int UpdateDataRow(DataRow row, OleDbCommand updateCommand, string primaryKey) {
            // Parameters are rebuilt for every row. They skip the same columns as
            // GetUpdateCommand, so they line up with the placeholders in the set list.
            updateCommand.Parameters.Clear();

            for (int i = 0; i < row.Table.Columns.Count; i++) {
                if (row.Table.Columns[i].AutoIncrement)
                    continue;

                string column = row.Table.Columns[i].ColumnName;
                if (!column.Equals(primaryKey, StringComparison.OrdinalIgnoreCase))
                    updateCommand.Parameters.AddWithValue(string.Format("p{0}", i), Convert.IsDBNull(row[i]) ? DBNull.Value : row[i]);
            }
            // The key goes last to match the final '?' in the where clause. It takes the current
            // value, so a row whose key was changed is matched by its new key.
            updateCommand.Parameters.AddWithValue("keyvalue", row[primaryKey]);

            // Write relies on this count: 0 means no record had this key.
            return updateCommand.ExecuteNonQuery();
        }

        private int InsertDataRow(DataRow row, OleDbCommand insertCommand) {
            // Parameters are added in column order, skipping auto-increment columns exactly as
            // GetInsertCommand does, so they match its placeholders.
            insertCommand.Parameters.Clear();

            for (int i = 0; i < row.Table.Columns.Count; i++) {
                if (!row.Table.Columns[i].AutoIncrement)
                    insertCommand.Parameters.AddWithValue(string.Format("p{0}", i), Convert.IsDBNull(row[i]) ? DBNull.Value : row[i]);
            }

            return insertCommand.ExecuteNonQuery();
        }

        private int DeleteDataRow(DataRow row, OleDbCommand deleteCommand, string primaryKey) {
            deleteCommand.Parameters.Clear();
            // Detached and Added rows have no Original version, so the current key is used for
            // them. All other states, including Modified and Unchanged, delete by the key as it
            // was loaded.
            switch (row.RowState) {
                case DataRowState.Detached:
                case DataRowState.Added:
                    deleteCommand.Parameters.AddWithValue("keyword", row[primaryKey]);
                    break;
                default:
                    deleteCommand.Parameters.AddWithValue("keyword", row[primaryKey, DataRowVersion.Original]);
                    break;
            }
            return deleteCommand.ExecuteNonQuery();
        }

        #endregion

        public override bool Exists(string sql) {
            // The command takes the pending transaction when one exists, and the connection is
            // opened inside the try block.
            OleDbCommand cmd = new OleDbCommand();
            cmd.CommandText = sql;
            cmd.Connection = _cn;
            if (IsTrans)
                cmd.Transaction = _trans;

            try {
                OpenDb();
                OleDbDataReader dr = cmd.ExecuteReader();
                // True when the query returns at least one row. The reader is closed before
                // finally runs CloseDb.
                bool result = dr.Read();
                dr.Close();
                return result;
            }
            catch (Exception ex) {
                throw ex;
            }
            finally {
                CloseDb();
            }
        }

        public override string[] GetTables() {
            // Always returns an empty array.
            return new string[0];
        }

        public override int Insert(string tableName, string[] columns, object[] values)
        {
            try
            {
                OpenDb();

                using (OleDbCommand cmd = new OleDbCommand())
                {
                    if (IsTrans)
                        cmd.Transaction = _trans;

                    string insertSql = "insert into {0}({1}) values({2})";
                    StringBuilder columnNames = new StringBuilder();
                    StringBuilder valuesParas = new StringBuilder();
                    // One placeholder is added per column name, and the values are bound by
                    // position below. values must be in the same order as columns.
                    foreach (string column in columns)
                    {
                        columnNames.Append(column).Append(",");
                        valuesParas.Append("?,");
                    }
                    cmd.CommandText = string.Format(insertSql, tableName, columnNames.ToString().TrimEnd(','), valuesParas.ToString().TrimEnd(','));

                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue(string.Format("p{0}", i), values[i]);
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
                // Runs whether the insert succeeds or throws, applying the auto-close rule.
                CloseDb();
            }
        }

        public override int ExecuteNonQuery(string sql, params object[] values)
        {
            OpenDb();
            using (OleDbCommand cmd = new OleDbCommand(sql, _cn))
            {
                cmd.CommandTimeout = _cmdTimeout;
                if (IsTrans)
                    cmd.Transaction = _trans;

                // Values bind in order to the '?' placeholders in sql, as in ExecuteScalar.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue(string.Format("p{0}", i), values[i]);

                int res = cmd.ExecuteNonQuery();
                CloseDb();
                return res;
            }
        }

        public override int Update(string tableName, string[] columns, object[] values, string where)
        {
            try
            {
                OpenDb();
                // The where text is added to the SQL as given. For example, columns {Name, Qty},
                // values {"a", 3} and where "Id=5" give "update T set Name=?,Qty=? where Id=5".
                using (OleDbCommand cmd = GetUpdateCommand(tableName, columns, values, where))
                    return cmd.ExecuteNonQuery();
            }
            finally
            {
                CloseDb();
            }
        }

        public override int Update(string tableName, string[] columns, object[] values, string primaryKey, params object[] keyValue)
        {
            try
            {
                OpenDb();
                int ret = 0;
                // The where clause is "key=?", so one command serves every key. For example, keys
                // (1, 2) run the same update twice and add the counts together.
                using (OleDbCommand cmd = GetUpdateCommand(tableName, columns, values, primaryKey + "=?"))
                {
                    // The key is the last positional parameter, after the values of the set list.
                    OleDbParameter key = cmd.Parameters.AddWithValue("keyvalue", DBNull.Value);
                    foreach (object o in keyValue)
                    {
                        // Only the key parameter changes between runs. The set-list values stay
                        // bound.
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

        private OleDbCommand GetUpdateCommand(string tableName, string[] columns, object[] values, string where)
        {
            // Unlike the DataTable overload, this one binds values here. values[i] is read for
            // each column, so values must have at least as many entries as columns.
            OleDbCommand cmd = new OleDbCommand();
            StringBuilder sets = new StringBuilder();
            for (int i = 0; i < columns.Length; i++)
            {
                sets.Append(columns[i]).Append("=?,");
                cmd.Parameters.AddWithValue(string.Format("p{0}", i), values[i]);
            }
            cmd.CommandText = string.Format("update {0} set {1} where {2}", tableName, sets.ToString().TrimEnd(','), where);
            cmd.Connection = _cn;
            if (IsTrans)
                cmd.Transaction = _trans;
            return cmd;
        }

        /// <summary>
        /// 获取OleDb枚举器可以列出的数据源
        /// </summary>
        public override string[] GetDataSources()
        {
            // OleDbEnumerator lists the OLE DB sources visible on this machine. The result holds
            // the SOURCES_NAME of each row, in the enumerator's order.
            DataTable dt = new OleDbEnumerator().GetElements();
            string[] sources = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++)
                sources[i] = Convert.ToString(dt.Rows[i]["SOURCES_NAME"]);
            return sources;
        }

        /// <summary>
        /// 文件下载由Web服务操作器提供，此处返回null
        /// </summary>
        public override byte[] Download(string fileName) {
            // Always returns null in this class.
            return null;
        }

        /// <summary>
        /// 文件上载由Web服务操作器提供，此处返回null
        /// </summary>
        public override string Upload(byte[] fileStream, string fileName) {
            // Always returns null in this class.
            return null;
        }

        public override string TryConnect() {
            // Like TryConnection, but returns ReturnValue.OK on success or the exception's message
            // on failure.
            try {
                _cn.ConnectionString = _connectionString;
                _cn.Open();
                _cn.Close();
                return ReturnValue.OK;
            }
            catch (Exception ex) {
                return ex.Message;
            }
        }

        #region 事务操作方法

        protected override void LocalTransBegin() {
            // Each of these hooks acts only in Auto state. While a transaction from BeginTrans is
            // pending in Enabled state, they leave it alone.
            if (_transactionState == TransactionStatus.Auto)
                _trans = _cn.BeginTransaction(IsolationLevel.Chaos);
        }

        protected override void LocalTransCommit() {
            // Uses _trans as LocalTransBegin set it, so LocalTransBegin must have run first in the
            // same Auto state.
            if (_transactionState == TransactionStatus.Auto)
                _trans.Commit();
        }

        protected override void LocalTransRollback() {
            // Like LocalTransCommit, this needs a transaction started by LocalTransBegin.
            if (_transactionState == TransactionStatus.Auto)
                _trans.Rollback();
        }

        protected override void LocalTransReset() {
            // Clears _trans so that IsTrans reads false again once the local transaction has
            // ended.
            if (_transactionState == TransactionStatus.Auto)
                _trans = null;
        }

        #endregion 事务操作方法


        #region 获取事务对象

        private OleDbTransaction GetTransaction() {
            // In Auto state, returns a new transaction at _isolationLevel that the calling method
            // must commit or roll back. In Enabled state, returns the pending _trans, and
            // otherwise null. BeginTransaction needs an open connection, so every caller runs
            // OpenDb first.
            switch (_transactionState) {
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

        #endregion 获取事务对象
        #endregion
    }
}
