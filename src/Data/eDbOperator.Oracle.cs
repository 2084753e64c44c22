/*
 * Carries out Oracle reads and writes for the base operator: ad hoc commands and queries, stored
 * procedures, schema lookups, and DataTable writes by insert, upsert, RowState merge or
 * delete-and-reinsert. Most calls share the connection _cn, which OpenDb opens on demand and
 * CloseDb closes only while _autoCloseDb is true, so OpenConnection and BeginTrans keep it open
 * across calls. Batch writers take their transaction from GetTransaction. In Auto they start,
 * commit and roll back their own; in Enabled they join _trans and leave the outcome to CommitTrans
 * or RollbackTrans; in Disabled they run without one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Data.Common;
using System.Text;

namespace altaTec.Data {
    /// <summary>
    /// 对 Oracle 数据库进行操作
    /// </summary>
    internal class eOracleDbOperator :eDbOperator {
        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public eOracleDbOperator() : this(String.Empty) {
        }

        #endregion

        #region 字段/属性

        /// <summary>
        /// 数据连接对象
        /// </summary>
        private OracleConnection _cn = new OracleConnection();

        /// <summary>
        /// 事务对象
        /// </summary>
        protected OracleTransaction _trans = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        public eOracleDbOperator(string connectionString) {
            // An empty connection string is accepted here. It is only copied into _cn by OpenDb,
            // so it must be set before the first database call.
            _connectionString = connectionString;
            _dbType = eDatabaseTypes.Oracle;
        }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public override eDatabaseTypes DbType {
            // Returns the constant directly; the _dbType field set in the constructor holds the
            // same value.
            get { return eDatabaseTypes.Oracle; }
        }
        /// <summary>
        /// 是否已经进行数据库事物的操作
        /// </summary>
        public override bool IsTrans {
            // True whenever _trans is set, whatever _transactionState says. The command-building
            // methods below enlist their commands in _trans on this test alone.
            get { return _trans != null; }
        }
        /// <summary>
        /// 允许执行数据库命令操作
        /// </summary>
        public override bool EnabledTrans {
            // The getter needs both a live _trans and the Enabled state; ExecuteTable with
            // arguments is the one method here that checks it. The setter only changes the state
            // and neither starts nor ends a transaction.
            get { return _trans!=null && _transactionState == TransactionStatus.Enabled; }
            set { _transactionState = value ? TransactionStatus.Enabled : TransactionStatus.Disabled; }
        }

        #endregion

        #region 打开数据库/关闭数据库/使用事物
        /// <summary>
        /// 手工打开数据库连接
        /// </summary>
        public override void OpenConnection() {
            // Turning off auto-close makes every later CloseDb do nothing, so the connection stays
            // open across calls until CloseConnection. CloseConnection does not turn auto-close
            // back on.
            _autoCloseDb = false;
            OpenDb();
        }

        /// <summary>
        /// 手工关闭数据库连接
        /// </summary>
        public override void CloseConnection() {
            // An already closed connection is left alone. An open transaction is neither committed
            // nor rolled back here.
            if (_cn.State != ConnectionState.Closed) {
                _cn.Close();
            }
        }
        /// <summary>
        /// 开始一个事务
        /// </summary>
        public override void BeginTrans() {
            // The state is set to Enabled first so that batch writers take _trans from
            // GetTransaction instead of starting their own. OpenConnection switches off
            // auto-close, so intermediate CloseDb calls do not close the connection under the
            // transaction.
            _transactionState = TransactionStatus.Enabled;
            OpenConnection();
            _trans = _cn.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// 开始一个事务并指定隔离等级
        /// </summary>
        /// <param name="level">隔离等级</param>
        public override void BeginTrans(IsolationLevel level) {
            // Same sequence as BeginTrans, with the caller's isolation level in place of
            // ReadCommitted.
            _transactionState = TransactionStatus.Enabled;
            OpenConnection();
            _trans = _cn.BeginTransaction(level);
        }

        /// <summary>
        /// 提交一个事务
        /// </summary>
        public override void CommitTrans() {
            // With no transaction nothing happens and the state is unchanged. Otherwise the
            // transaction is committed, the connection closed and _trans cleared, and the state
            // returns to Auto so later writers manage their own transactions again.
            if (_trans == null) {
            } else {
                _trans.Commit();
                CloseConnection();
                _trans = null;
                _transactionState = TransactionStatus.Auto;
            }
        }

        /// <summary>
        /// 回滚一个事务
        /// </summary>
        public override void RollbackTrans() {
            // Unlike CommitTrans, this clears _trans and resets the state to Auto even when no
            // transaction was started, so it also returns the object from Enabled or Disabled to
            // Auto.
            if (_trans != null) {
                _trans.Rollback();
                CloseConnection();
            }
            _trans = null;
            _transactionState = TransactionStatus.Auto;
        }
        #endregion

        #region ExecuteNonQuery
        /// <summary>
        /// 执行非查询的数据库命令
        /// </summary>
        /// <param name="sql">数据库中执行的命令</param>
        /// <returns>数据库命令执行后，影响的记录行数</returns>
        public override int ExecuteNonQuery(string sql) {
            // Opens the shared connection, joins _trans when one exists, and closes the connection
            // again only in auto-close mode. The command timeout comes from _cmdTimeout.
            OpenDb();
            using (OracleCommand command = new OracleCommand(sql, _cn)) {
                command.CommandTimeout = _cmdTimeout;
                if (IsTrans) {
                    command.Transaction = _trans;
                }
                int ret = command.ExecuteNonQuery();
                CloseDb();
                return ret;
            }
        }
        #endregion

        #region ExecuteReader
        /// <summary>
        /// 执行查询数据的数据库命令
        /// </summary>
        /// <param name="sql">命令参数</param>
        /// <returns>数据读取器</returns>
        public override DbDataReader ExecuteReader(string sql) {
            // Plain text command. The reader behavior is chosen by the commandType overload from
            // the auto-close setting.
            return ExecuteReader(sql, CommandType.Text);
        }

        /// <summary>
        /// 执行查询数据的数据库命令
        /// </summary>
        /// <param name="sql">命令参数</param>
        /// <param name="behavior">指定 CommandBehavior 值之一，以说明命令可能有的影响以及数据库操作所需的行为</param>
        /// <returns>数据读取器</returns>
        public override DbDataReader ExecuteReader(string sql, CommandBehavior behavior) {
            return ExecuteReader(sql, CommandType.Text, behavior);
        }

        /// <summary>
        /// 执行查询数据的数据库命令
        /// </summary>
        /// <param name="sql">命令参数</param>
        /// <param name="commandType">命令类型，如 StoredProcedure 或 Text</param>
        /// <param name="behavior">指定 CommandBehavior 值之一，以说明命令可能有的影响以及数据库操作所需的行为</param>
        /// <returns>数据读取器</returns>
        public override DbDataReader ExecuteReader(string sql, CommandType commandType, CommandBehavior behavior) {
            // The connection is opened and left open for the returned reader; no CloseDb follows.
            // When it closes depends on the behavior passed and on the caller closing the reader.
            OpenDb();

            using (OracleCommand command = new OracleCommand(sql)) {
                command.CommandType = commandType;
                if (IsTrans) {
                    command.Transaction = _trans;
                }
                command.Connection = _cn;
                return command.ExecuteReader(behavior);
            }
        }
        /// <summary>
        /// 执行查询数据的数据库命令
        /// </summary>
        /// <param name="sql">命令参数</param>
        /// <param name="commandType">命令类型，如 StoredProcedure 或 Text</param>
        /// <returns>数据读取器</returns>
        public override DbDataReader ExecuteReader(string sql, CommandType commandType) {
            // In auto-close mode, CloseConnection makes closing the reader close _cn, taking the
            // place of the CloseDb the other methods call. In manual mode the connection stays
            // open after the reader closes.
            return ExecuteReader(sql, commandType, _autoCloseDb ? CommandBehavior.CloseConnection : CommandBehavior.Default);
        }
        #endregion

        #region ExecuteScalar

        /// <summary>
        /// 返回查询结果的第一行第一列
        /// </summary>
        /// <param name="sql">命令参数</param>
        /// <returns>第一行第一列</returns>
        public override object ExecuteScalar(string sql) {
            // Returns the first column of the first row. With no rows the provider returns null,
            // which Exists treats as "not found".
            OpenDb();
            using (OracleCommand cmd = new OracleCommand(sql, _cn)) {
                if (IsTrans) {
                    cmd.Transaction = _trans;
                }
                object ret = cmd.ExecuteScalar();
                CloseDb();
                return ret;
            }
        }

        /// <summary>
        /// 返回查询结果的第一行第一列
        /// </summary>
        /// <param name="sql">命令参数,使用 :p0、:p1 等预置参数</param>
        /// <param name="args">参数列表，依次对应 :p0、:p1 等</param>
        /// <returns>第一行第一列</returns>
        public override object ExecuteScalar(string sql, params object[] args) {
            // Arguments bind by position under the names :p0, :p1 …, so the SQL must use exactly
            // those names. For "select name from t where id=:p0 and kind=:p1" with args (7, "A"),
            // :p0 gets 7 and :p1 gets "A". AddWithValue infers each Oracle type from the .NET
            // value.
            OpenDb();
            using (OracleCommand cmd = new OracleCommand(sql, _cn)) {
                if (IsTrans) {
                    cmd.Transaction = _trans;
                }
                for (int i = 0; i < args.Length; i++) {
                    cmd.Parameters.AddWithValue(string.Format(":p{0}", i), args[i]);
                }
                object ret = cmd.ExecuteScalar();
                CloseDb();
                return ret;
            }
        }

        #endregion

        #region ExecuteProcedure、ExecuteProcedureTable、Query

        /// <summary>
        /// 执行存储过程，返回受影响的记录数
        /// </summary>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="args">按位置绑定为 p0、p1 等参数</param>
        /// <returns>受影响的记录数</returns>
        public override int ExecuteProcedure(string procedureName, params object[] args) {
            // Arguments are bound under the names p0, p1 … in argument order, so the procedure's
            // parameters are expected to carry those names. The result is the count reported by
            // ExecuteNonQuery.
            OpenDb();
            OracleCommand cmd = _cn.CreateCommand();
            if (IsTrans) {
                cmd.Transaction = _trans;
            }
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = procedureName;
            for (int i = 0; i < args.Length; i++) {
                cmd.Parameters.AddWithValue(string.Format("p{0}", i), args[i]);
            }
            int ret = cmd.ExecuteNonQuery();
            CloseDb();
            return ret;
        }

        /// <summary>
        /// 执行存储过程，返回DataTable；参数名按声明顺序从数据字典读取，参数值按位置绑定
        /// </summary>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="args">参数值</param>
        /// <returns>结果集</returns>
        public override DataTable ExecuteProcedureTable(string procedureName, params object[] args) {
            // Looks up the procedure's argument names in user_arguments, then calls the procedure
            // with args bound to those names in declaration order; the lookup runs only when args
            // is non-empty. The same adapter is reused, its parameters cleared and its command
            // switched from the lookup to the procedure. Surplus names or values are ignored: with
            // arguments A, B and C and two values, only A and B are bound.
            DataTable dt = new DataTable();
            OpenDb();
            // upper(:procName) lets a lower-case name match the upper-case names the data
            // dictionary stores for unquoted identifiers. Rows with a null argument_name are
            // dropped.
            string sql = "select argument_name from user_arguments where object_name=upper(:procName) and argument_name is not null order by position";
            using (OracleDataAdapter adapter = new OracleDataAdapter(sql, _cn)) {
                if (IsTrans) {
                    adapter.SelectCommand.Transaction = _trans;
                }
                IList<string> paramNames = new List<string>();
                if (args.Length != 0) {
                    DataTable dTemp = new DataTable();
                    adapter.SelectCommand.Parameters.AddWithValue(":procName", procedureName);
                    adapter.Fill(dTemp);
                    foreach (DataRow dr in dTemp.Rows) {
                        paramNames.Add(Convert.ToString(dr[0]));
                    }
                }
                adapter.SelectCommand.Parameters.Clear();
                adapter.SelectCommand.CommandText = procedureName;
                adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                for (int i = 0; i < paramNames.Count && i < args.Length; i++) {
                    adapter.SelectCommand.Parameters.AddWithValue(paramNames[i], args[i]);
                }
                DataSet ds = new DataSet();
                // The result is filled under the name _tab1 and copied, so the returned table does
                // not belong to the temporary DataSet.
                adapter.Fill(ds, "_tab1");
                dt = ds.Tables["_tab1"].Copy();
            }
            CloseDb();
            return dt;
        }

        /// <summary>
        /// 执行多个查询语句，每个语句返回一个表
        /// </summary>
        /// <param name="sqls">查询语句</param>
        /// <returns>数据集</returns>
        public override DataSet Query(params string[] sqls) {
            // Each statement gets its own adapter built from the connection string, so these
            // queries use separate connections and take no part in _trans. Tables are added before
            // filling, which keeps one table per statement, in order, even when a statement
            // returns no rows.
            DataSet data = new DataSet();
            foreach (string s in sqls) {
                DataTable t = data.Tables.Add();
                OracleDataAdapter ad = new OracleDataAdapter(s, _connectionString);
                ad.Fill(t);
            }
            return data;
        }

        #endregion

        #region Append、Write、BulkCopy

        /// <summary>
        /// 将数据表中的记录所有记录插入到数据库中指定的表名中
        /// </summary>
        /// <param name="dTable">数据表对象</param>
        /// <param name="tableName">写入的表名称</param>
        public override void Append(DataTable dTable, string tableName) {
            // Inserts every row in Rows, whatever its RowState. Commit and rollback happen here
            // only in Auto mode; in Enabled mode the caller's transaction decides, and in Disabled
            // mode the inserts run without one. The exception is rethrown after rollback, and
            // CloseDb runs in finally.
            OpenDb();
            OracleTransaction trans = GetTransaction();

            try {
                // 准备好添加命令
                OracleCommand insertCommand = GetInsertCommand(dTable, tableName);
                // Replaces the transaction that GetInsertCommand copied from _trans. In Auto mode
                // this is the new local transaction, which IsTrans does not see.
                insertCommand.Transaction = trans;

                // 将所有的记录都进行插入
                foreach (DataRow row in dTable.Rows) {
                    // The command is prepared once; InsertDataRow clears and rebinds its
                    // parameters for each row.
                    InsertDataRow(row, insertCommand);
                }

                if (_transactionState == TransactionStatus.Auto) {
                    trans.Commit();
                }
            } catch (Exception e) {
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Rollback();
                }
                throw e;
            } finally {
                CloseDb();
            }
        }

        /// <summary>
        /// 将数据表中的记录所有记录插入到数据库中指定的表名中(必须在DataTable中定义TableName属性)
        /// </summary>
        /// <param name="dTable">数据表对象</param>
        public override void Append(DataTable dTable) {
            // The DataTable's own name becomes the target table.
            if (String.IsNullOrEmpty(dTable.TableName)) {
                throw new Exception("表名未定义！");
            }

            Append(dTable, dTable.TableName);
        }

        /// <summary>
        /// 使用BLOCK COPY将数据集中的数据访问样式批量复制到目标数据表中
        /// 本方法要求数据集中的数据能够对应目标表中的所有字段
        /// </summary>
        /// <param name="dTable">数据集</param>
        /// <param name="tableName">数据表名称</param>
        public override void BulkCopy(DataTable dTable, string tableName) {
            // Bulk copy is not offered for Oracle; both overloads throw unconditionally.
            throw new Exception("此方法仅支持SQL Server数据库");
        }

        /// <summary>
        /// 使用BLOCK COPY将数据集中的数据访问样式批量复制到目标数据表中
        /// 本方法要求数据集中的数据能够对应目标表中的所有字段，且需在DataTable中定义TableName属性
        /// </summary>
        /// <param name="dTalbe">数据集</param>
        public override void BulkCopy(DataTable dTalbe) {
            throw new Exception("此方法仅支持SQL Server数据库");
        }

        /// <summary>
        /// 按照数据表的表名称（使用主键）将数据保存到数据库
        /// 如果原记录存在则更新，不存在则插入
        /// </summary>
        /// <param name="dTable">数据集</param>
        public override void Write(DataTable dTable) {
            // Only the first primary key column is passed on, so a composite key is reduced to its
            // first column for matching.
            if (String.IsNullOrEmpty(dTable.TableName)) {
                throw new Exception("表名未定义");
            }
            if (dTable.PrimaryKey.Length == 0) {
                throw new Exception("主键未定义");
            }

            Write(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
        }

        /// <summary>
        ///  按照数据表的表名称和主键（必须定义）将数据保存到数据库
        /// 如果原记录存在则更新，不存在则插入
        /// </summary>
        /// <param name="dTable">数据集</param>
        /// <param name="tableName">数据表名称</param>
        /// <param name="primaryKey">主键别</param>
        public override void Write(DataTable dTable, string tableName, string primaryKey) {
            // Update-then-insert for each row: the row is first updated by key, and when nothing
            // is affected it is inserted. With key 7 present, the update returns 1 and no insert
            // follows; with key 8 absent, it returns 0 and the row is inserted. Both commands
            // share one transaction, so in Auto mode a failure undoes every row.
            OpenDb();
            OracleTransaction trans = GetTransaction();
            int updateEffectRow = -1;

            try {
                // 准备好用于更新和插入的命令
                OracleCommand insertCommand = GetInsertCommand(dTable, tableName);
                OracleCommand updateCommand = GetUpdateCommand(dTable, tableName, primaryKey);
                insertCommand.Transaction = trans;
                updateCommand.Transaction = trans;

                // 将所有的修改的数据行提交到数据库中
                foreach (DataRow row in dTable.Rows) {
                    updateEffectRow = UpdateDataRow(row, updateCommand, primaryKey);
                    if (updateEffectRow == 0) {
                        InsertDataRow(row, insertCommand);
                    }
                }

                if (_transactionState == TransactionStatus.Auto) {
                    trans.Commit();
                }
            } catch (Exception e) {
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Rollback();
                }
                throw e;
            } finally {
                CloseDb();
            }
        }
        #endregion

        #region Save、SaveNewest、Rewrite

        /// <summary>
        /// 根据DataTable的行状态，写入到数据库表中(必须在DataTable中定义TableName和主键)
        /// </summary>
        /// <param name="dTable">数据表</param>
        public override void Save(DataTable dTable) {
            // Name and key are checked before any connection is opened. Only the first primary key
            // column is used.
            if (String.IsNullOrEmpty(dTable.TableName)) {
                throw new Exception("表名未赋值");
            }
            if (dTable.PrimaryKey.Length == 0) {
                throw new Exception("关键字未赋值");
            }
            Save(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
        }

        /// <summary>
        /// 根据DataTable的行状态(新增、修改、删除)，合并到数据库表中
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        public override void Save(DataTable dTable, string tableName, string primaryKey) {
            // One transaction from GetTransaction covers the whole table; SaveRows does the
            // per-row work.
            OpenDb();
            OracleTransaction trans = GetTransaction();
            try {
                SaveRows(dTable, tableName, primaryKey, trans);
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Commit();
                }
            } catch (Exception e) {
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Rollback();
                }
                throw e;
            } finally {
                CloseDb();
            }
        }

        /// <summary>
        /// 根据DataTable的行状态，在同一事务中写入数据集的所有表
        /// </summary>
        /// <param name="dSet">数据集</param>
        public override void Save(DataSet dSet) {
            // Every table is checked first, so a table without a name or key fails before any
            // connection is opened or any row written.
            foreach (DataTable dTable in dSet.Tables) {
                if (String.IsNullOrEmpty(dTable.TableName)) {
                    throw new Exception("表名未赋值！");
                }
                if (dTable.PrimaryKey.Length == 0) {
                    throw new Exception("至少一个表未指定主键！");
                }
            }
            OpenDb();
            // One transaction spans all tables, which are processed in collection order. In Auto
            // mode a failure in any table also rolls back the tables before it.
            OracleTransaction trans = GetTransaction();
            try {
                foreach (DataTable dTable in dSet.Tables) {
                    SaveRows(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName, trans);
                }
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Commit();
                }
            } catch (Exception e) {
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Rollback();
                }
                throw e;
            } finally {
                CloseDb();
            }
        }

        /// <summary>
        /// 按行状态插入、更新或删除数据行
        /// </summary>
        private void SaveRows(DataTable dTable, string tableName, string primaryKey, OracleTransaction trans) {
            // Commands are built once per table and reused across rows. Added rows are inserted,
            // Modified rows updated by their current key, and Deleted rows deleted by their
            // original key; Unchanged and Detached rows are skipped. Row states are not changed,
            // so a second Save replays the same changes.
            OracleCommand insertCommand = GetInsertCommand(dTable, tableName);
            OracleCommand updateCommand = GetUpdateCommand(dTable, tableName, primaryKey);
            OracleCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
            insertCommand.Transaction = trans;
            updateCommand.Transaction = trans;
            deleteCommand.Transaction = trans;
            foreach (DataRow row in dTable.Rows) {
                switch (row.RowState) {
                    case DataRowState.Added:
                        InsertDataRow(row, insertCommand);
                        break;
                    case DataRowState.Modified:
                        UpdateDataRow(row, updateCommand, primaryKey);
                        break;
                    case DataRowState.Deleted:
                        DeleteDataRow(row, deleteCommand, primaryKey);
                        break;
                }
            }
        }

        /// <summary>
        /// 先按关键字删除当前行，再插入最新的数据行(不使用事务)
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        public override void SaveNewest(DataTable dTable, string tableName, string primaryKey) {
            // Does not call GetTransaction: statements join _trans only when one is already open,
            // because the command builders check IsTrans; otherwise each statement runs on its
            // own. Each row is deleted by key, the current key for an Added row and the original
            // key otherwise, then inserted with its current values. CloseDb runs even on error.
            try {
                OpenDb();
                OracleCommand insertCommand = GetInsertCommand(dTable, tableName);
                OracleCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
                foreach (DataRow row in dTable.Rows) {
                    DeleteDataRow(row, deleteCommand, primaryKey);
                    InsertDataRow(row, insertCommand);
                }
            } finally {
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
        public override void Rewrite(DataTable dTable, string tableName, string keyColumnName, params object[] keyValues) {
            // Auto-close is switched off so the CloseDb calls inside Delete and Append leave the
            // connection open between the two steps. It is restored in finally before the last
            // CloseDb. Delete removes the rows matching any of keyValues, then Append inserts all
            // rows of dTable.
            bool oldvalue = _autoCloseDb;
            try {
                OpenDb();
                _autoCloseDb = false;
                Delete(tableName, keyColumnName, keyValues);
                Append(dTable, tableName);
            } finally {
                _autoCloseDb = oldvalue;
                CloseDb();
            }
        }

        /// <summary>
        /// 逐行按关键字删除后重新插入，使数据库中的行与DataTable一致
        /// </summary>
        /// <param name="dTable">数据表</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        public override void Rewrite(DataTable dTable, string tableName, string primaryKey) {
            // For each row, delete by key and then insert, all inside one transaction from
            // GetTransaction. A row missing from the database is simply inserted, since its delete
            // affects nothing.
            OpenDb();
            OracleTransaction trans = GetTransaction();
            try {
                OracleCommand insertCommand = GetInsertCommand(dTable, tableName);
                OracleCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
                insertCommand.Transaction = trans;
                deleteCommand.Transaction = trans;
                foreach (DataRow row in dTable.Rows) {
                    DeleteDataRow(row, deleteCommand, primaryKey);
                    InsertDataRow(row, insertCommand);
                }
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Commit();
                }
            } catch (Exception e) {
                if (_transactionState == TransactionStatus.Auto) {
                    trans.Rollback();
                }
                throw e;
            } finally {
                CloseDb();
            }
        }

        /// <summary>
        /// 按表名和主键重写数据库表(必须在DataTable中定义TableName和主键)
        /// </summary>
        /// <param name="dTable">数据表</param>
        public override void Rewrite(DataTable dTable) {
            // Only the first primary key column is used.
            if (String.IsNullOrEmpty(dTable.TableName)) {
                throw new Exception("未指定表名");
            }
            if (dTable.PrimaryKey.Length == 0) {
                throw new Exception("未指定主键");
            }
            Rewrite(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
        }
        #endregion

        #region Delete、Update、Insert

        /// <summary>
        /// 从表中根据关键字段删除记录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段名</param>
        /// <param name="keyValue">关键字值</param>
        /// <returns>删除的记录数</returns>
        public override int Delete(string tableName, string primaryKey, params object[] keyValue) {
            // One command serves every key value: its parameter is cleared and added again for
            // each value, and the affected counts are summed. With no key values nothing runs and
            // 0 is returned. The command joins _trans when one exists.
            OpenDb();
            int ret = 0;
            OracleCommand deleteCommand = GetDeleteCommand(tableName, primaryKey);
            foreach (object o in keyValue) {
                deleteCommand.Parameters.Clear();
                deleteCommand.Parameters.AddWithValue(":keyvalue", o);
                ret += deleteCommand.ExecuteNonQuery();
            }
            CloseDb();
            return ret;
        }

        /// <summary>
        /// 将数据行立即更新到数据库
        /// </summary>
        /// <param name="row">数据行</param>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">关键字段</param>
        public override void Update(DataRow row, string tableName, string primaryKey) {
            // The WHERE clause uses the row's current key value, so a row whose key was edited
            // updates the database row carrying the new key.
            OpenDb();
            OracleCommand updateCommand = GetUpdateCommand(row.Table, tableName, primaryKey);
            UpdateDataRow(row, updateCommand, primaryKey);
            CloseDb();
        }

        /// <summary>
        /// 使用参数化命令，插入值
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columns">字段列表</param>
        /// <param name="values">值列表，依次对应 :p0、:p1 等</param>
        /// <returns>插入的记录数</returns>
        public override int Insert(string tableName, string[] columns, object[] values) {
            // Placeholders are :p0, :p1 … per column, and values fills them by index. Columns
            // (NAME, AGE) with values ("A", 3) give insert into T(NAME,AGE) values(:p0,:p1). The
            // command joins _trans if present, and CloseDb runs in finally.
            try {
                OpenDb();
                using (OracleCommand cmd = new OracleCommand()) {
                    if (IsTrans) {
                        cmd.Transaction = _trans;
                    }
                    StringBuilder cols = new StringBuilder();
                    StringBuilder pars = new StringBuilder();
                    for (int i = 0; i < columns.Length; i++) {
                        cols.Append(columns[i]).Append(",");
                        pars.AppendFormat(":p{0},", i);
                    }
                    cmd.CommandText = string.Format("insert into {0}({1}) values({2})", tableName, cols.ToString().TrimEnd(','), pars.ToString().TrimEnd(','));
                    for (int i = 0; i < values.Length; ++i) {
                        cmd.Parameters.AddWithValue(string.Format(":p{0}", i), values[i]);
                    }
                    cmd.Connection = _cn;
                    return cmd.ExecuteNonQuery();
                }
            } finally {
                CloseDb();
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
        public override int Update(string tableName, string[] columns, object[] values, string where) {
            // The where text goes into the statement as written; only the SET values are bound, as
            // :p0, :p1 ….
            try {
                OpenDb();
                using (OracleCommand cmd = GetUpdateCommand(tableName, columns, values, where)) {
                    return cmd.ExecuteNonQuery();
                }
            } finally {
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
        public override int Update(string tableName, string[] columns, object[] values, string primaryKey, params object[] keyValue) {
            // The key parameter is added once with DBNull, and its value is replaced for each key
            // before executing, so the SET parameters stay bound across iterations. Keys 1, 2 and
            // 3, each matching one row, return 3.
            try {
                OpenDb();
                int ret = 0;
                using (OracleCommand cmd = GetUpdateCommand(tableName, columns, values, primaryKey + "=:keyvalue")) {
                    OracleParameter key = cmd.Parameters.AddWithValue(":keyvalue", DBNull.Value);
                    foreach (object o in keyValue) {
                        key.Value = o;
                        ret += cmd.ExecuteNonQuery();
                    }
                }
                return ret;
            } finally {
                CloseDb();
            }
        }
        #endregion

        #region GetTableSchema

        /// <summary>
        /// 返回指定表名的表架构信息
        /// </summary>
        /// <param name="tableName">要返回架构信息的表的名称</param>
        /// <returns>表架构信息</returns>
        public override DataTable GetTableSchema(string tableName) {
            // The Default behavior gives column metadata; CheckTableSchema asks for KeyInfo
            // instead.
            return GetSchemaTable(tableName, CommandBehavior.Default);
        }

        /// <summary>
        /// 返回指定表名的表架构信息
        /// </summary>
        /// <param name="tableName">要返回架构信息的表的名称</param>
        /// <param name="behavior">用于执行数据库命令的方式</param>
        /// <returns>表架构信息</returns>
        public override DataTable GetTableSchema(string tableName, CommandBehavior behavior) {
            return GetSchemaTable(tableName, behavior);
        }

        /// <summary>
        /// 检查数据表的结构，并标记自增列
        /// </summary>
        /// <param name="table">数据表</param>
        /// <param name="tableName">表名</param>
        public override void CheckTableSchema(DataTable table, string tableName) {
            // KeyInfo asks the provider for key and auto-increment details. Columns reported as
            // auto-increment are flagged on table, which makes GetInsertCommand, GetUpdateCommand
            // and the row writers skip them. table must have a column for each such name, or
            // Columns[name] yields null and the assignment fails.
            DataTable schema = GetSchemaTable(tableName, CommandBehavior.KeyInfo);
            foreach (DataRow dr in schema.Rows) {
                if (Convert.ToBoolean(dr["IsAutoIncrement"])) {
                    table.Columns[dr["ColumnName"].ToString()].AutoIncrement = true;
                }
            }
        }
        #endregion

        #region ExecuteTable、ExecuteSchema、ExecuteTables

        /// <summary>
        /// 执行查询数据的数据库命令
        /// </summary>
        /// <param name="sql">命令参数</param>
        /// <returns>结果集</returns>
        public override DataTable ExecuteTable(string sql) {
            // The trimmed text decides the command type. "  SELECT * from t" runs as text.
            // Anything not beginning with "select " is sent as a stored procedure name, including
            // "select" followed by a newline and a WITH query.
            string cmd = sql.Trim();
            if (cmd.StartsWith("select ", StringComparison.CurrentCultureIgnoreCase)) {
                return ExecuteTable(sql, CommandType.Text);
            } else {
                return ExecuteTable(sql, CommandType.StoredProcedure);
            }
        }

        /// <summary>
        /// 执行查询数据的数据库命令
        /// </summary>
        /// <param name="sql">命令参数</param>
        /// <param name="commandType">命令类型，如 StoredProcedure 或 Text</param>
        /// <returns>结果集</returns>
        public override DataTable ExecuteTable(string sql, CommandType commandType) {
            // Filling a DataSet means a command that returns no result set yields an empty
            // DataTable instead of an error. Only the first table is returned.
            OpenDb();

            DataSet ds = new DataSet();
            using (OracleDataAdapter adapter = new OracleDataAdapter(sql, _cn)) {
                adapter.SelectCommand.CommandType = commandType;
                if (IsTrans) {
                    adapter.SelectCommand.Transaction = _trans;
                }
                adapter.Fill(ds);
            }
            CloseDb();
            if (ds.Tables.Count > 0) {
                return ds.Tables[0];
            } else {
                return new DataTable();
            }
        }

        /// <summary>
        /// 执行查询数据的数据库命令,返回数据表DataTable
        /// 使用预置的参数,防止注入式攻击
        /// </summary>
        /// <param name="sql">命令参数,使用 :c0、:c1 等预置参数</param>
        /// <param name="commandType">命令类型，如 StoredProcedure 或 Text</param>
        /// <param name="args">查询的参数列表，依次对应 :c0、:c1 等</param>
        /// <returns>数据查询命令的结果集</returns>
        public override DataTable ExecuteTable(string sql, CommandType commandType, params object[] args) {
            // Parameters are named :c0, :c1 … here, not :p. This overload joins _trans only when
            // EnabledTrans is true, while the others test IsTrans. The table is copied out of the
            // temporary DataSet, where it was filled as tab1.
            DataTable dtable = new DataTable();
            OpenDb();

            using (OracleDataAdapter adapter = new OracleDataAdapter(sql, _cn)) {
                adapter.SelectCommand.CommandType = commandType;
                if (EnabledTrans) {
                    adapter.SelectCommand.Transaction = _trans;
                }
                for (int i = 0; i < args.Length; i++) {
                    adapter.SelectCommand.Parameters.AddWithValue(string.Format(":c{0}", i), args[i]);
                }
                DataSet ds = new DataSet();
                adapter.Fill(ds, "tab1");
                dtable = ds.Tables["tab1"].Copy();
            }
            CloseDb();
            return dtable;
        }

        /// <summary>
        /// 执行查询数据的数据库命令
        /// 返回一个空的数据表(表结构)
        /// </summary>
        /// <param name="sql">数据库查询命令</param>
        /// <returns>返回一个没有数据的DataTable对象(结构)</returns>
        public override DataTable ExecuteSchema(string sql) {
            // Returns columns, types and keys without rows, through FillSchema with
            // SchemaType.Source. A null or empty argument throws. Text beginning with "select "
            // runs as a query; anything else is sent as TableDirect, with the text taken as a
            // table name.
            if (string.IsNullOrEmpty(sql)) {
                throw new Exception("未指定表名或语句");
            }

            DataTable dTable = new DataTable();
            OpenDb();

            using (OracleDataAdapter adapter = new OracleDataAdapter(sql, _cn)) {
                if (sql.Trim().StartsWith("select ", StringComparison.CurrentCultureIgnoreCase)) {
                    adapter.SelectCommand.CommandType = CommandType.Text;
                } else {
                    adapter.SelectCommand.CommandType = CommandType.TableDirect;
                }
                if (IsTrans) {
                    adapter.SelectCommand.Transaction = _trans;
                }
                adapter.FillSchema(dTable, SchemaType.Source);
            }

            CloseDb();
            return dTable;
        }

        /// <summary>
        /// 查询一批DataTable
        /// 表名格式为:tab0,tab1
        /// 由于连接只能打开一次,尽量避免使用 如果支持ado.net批量查询,则不应该使用本方法
        /// 由于存在多次连接操作,会影响效率
        /// </summary>
        /// <param name="sqls">数据库查询命令支持动态的SQL命令或是表名称</param>
        /// <returns>返回DataSet多个数据表:tab0,tab1,</returns>
        public override DataSet ExecuteTables(params string[] sqls) {
            // Each table is named from the count before it is added, giving tab0, tab1 … in
            // statement order. Each adapter works on its own connection from the connection
            // string, apart from _cn and _trans.
            DataSet dset = new DataSet("dset");
            foreach (string sql in sqls) {
                OracleDataAdapter dadapter = new OracleDataAdapter(sql, _connectionString);
                DataTable dtable = new DataTable("tab" + dset.Tables.Count);
                dadapter.Fill(dtable);
                dset.Tables.Add(dtable);
            }
            return dset;
        }
        #endregion

        #region OpenDb/CloseDb、TryConnection、Exists、GetTables

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        private void OpenDb() {
            // The connection string is copied only while the connection is not open, since it
            // cannot be changed on an open connection. A changed _connectionString takes effect at
            // the next open.
            if (_cn.State != ConnectionState.Open) {
                _cn.ConnectionString = _connectionString;
                _cn.Open();
            }
        }

        /// <summary>
        /// 关闭数据连接
        /// </summary>
        private void CloseDb() {
            // Closing is skipped while auto-close is off, which is what keeps the connection open
            // under OpenConnection or BeginTrans.
            if (_autoCloseDb) {
                _cn.Close();
            }
        }

        /// <summary>
        /// 尝试进行数据库连接，是否连接正常
        /// </summary>
        /// <returns>连接正常则为 true </returns>
        public override bool TryConnection() {
            // Any failure to open returns false, and the error text is dropped; TryConnect returns
            // it instead.
            try {
                // 另建连接测试，不影响已打开的连接与事务
                OracleConnection cn = new OracleConnection(_connectionString);
                cn.Open();
                cn.Close();
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// 检查指定的对象是否存在于数据库
        /// 又称为是否为数据表   表名/视图名/SQL命令
        /// </summary>
        /// <param name="name">表名或SQL命令</param>
        /// <returns>对象存在为true</returns>
        public override bool Exists(string name) {
            // Text that begins with "select" (any case, no leading spaces) is run, and the object
            // counts as existing when the first column of its first row is non-null. Any other
            // name is looked up in the tab view, compared exactly as given, so it must match the
            // stored case.
            OpenDb();
            using (OracleCommand cmd = new OracleCommand()) {
                cmd.Connection = _cn;
                if (IsTrans) {
                    cmd.Transaction = _trans;
                }
                if (name.StartsWith("select", StringComparison.CurrentCultureIgnoreCase)) {
                    cmd.CommandText = name;
                } else {
                    cmd.CommandText = "select * from tab where tname=:name";
                    cmd.Parameters.AddWithValue(":name", name);
                }
                object obj = cmd.ExecuteScalar();
                CloseDb();
                if (obj == null || Convert.IsDBNull(obj)) {
                    return false;
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// 获取数据库中的所有表
        /// </summary>
        /// <returns>数据库的表名</returns>
        public override string[] GetTables() {
            // Names come from the tab view, sorted. The query begins with "select ", so
            // ExecuteTable runs it as text.
            DataTable dt = ExecuteTable("select tname from tab order by tname");
            string[] objs = new string[dt.Rows.Count];
            for (int i = 0; i < dt.Rows.Count; i++) {
                objs[i] = dt.Rows[i][0].ToString();
            }
            return objs;
        }
        #endregion

        #region ExecuteNonQuery

        /// <summary>
        ///  执行非查询的数据库命令,提交SQL命令
        /// </summary>
        /// <param name="sql">数据库中执行的命令</param>
        /// <param name="values">数据库命令中的参数（使用 :p0 作为替换符）</param>
        /// <returns>数据库命令执行后，影响的记录行数</returns>
        public override int ExecuteNonQuery(string sql, params object[] values) {
            // Values bind as :p0, :p1 … in order, with the same timeout and transaction handling
            // as the plain overload.
            OpenDb();
            using (OracleCommand cmd = new OracleCommand(sql, _cn)) {
                cmd.CommandTimeout = _cmdTimeout;
                if (IsTrans) {
                    cmd.Transaction = _trans;
                }
                for (int i = 0; i < values.Length; i++) {
                    cmd.Parameters.AddWithValue(string.Format(":p{0}", i), values[i]);
                }
                return cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region Download、Upload、GetMaxID

        /// <summary>
        /// System.Data.OracleClient 不提供数据源枚举器，返回空列表
        /// </summary>
        /// <returns>空数组</returns>
        public override string[] GetDataSources() {
            return new string[0];
        }

        /// <summary>
        /// 下载上传的文件
        /// </summary>
        /// <param name="fileName">文件名称</param>
        /// <returns>指定名称的文件的二进制形式</returns>
        public override byte[] Download(string fileName) {
            // Returns null without touching the database.
            return null;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileStream">文件二进制形式</param>
        /// <param name="fileName">文件名称</param>
        /// <returns>返回出错原因string.empty 表示OK</returns>
        public override string Upload(byte[] fileStream, string fileName) {
            // Returns null, not an error text, without touching the database.
            return null;
        }

        /// <summary>
        /// 获取表的最大值
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="keyField">行编号 多列唯一标志行</param>
        /// <returns>无数据则为1，有数据则加1</returns>
        public override int GetMaxID(string tableName, string keyField) {
            // nvl turns the maximum of an empty table into 0, so an empty table gives 1 and a
            // maximum of 41 gives 42. Table and column names are inserted into the SQL as text.
            string cmd = string.Format("select nvl(max({0}),0)+1 from {1}", keyField, tableName);
            object maxIdValue = ExecuteScalar(cmd);
            return Convert.ToInt32(maxIdValue);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 获取表结构
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="behavior">CommandBehavior</param>
        /// <returns>构架对象</returns>
        private DataTable GetSchemaTable(string tableName, CommandBehavior behavior) {
            // where 1=2 returns no rows, but the reader still carries the column metadata. The
            // behavior passed here replaces the auto-close choice of ExecuteReader(sql,
            // commandType), so in auto-close mode CloseDb is what closes the connection
            // afterwards.
            string cmd = string.Format("select * from {0} where 1=2", tableName);

            OracleDataReader dr = (OracleDataReader)ExecuteReader(cmd, behavior);
            DataTable schemaTable = dr.GetSchemaTable();
            dr.Close();
            CloseDb();

            return schemaTable;
        }

        /// <summary>
        /// 创建插入命令
        /// </summary>
        /// <param name="table">数据表</param>
        /// <param name="tableName">表名</param>
        /// <returns>Insert命令</returns>
        private OracleCommand GetInsertCommand(DataTable table, string tableName) {
            // Columns marked AutoIncrement are left out. Placeholders are :value plus the column
            // index, which InsertDataRow must reproduce: for ID (auto), NAME and AGE the text is
            // insert into T(NAME,AGE) values(:value1,:value2). No parameters are added here; each
            // row supplies its own.
            OracleCommand insertCommand = new OracleCommand();

            StringBuilder sbFields = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();

            string insertCommandString = "insert into {0}({1}) values({2})";
            for (int i = 0; i < table.Columns.Count; i++) {
                if (!table.Columns[i].AutoIncrement) {
                    sbFields.Append(table.Columns[i].ColumnName + ",");
                    sbValues.Append(string.Format(":value{0},", i));
                }
            }

            insertCommandString = string.Format(insertCommandString,
                tableName,
                sbFields.ToString().TrimEnd(new char[] { ',' }),
                sbValues.ToString().TrimEnd(new char[] { ',' }));

            insertCommand.Connection = _cn;
            insertCommand.CommandText = insertCommandString;
            if (IsTrans) {
                insertCommand.Transaction = _trans;
            }

            return insertCommand;
        }

        /// <summary>
        /// 创建一个更新命令
        /// </summary>
        /// <param name="table">表对象</param>
        /// <param name="tableName">SQL命令</param>
        /// <param name="primaryKey">主键别</param>
        /// <returns>Update命令</returns>
        private OracleCommand GetUpdateCommand(DataTable table, string tableName, string primaryKey) {
            // The SET list skips auto-increment columns and the key column, compared
            // case-insensitively; each remaining column gets :c plus its index. For key ID with
            // columns ID, NAME and AGE the text is update T set NAME=:c1,AGE=:c2 where ID=
            // :keyvalue.
            OracleCommand updateCommand = new OracleCommand();
            StringBuilder sbSetCmd = new StringBuilder();
            string updateCommandString = "update {0} set {1} where {2}";
            string columnName, setStr, whereStr;

            for (int i = 0; i < table.Columns.Count; i++) {
                columnName = table.Columns[i].ColumnName;
                if (!table.Columns[i].AutoIncrement && !columnName.Equals(primaryKey, StringComparison.OrdinalIgnoreCase)) {
                    sbSetCmd.Append(string.Format("{0}=:c{1},", columnName, i));
                }
            }
            setStr = sbSetCmd.ToString().TrimEnd(new char[] { ',' });
            whereStr = string.Format("{0}= :keyvalue", primaryKey);

            updateCommandString = string.Format(updateCommandString, tableName, setStr, whereStr);
            updateCommand.CommandText = updateCommandString;
            updateCommand.Connection = _cn;
            if (IsTrans) {
                updateCommand.Transaction = _trans;
            }
            return updateCommand;
        }

        /// <summary>
        /// 向数据库中插入一行数据
        /// </summary>
        /// <param name="row">行对象</param>
        /// <param name="insertCommand">添加命令</param>
        private void InsertDataRow(DataRow row, OracleCommand insertCommand) {
            // Parameters are cleared and rebuilt for every row, with the same column indexes and
            // AutoIncrement skip as GetInsertCommand so the names line up. AddWithValue infers
            // each type from the value, and DBNull is passed through as NULL.
            insertCommand.Parameters.Clear();
            for (int i = 0; i < row.Table.Columns.Count; i++) {
                if (row.Table.Columns[i].AutoIncrement) {
                } else insertCommand.Parameters.AddWithValue(":value" + i.ToString(), Convert.IsDBNull(row[i]) ? System.DBNull.Value : row[i]);
            }

            insertCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// 向数据库中更新一行数据
        /// </summary>
        /// <param name="row">行对象</param>
        /// <param name="updateCommand">修改命令</param>
        /// <param name="primaryKey">主键名称</param>
        /// <returns>int</returns>
        private int UpdateDataRow(DataRow row, OracleCommand updateCommand, string primaryKey) {
            // Binds :c parameters under the same rules GetUpdateCommand used, then the key from
            // the row's current value. Write uses the returned affected count to choose between
            // update and insert.
            updateCommand.Parameters.Clear();

            string columnName;

            for (int i = 0; i < row.Table.Columns.Count; i++) {
                if (row.Table.Columns[i].AutoIncrement) {
                } else {
                    columnName = row.Table.Columns[i].ColumnName;
                    if (!columnName.Equals(primaryKey, StringComparison.OrdinalIgnoreCase)) {
                        updateCommand.Parameters.AddWithValue(":c" + i, Convert.IsDBNull(row[i]) ? System.DBNull.Value : row[i]);
                    }
                }
            }
            updateCommand.Parameters.AddWithValue(":keyvalue", row[primaryKey]);

            return updateCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// 创建一个删除命令
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">主键列</param>
        /// <returns>Delete命令</returns>
        private OracleCommand GetDeleteCommand(string tableName, string primaryKey) {
            // Deletes by a single key column through :keyvalue; callers bind the key value for
            // each row or key.
            OracleCommand deleteCommand = new OracleCommand();
            deleteCommand.CommandText = string.Format("delete from {0} where {1}= :keyvalue", tableName, primaryKey);
            deleteCommand.Connection = _cn;
            if (IsTrans) {
                deleteCommand.Transaction = _trans;
            }
            return deleteCommand;
        }

        /// <summary>
        /// 从数据库中删除一行数据；已删除或已修改的行使用原始的关键字值
        /// </summary>
        /// <param name="row">行对象</param>
        /// <param name="deleteCommand">删除命令</param>
        /// <param name="primaryKey">主键名称</param>
        /// <returns>int</returns>
        private int DeleteDataRow(DataRow row, OracleCommand deleteCommand, string primaryKey) {
            // Added and Detached rows have no original version, so their current key is used.
            // Deleted rows expose only the original version, and Modified or Unchanged rows use
            // the original too, so an edited key still deletes the stored row.
            deleteCommand.Parameters.Clear();
            switch (row.RowState) {
                case DataRowState.Detached:
                case DataRowState.Added:
                    deleteCommand.Parameters.AddWithValue(":keyvalue", row[primaryKey]);
                    break;
                default:
                    deleteCommand.Parameters.AddWithValue(":keyvalue", row[primaryKey, DataRowVersion.Original]);
                    break;
            }
            return deleteCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// 创建按条件更新指定字段的命令，值按 :p0、:p1 等绑定
        /// </summary>
        private OracleCommand GetUpdateCommand(string tableName, string[] columns, object[] values, string where) {
            // values is read at the same index as columns, so it must be at least as long; extra
            // values are ignored. The parameters are attached here, so callers only execute the
            // command or add more parameters such as :keyvalue.
            OracleCommand updateCommand = new OracleCommand();
            StringBuilder sbSetCmd = new StringBuilder();
            for (int i = 0; i < columns.Length; i++) {
                sbSetCmd.AppendFormat("{0}=:p{1},", columns[i], i);
                updateCommand.Parameters.AddWithValue(string.Format(":p{0}", i), values[i]);
            }
            updateCommand.CommandText = string.Format("update {0} set {1} where {2}", tableName, sbSetCmd.ToString().TrimEnd(','), where);
            updateCommand.Connection = _cn;
            if (IsTrans) {
                updateCommand.Transaction = _trans;
            }
            return updateCommand;
        }

        /// <summary>
        /// 获取事务对象
        /// </summary>
        /// <returns>返回事务对象</returns>
        private OracleTransaction GetTransaction() {
            // Auto starts a new ReadCommitted transaction on _cn, so the connection must already
            // be open. It is not stored in _trans, so the caller assigns it to its commands and
            // commits or rolls it back. Enabled returns the shared _trans, which is null if
            // EnabledTrans was set without BeginTrans. Disabled and any other value return null,
            // and commands then run without a transaction.
            switch (_transactionState) {
                // 自动开启事务
                case TransactionStatus.Auto:
                    return _cn.BeginTransaction(IsolationLevel.ReadCommitted);

                // 使用已启动的事务
                case TransactionStatus.Enabled:
                    return _trans;

                // 禁用事务处理
                case TransactionStatus.Disabled:
                    return null;
            }
            return null;
        }
        #endregion

        #region Metadata 元数据
        /// <summary>
        /// 获取数据库中的表/视图列表
        /// </summary>
        /// <returns>返回表/视图列表,结构如（name,type）</returns>
        public override DataTable GetDbObjects() {
            // Runs the base class's query text through ExecuteTable(string), which picks text or
            // procedure from its leading word.
            return ExecuteTable(c_oracle_tables_views);
        }

        /// <summary>
        /// 获取数据库中的表/视图列表,默认只返回表
        /// </summary>
        /// <param name="tables">返回表</param>
        /// <param name="views">返回视图</param>
        /// <param name="procs">返回存储过程</param>
        /// <returns>返回表/视图列表,结构如（name,type）</returns>
        public override DataTable GetDbObjects(bool tables = true, bool views = true, bool procs = false) {
            // The query text comes from GetDbObjectsOracleSQL, according to the three flags.
            return ExecuteTable(GetDbObjectsOracleSQL(tables, views, procs));
        }

        /// <summary>
        /// 获取数据库服务器的时间
        /// </summary>
        /// <returns>返回数据库的日期时间</returns>
        public override DateTime GetDbDate() {
            // Reads sysdate from dual, so the time is the database server's, not the client's.
            string sql = "select sysdate from dual";
            object obj = ExecuteScalar(sql);
            return Convert.ToDateTime(obj);
        }

        /// <summary>
        /// 尝试数据库连接,返回连接测试的结果
        /// </summary>
        /// <returns>ok,OK表示成功,非OK则返回：错误消息文本</returns>
        public override string TryConnect() {
            // Opens and closes the shared connection _cn with the current connection string.
            // Success returns ReturnValue.OK, and any failure returns the exception's message.
            try {
                _cn.ConnectionString = _connectionString;
                _cn.Open();
                _cn.Close();
                return ReturnValue.OK;
            } catch (Exception e) {
                return e.Message;
            }
        }
        #endregion

        /// <summary>
        /// These four hooks act only in Auto mode and leave an Enabled or Disabled transaction
        /// alone. Begin stores the new transaction in _trans, so IsTrans turns true and commands
        /// built afterwards enlist in it; _cn must already be open.
        /// </summary>
        protected override void LocalTransBegin() {
            if (_transactionState == TransactionStatus.Auto) {
                _trans = _cn.BeginTransaction(IsolationLevel.ReadCommitted);
            }
        }

        /// <summary>
        /// Commit does not clear _trans; LocalTransReset does.
        /// </summary>
        protected override void LocalTransCommit() {
            if (_transactionState == TransactionStatus.Auto) {
                _trans.Commit();
            }
        }

        /// <summary>
        /// Rollback also leaves _trans set until LocalTransReset.
        /// </summary>
        protected override void LocalTransRollback() {
            if (_transactionState == TransactionStatus.Auto) {
                _trans.Rollback();
            }
        }

        /// <summary>
        /// Clearing _trans makes IsTrans false again. Without this step, later commands would keep
        /// enlisting in the finished transaction.
        /// </summary>
        protected override void LocalTransReset() {
            if (_transactionState == TransactionStatus.Auto) {
                _trans = null;
            }
        }
    }
}
