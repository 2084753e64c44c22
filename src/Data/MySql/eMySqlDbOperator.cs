/*
 * Implements the eDbOperator data access operations for MySQL through MySql.Data, around one
 * shared connection _cn and one transaction field _trans. Every public operation calls OpenDb,
 * which opens _cn if it is not open, and ends with CloseDb, which closes it only while the
 * inherited _autoCloseDb flag is set. OpenConnection and BeginTrans clear that flag, so the
 * connection stays open across later calls. While _trans is set, commands are enlisted in it.
 * Otherwise Save, Rewrite, Append and Write each start, commit or roll back a transaction of their
 * own. DataTable rows are written through insert, update and delete commands built from the
 * table's columns, with parameter names tied to column ordinals and the key bound as @keyvalue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using MySql.Data.MySqlClient;


namespace altaTec.Data.MySql
{
    /// <summary>
    /// All operations on one instance share the single _cn connection and the single _trans field.
    /// A transaction begun by one caller is therefore picked up by every later command on the same
    /// instance until it is committed or rolled back.
    /// </summary>
    class eMySqlDbOperator : eDbOperator
    {
        /// <summary>
        /// Chains to the main constructor with an empty connection string. _connectionString
        /// therefore has to receive a value before the first call to OpenDb, which copies it into
        /// _cn just before opening.
        /// </summary>
        public eMySqlDbOperator()
            : this(string.Empty)
        { }
        



        #region 构造函数及变量
        /// <summary>
        /// 连接对象
        /// </summary>
        private MySqlConnection _cn = new MySqlConnection();
        /// <summary>
        /// 事务对象
        /// </summary>
        protected MySqlTransaction _trans = null;

        /// <summary>
        /// 构造数据库操作器
        /// </summary>
        /// <param name="connectionString"></param>
        public eMySqlDbOperator(string connectionString)
        {
            // The string is only stored here and no connection is opened. OpenDb assigns it to _cn
            // each time the connection is found closed, so a later change to _connectionString
            // takes effect on the next reopen.
            base._connectionString = connectionString;
            base._dbType = eDatabaseTypes.MySQL;
            // ReadCommitted is the level used by BeginTrans() and by the local transactions in
            // Save, Rewrite and Append. Write ignores this field and starts its local transaction
            // at Serializable.
            base._isolationLevel = IsolationLevel.ReadCommitted;
        }
        #endregion

        #region 重载属性

        /// <summary>
        /// 数据库类型
        /// </summary>
        public override eDatabaseTypes DbType
        {
            // Returns the constant, whatever value _dbType holds.
            get { return eDatabaseTypes.MySQL; }
        }

        /// <summary>
        /// 读取是否处于事务中
        /// </summary>
        public override bool IsTrans
        {
            // True from BeginTrans until CommitTrans or RollbackTrans sets _trans back to null.
            // Each command builder checks this flag when it creates a command and attaches _trans
            // only if it is true.
            get { return this._trans != null; }
        }

        /// <summary>
        /// 启用或禁用事务
        /// </summary>
        public override bool EnabledTrans
        {
            // Reads _trans in the same way as IsTrans. The save methods test this getter to decide
            // whether to reuse _trans or to open and commit their own transaction.
            get
            {
                return this._trans != null;
            }
            // Only records _transactionState and neither starts nor ends a transaction. The getter
            // keeps reporting whether _trans exists, so assigning true does not make Save, Append
            // or Write skip their local transaction.
            set
            {
                this._transactionState = value ? TransactionStatus.Enabled :
                    TransactionStatus.Disabled;
            }
        }
        #endregion

        #region 重载保护方法
        protected override void LocalTransBegin()
        {
            throw new NotImplementedException();
        }
        protected override void LocalTransCommit()
        {
            throw new NotImplementedException();
        }
        protected override void LocalTransRollback()
        {
            throw new NotImplementedException();
        }
        protected override void LocalTransReset()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region 重载公共方法
        /// <summary>
        /// 打开连接
        /// </summary>
        public override void OpenConnection()
        {
            // Clearing _autoCloseDb keeps the connection open across later calls, since CloseDb
            // only closes when this flag is set. Nothing sets it back to true.
            this._autoCloseDb = false;
            this.OpenDb();
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public override void CloseConnection()
        {
            // Closes _cn if it is not already closed and leaves _autoCloseDb as it is. A later
            // operation reopens the connection through OpenDb and, with the flag still cleared,
            // keeps it open again.
            if (this._cn.State != ConnectionState.Closed)
            {
                this._cn.Close();
            }
        }
        /// <summary>
        /// 启用事务
        /// </summary>
        public override void BeginTrans()
        {
            // OpenConnection clears auto-close before the transaction starts. The CloseDb at the
            // end of each enlisted command then leaves the transaction's connection open.
            this.OpenConnection();
            // The parameterless overload uses the operator's isolation level (ReadCommitted). Pass
            // an explicit level through the other overload to control isolation.
            this._trans = this._cn.BeginTransaction(this._isolationLevel);
        }
        public override void BeginTrans(System.Data.IsolationLevel level)
        {
            this.OpenConnection();
            // Same as the parameterless overload, except that the caller chooses the isolation
            // level instead of _isolationLevel.
            this._trans = this._cn.BeginTransaction(level);
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public override void CommitTrans()
        {
            // Needs an earlier BeginTrans: with _trans null this call throws a
            // NullReferenceException. After a commit the connection is closed and _trans is
            // cleared, so IsTrans and EnabledTrans read false again.
            this._trans.Commit();
            this.CloseConnection();
            this._trans = null;
        }

        /// <summary>
        /// 回滚事务
        /// </summary>
        public override void RollbackTrans()
        {
            // Unlike CommitTrans, this does not close the connection, and _autoCloseDb stays
            // cleared. _cn remains open for later calls after the rollback.
            this._trans.Rollback();
            this._trans = null;
        }

        /// <summary>
        /// 执行命令行影响行数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override int ExecuteNonQuery(string sql)
        {
            // Opens the shared connection if needed, runs the text, then lets CloseDb decide
            // whether to close. Enlisting in _trans when IsTrans is true keeps the statement
            // inside the caller's transaction.
            this.OpenDb();
            using (MySqlCommand cmd = new MySqlCommand(sql, this._cn))
            {
                cmd.CommandTimeout = this._cmdTimeout;
                if (this.IsTrans)
                {
                    cmd.Transaction = this._trans;
                }
                // The provider's count of rows affected is returned after CloseDb has run.
                int ret = cmd.ExecuteNonQuery();
                this.CloseDb();
                return ret;
            }
        }

        /// <summary>
        /// 以SQL语句方式执行数据库命令
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql)
        {
            // Runs as plain text. The CommandBehavior is chosen by the (sql, commandType) overload
            // from the auto-close flag.
            return this.ExecuteReader(sql, CommandType.Text);
        }

        /// <summary>
        /// 以SQL语句方式执行数据库命令
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql, CommandBehavior behavior)
        {
            // Runs as plain text with the caller's behavior, which replaces the auto-close choice
            // made by the other overloads.
            return this.ExecuteReader(sql, CommandType.Text, behavior);
        }

        /// <summary>
        /// 按照执行类型执行命令
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="commandType"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql, CommandType commandType, System.Data.CommandBehavior behavior)
        {
            // The reader is returned open and CloseDb is not called here, so the connection stays
            // open until the reader is closed. Whether it closes then depends on the behavior
            // argument.
            this.OpenDb();
            using (MySqlCommand cmd = new MySqlCommand(sql))
            {
                cmd.CommandType = commandType;
                if (this.IsTrans)
                {
                    cmd.Transaction = this._trans;
                }

                cmd.Connection = this._cn;
                return cmd.ExecuteReader(behavior);
            }
        }

        /// <summary>
        /// 按照执行类型执行命令
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="commandType"></param>
        /// <returns></returns>
        public override DbDataReader ExecuteReader(string sql, CommandType commandType)
        {
            // With auto-close on, CommandBehavior.CloseConnection closes _cn when the caller
            // closes the reader. Otherwise Default leaves _cn open for the transaction or for
            // later calls.
            return this.ExecuteReader(sql, commandType, this._autoCloseDb ?
                    CommandBehavior.CloseConnection : CommandBehavior.Default);
        }

        /// <summary>
        /// 传统SQL语句方式执行标量参数没参数的命令
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override object ExecuteScalar(string sql)
        {
            // ExecuteScalar returns the first column of the first row, or null when the query
            // yields no rows. The value is read before CloseDb runs.
            this.OpenDb();
            using (MySqlCommand cmd = new MySqlCommand(sql, this._cn))
            {
                if (this.IsTrans)
                {
                    cmd.Transaction = this._trans;
                }
                object ret = cmd.ExecuteScalar();
                this.CloseDb();
                return ret;
            }
        }

        /// <summary>
        /// 传统SQL语句方式执行带参数的标量命令
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override object ExecuteScalar(string sql, params object[] args)
        {
            // Positional arguments become named parameters. For example, ExecuteScalar("select
            // count(*) from t where a=@p0 and b=@p1", 5, "x") binds @p0=5 and @p1="x".
            this.OpenDb();
            using (MySqlCommand cmd = new MySqlCommand(sql, this._cn))
            {
                if (this.IsTrans)
                {
                    cmd.Transaction = this._trans;

                }
                for (int i = 0; i < args.Length; i++)
                {
                    cmd.Parameters.AddWithValue(string.Format("@p{0}", i), args[i]);
                }
                object ret = cmd.ExecuteScalar();
                this.CloseDb();
                return ret;
            }

        }
        /// <summary>
        /// 内存中的表存至数据库
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey">主关键字</param>
        public override void Save(DataTable dTable, string tableName, string primaryKey)
        {
            // With an active _trans, the rows join it and nothing is committed here. Otherwise a
            // local transaction at _isolationLevel is committed after all rows, or rolled back on
            // the first exception, so the table is written as a whole or not at all.
            this.OpenDb();
            MySqlTransaction trans = this.EnabledTrans ? this._trans :
                   this._cn.BeginTransaction(this._isolationLevel);
            try
            {
                this.SaveRows(dTable, tableName, primaryKey, trans);
                if (!this.EnabledTrans)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!this.EnabledTrans)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                // Runs on success and on failure alike. It closes _cn only when auto-close is on,
                // so a connection opened by BeginTrans survives.
                this.CloseDb();
            }
        }

        /// <summary>
        /// 按行状态插入、更新或删除数据行；未修改的行不写入
        /// </summary>
        private void SaveRows(DataTable dTable, string tableName, string primaryKey, MySqlTransaction trans)
        {
            // Each command is built once and reused for every row. The row helpers clear and
            // rebind parameters on each call. Transaction is set again here because the builders
            // attach only _trans.
            MySqlCommand insertCommand = this.GetInsertCommand(dTable, tableName);
            MySqlCommand updateCommand = this.GetUpdateCommand(dTable, tableName, primaryKey);
            MySqlCommand deleteCommand = this.GetDeleteCommand(tableName, primaryKey);
            insertCommand.Transaction = trans;
            updateCommand.Transaction = trans;
            deleteCommand.Transaction = trans;
            foreach (DataRow row in dTable.Rows)
            {
                // Unchanged and Detached rows are skipped. Row states are not accepted afterwards,
                // so after Save returns the rows still read Added, Modified or Deleted.
                switch (row.RowState)
                {
                    case DataRowState.Added:
                        this.InsertDataRow(row, insertCommand);
                        break;
                    case DataRowState.Modified:
                        this.UpdateDataRow(row, updateCommand, primaryKey);
                        break;
                    case DataRowState.Deleted:
                        this.DeleteDataRow(row, deleteCommand, primaryKey);
                        break;
                }
            }
        }

        public override void Save(DataTable dTable)
        {
            // Only the first primary key column is used as the key. With a key of {A, B}, A
            // becomes @keyvalue and B is updated like an ordinary column.
            if (string.IsNullOrEmpty(dTable.TableName))
            {
                throw new Exception("表名未赋值");
            }
            else if (dTable.PrimaryKey.Length == 0)
            {
                throw new Exception("关键字未赋值");
            }

            this.Save(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
        }

        /// <summary>
        /// 数据集中的各表在同一事务中按行状态存至数据库
        /// </summary>
        /// <param name="dSet"></param>
        public override void Save(DataSet dSet)
        {
            // Every table is checked before the connection opens, so one unnamed or keyless table
            // throws before any row is written.
            foreach (DataTable dTable in dSet.Tables)
            {
                if (string.IsNullOrEmpty(dTable.TableName))
                {
                    throw new Exception("表名未赋值！");
                }
                else if (dTable.PrimaryKey.Length == 0)
                {
                    throw new Exception("至少一个表未指定主键！");
                }
            }

            this.OpenDb();
            // One transaction covers all tables, which are written in the order of dSet.Tables. A
            // failure in any table rolls back the earlier ones, unless the caller's _trans is in
            // use.
            MySqlTransaction trans = this.EnabledTrans ? this._trans :
                   this._cn.BeginTransaction(this._isolationLevel);
            try
            {
                foreach (DataTable dTable in dSet.Tables)
                {
                    this.SaveRows(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName, trans);
                }
                if (!this.EnabledTrans)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!this.EnabledTrans)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                this.CloseDb();
            }
        }

        /// <summary>
        /// 逐行先按关键字删除再插入最新的数据行，不使用事务
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public override void SaveNewest(DataTable dTable, string tableName, string primaryKey)
        {
            // Every row, whatever its state, is deleted by key and then inserted, so the stored
            // rows end with the in-memory values. No local transaction is started. Outside
            // BeginTrans each statement stands alone, and a failure partway leaves the earlier
            // rows already rewritten.
            try
            {
                this.OpenDb();
                MySqlCommand insertCommand = this.GetInsertCommand(dTable, tableName);
                MySqlCommand deleteCommand = this.GetDeleteCommand(tableName, primaryKey);
                foreach (DataRow row in dTable.Rows)
                {
                    this.DeleteDataRow(row, deleteCommand, primaryKey);
                    this.InsertDataRow(row, insertCommand);
                }
            }
            finally
            {
                this.CloseDb();
            }
        }

        /// <summary>
        /// 删除指定关键字的记录后，追加写入数据表
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="keyColumnName"></param>
        /// <param name="keyValues"></param>
        public override void Rewrite(DataTable dTable, string tableName, string keyColumnName, params object[] keyValues)
        {
            // The caller's auto-close setting is saved so that the finally block can restore it.
            bool oldValue = this._autoCloseDb;
            try
            {
                // Opening first means the OpenDb calls inside Delete and Append find the
                // connection already open.
                this.OpenDb();
                // Delete and Append share the open connection.
                this._autoCloseDb = false;
                // Delete commits each key on its own unless a transaction is active, and Append
                // uses its own local transaction. Outside BeginTrans, a failing Append does not
                // bring back the deleted rows.
                this.Delete(tableName, keyColumnName, keyValues);
                this.Append(dTable, tableName);
            }
            finally
            {
                // The flag is restored before CloseDb, so the connection closes only if the caller
                // had auto-close on.
                this._autoCloseDb = oldValue;
                this.CloseDb();
            }
        }

        /// <summary>
        /// 重写数据库表
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public override void Rewrite(DataTable dTable, string tableName, string primaryKey)
        {
            // Each row is deleted by its key and re-inserted inside one transaction. A failure in
            // any row undoes all the rows when the transaction is local.
            this.OpenDb();
            MySqlTransaction trans = this.EnabledTrans ? this._trans :
                   this._cn.BeginTransaction(this._isolationLevel);
            try
            {
                MySqlCommand insertCommand = this.GetInsertCommand(dTable, tableName);
                MySqlCommand deleteCommand = this.GetDeleteCommand(tableName, primaryKey);
                insertCommand.Transaction = trans;
                deleteCommand.Transaction = trans;
                foreach (DataRow row in dTable.Rows)
                {
                    this.DeleteDataRow(row, deleteCommand, primaryKey);
                    this.InsertDataRow(row, insertCommand);
                }
                if (!this.EnabledTrans)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!this.EnabledTrans)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                this.CloseDb();
            }
        }

        /// <summary>
        /// As with Save, only the first primary key column is passed on as the key.
        /// </summary>
        public override void Rewrite(DataTable dTable)
        {
            if (string.IsNullOrEmpty(dTable.TableName))
            {
                throw new Exception("未指定表名");
            }
            else if (dTable.PrimaryKey.Length == 0)
            {
                throw new Exception("未指定主键");
            }
            this.Rewrite(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
        }

        /// <summary>
        /// 追加模式写入
        /// </summary>
        /// <param name="dTable">内存表</param>
        /// <param name="tableName">数据库表</param>
        public override void Append(DataTable dTable, string tableName)
        {
            // Inserts every row, whatever its RowState, inside _trans or a local transaction at
            // _isolationLevel. Rows are not checked for existing keys, so a key already in the
            // table makes the insert fail and rolls back the local transaction.
            this.OpenDb();
            
            //判断是否启用事务
            MySqlTransaction trans = this.EnabledTrans ? this._trans :
                   this._cn.BeginTransaction(this._isolationLevel);

            try
            {
                MySqlCommand insertCommand = this.GetInsertCommand(dTable, tableName);
                // Set explicitly because GetInsertCommand attaches only _trans and knows nothing
                // of the local transaction.
                insertCommand.Transaction = trans;
                foreach (DataRow row in dTable.Rows)
                {
                    this.InsertDataRow(row, insertCommand);//内存表写入数据库表
                }

                if (!this.EnabledTrans)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!this.EnabledTrans)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                this.CloseDb();
            }
        }
        
        /// <summary>
        /// 追加模式写入
        /// </summary>
        /// <param name="dTable">内存表</param>
        public override void Append(DataTable dTable)
        {
            // There is no check for an empty TableName here, unlike in Save and Write. An unnamed
            // table produces an insert statement without a table name.
            this.Append(dTable, dTable.TableName);
        }

        public override void BulkCopy(DataTable dTable, string tableName)
        {
            // Both BulkCopy overloads always throw for this provider.
            throw new System.Exception("此方法仅支持SQL Server数据库");
        }

        public override void BulkCopy(DataTable dTalbe)
        {
            throw new System.Exception("此方法仅支持SQL Server数据库");
        }

        /// <summary>
        /// 写入模式
        /// </summary>
        /// <param name="dTable"></param>
        public override void Write(DataTable dTable)
        {
            // Only the first primary key column is used as the existence test in the overload
            // below.
            if (string.IsNullOrEmpty(dTable.TableName))
            {
                throw new Exception("表名未定义");
            }
            else if (dTable.PrimaryKey.Length == 0)
            {
                throw new Exception("主键未定义");
            }

            this.Write(dTable, dTable.TableName, dTable.PrimaryKey[0].ColumnName);
        }

        /// <summary>
        /// 写入模式
        /// </summary>
        /// <param name="dTable"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public override void Write(DataTable dTable, string tableName,string primaryKey)
        {
            this.OpenDb();
            //判断是否启用事务
            MySqlTransaction trans = this.EnabledTrans ? this._trans :
                   this._cn.BeginTransaction(IsolationLevel.Serializable);

            try
            {
                MySqlCommand insertCommand = this.GetInsertCommand(dTable, tableName);
                MySqlCommand updateCommand = this.GetUpdateCommand(dTable, tableName, primaryKey);
                insertCommand.Transaction = trans;
                updateCommand.Transaction = trans;

                // One command is reused for the existence check of every row. Its parameters are
                // cleared before each row is bound.
                MySqlCommand command = new MySqlCommand();
                command.Transaction = trans;
                command.Connection = this._cn;

                foreach (DataRow row in dTable.Rows)
                {
                    //判断关键字值的存在性
                    string sql = string.Format("select count(*) from {0} where {1}=@keyvalue",
                        tableName, primaryKey);
                    
                    // A count of 0 inserts the row and anything else updates it. For example, a
                    // row whose key 7 is already stored counts 1 and goes to UpdateDataRow.
                    // RowState is ignored, so Unchanged rows are written too.
                    command.CommandText = sql;
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@keyvalue", row[primaryKey]);
                    object result = command.ExecuteScalar();
                    if (System.Convert.ToInt16(result) == 0)
                    {
                        this.InsertDataRow(row, insertCommand);
                    }
                    else
                    {
                        this.UpdateDataRow(row, updateCommand, primaryKey);
                    }
                }

                if (!this.EnabledTrans)
                {
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                if (!this.EnabledTrans)
                {
                    trans.Rollback();
                }
                throw ex;
            }
            finally
            {
                this.CloseDb();
            }
        }

        /// <summary>
        /// 按关键字值删除记录
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        /// <param name="keyValue"></param>
        /// <returns>删除的记录数</returns>
        public override int Delete(string tableName, string primaryKey, params object[] keyValue)
        {
            // Each key value runs as its own delete, and the counts are summed. For keys 3, 4 and
            // 99 where 99 is absent, the result is 1+1+0 = 2. An empty keyValue runs nothing and
            // returns 0.
            this.OpenDb();
            int ret = 0;
            // The command joins _trans only when a transaction is active. Otherwise each delete
            // commits on its own.
            MySqlCommand deleteCommand = this.GetDeleteCommand(tableName, primaryKey);
            foreach (object o in keyValue)
            {
                deleteCommand.Parameters.Clear();
                deleteCommand.Parameters.AddWithValue("@keyvalue", o);
                ret += deleteCommand.ExecuteNonQuery();
            }
            this.CloseDb();
            return ret;
        }

        /// <summary>
        /// 将数据行立即更新到数据库
        /// </summary>
        /// <param name="row"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        public override void Update(DataRow row, string tableName, string primaryKey)
        {
            // UpdateDataRow binds the row's current key value. If the key was changed from 5 to 6
            // in memory, the update looks for 6, not for the stored 5.
            this.OpenDb();
            MySqlCommand updateCommand = this.GetUpdateCommand(row.Table, tableName, primaryKey);
            this.UpdateDataRow(row, updateCommand, primaryKey);
            this.CloseDb();
        }

        /// <summary>
        /// 获取表模式
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override DataTable GetTableSchema(string tableName)
        {
            // Without KeyInfo, columns such as IsAutoIncrement and IsKey in the returned schema
            // may not be filled in.
            return this.GetSchemaTable(tableName, CommandBehavior.Default);
        }

        /// <summary>
        /// 获取表模式
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        public override DataTable GetTableSchema(string tableName, CommandBehavior behavior)
        {
            return this.GetSchemaTable(tableName, behavior);
        }

        /// <summary>
        /// 检查表结构
        /// </summary>
        /// <param name="table"></param>
        /// <param name="tableName"></param>
        public override void CheckTableSchema(DataTable table, string tableName)
        {
            // Auto-increment columns are flagged so the insert and update commands skip them.
            DataTable schema = this.GetSchemaTable(tableName, CommandBehavior.KeyInfo);
            // KeyInfo is requested so that IsAutoIncrement is reported. Every database column must
            // also exist in table, otherwise Columns[name] returns null and setting AutoIncrement
            // throws.
            foreach (DataRow dr in schema.Rows)
            {
                if (Convert.ToBoolean(dr["IsAutoIncrement"]))
                {
                    table.Columns[dr["ColumnName"].ToString()].AutoIncrement = true;
                }
            }
        }

        /// <summary>
        /// 执行过程影响行数(默认带输入,输出参数)
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override int ExecuteProcedure(string procedureName, params object[] args)
        {
            // Runs the procedure with its arguments bound by position. A procedure whose
            // parameters are named otherwise than @p0, @p1 and so on will not match them.
            this.OpenDb();
            MySqlCommand cmd = this._cn.CreateCommand();
            if (this.IsTrans)
            {
                cmd.Transaction = this._trans;
            }
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = procedureName;
            for (int i = 0; i < args.Length; i++)
            {
                // Bound by position as @p0, @p1 and so on, so the procedure declares those names.
                cmd.Parameters.AddWithValue(string.Format("@p{0}", i), args[i]);
            }
            // Returns the affected-row count as the provider reports it for the procedure call.
            int ret = cmd.ExecuteNonQuery();
            this.CloseDb();
            return ret;
        }

        /// <summary>
        /// 执行过程返回表,并且带返回参数
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public override DataTable ExecuteProcedureTable(string procedureName, params object[] args)
        {
            DataTable dt = new DataTable();
            this.OpenDb();
            // The procedure's parameter names are read from the catalog in declaration order, so
            // the arguments bind by position.
            string sql = "select parameter_name from information_schema.parameters where specific_schema=database() and specific_name=@procName and ordinal_position>0 order by ordinal_position";
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, this._cn))
            {
                if (this.IsTrans)
                {
                    adapter.SelectCommand.Transaction = this._trans;
                }
                IList<string> paramNames = new List<string>();
                // The catalog lookup is done only when there are arguments. With none, the
                // procedure runs without parameters.
                if (args.Length != 0)
                {
                    DataTable dTemp = new DataTable();
                    adapter.SelectCommand.Parameters.AddWithValue("@procName", procedureName);
                    adapter.Fill(dTemp);
                    foreach (DataRow dr in dTemp.Rows)
                    {
                        paramNames.Add(Convert.ToString(dr[0]));
                    }
                }
                // The same adapter is reused for the procedure call, so the @procName parameter
                // has to be cleared first.
                adapter.SelectCommand.Parameters.Clear();
                adapter.SelectCommand.CommandText = procedureName;
                adapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                // Binds only as many pairs as both lists allow. If the procedure declares (a, b,
                // c) and args is (1, 2), then @a=1 and @b=2 and c is left unbound. Arguments
                // beyond the declared parameters are dropped.
                for (int i = 0; i < paramNames.Count && i < args.Length; i++)
                {
                    adapter.SelectCommand.Parameters.AddWithValue("@" + paramNames[i], args[i]);
                }
                DataSet ds = new DataSet();
                // Only the table filled as _tab1 is returned. Copy gives a table that no longer
                // belongs to ds.
                adapter.Fill(ds, "_tab1");
                dt = ds.Tables["_tab1"].Copy();
            }
            this.CloseDb();
            return dt;
        }

        /// <summary>
        /// 获取数据集
        /// </summary>
        /// <param name="sqls"></param>
        /// <returns></returns>
        public override DataSet Query(params string[] sqls)
        {
            // One table is added per statement, in the order given, so Tables[0] holds the result
            // of sqls[0]. The table is added before Fill, so a query with no rows still yields an
            // empty table.
            DataSet data = new DataSet();
            foreach (string sql in sqls)
            {
                // Each adapter opens its own connection, outside any open transaction.
                DataTable table = data.Tables.Add();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, this._connectionString);
                adapter.Fill(table);
            }
            return data;
        }

        public override DataTable ExecuteTable(string sql)
        {
            // The trimmed text runs as SQL only if it starts with "select " including the space,
            // in any case. Anything else is run as a stored procedure: "show tables", or "select"
            // followed by a line break, would be treated as a procedure name.
            string command = sql.Trim();

            if (command.StartsWith("select ",StringComparison.CurrentCultureIgnoreCase))
            {
                return this.ExecuteTable(sql, CommandType.Text);
            }
            else
            {
                return this.ExecuteTable(sql, CommandType.StoredProcedure);
            }
        }

        public override DataTable ExecuteTable(string sql, CommandType commandType)
        {
            // Returns the first result set, or an empty table when the command yields none, so
            // callers never receive null.
            this.OpenDb();
            DataSet dSet = new DataSet();


            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, this._cn))
            {
                adapter.SelectCommand.CommandType = commandType;
                if (this.IsTrans)
                {
                    adapter.SelectCommand.Transaction = this._trans;
                }
                adapter.Fill(dSet);
            }
            this.CloseDb();

            if (dSet.Tables.Count > 0)
            {
                return dSet.Tables[0];
            }
            else
            {
                return new DataTable();
            }

        }

        public override DataTable ExecuteTable(string sql, CommandType commandType, params object[] args)
        {
            //参数不支持命名

            DataTable dt = new DataTable();
            this.OpenDb();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, this._cn))
            {
                adapter.SelectCommand.CommandType = commandType;
                // EnabledTrans reads _trans just as IsTrans does, so the command joins the active
                // transaction in the same way as the other methods.
                if (this.EnabledTrans)
                {
                    adapter.SelectCommand.Transaction = this._trans;
                }

                for (int i = 0; i < args.Length; i++)
                {
                    // Arguments are named @c0, @c1 and so on by position, so the SQL must use
                    // those names.
                    adapter.SelectCommand.Parameters.AddWithValue(string.Format("@c{0}", i),args[i]);
                }

                DataSet dSet = new DataSet();
                // The copy no longer belongs to dSet. Only the first result set, filled as tab1,
                // is returned.
                adapter.Fill(dSet, "tab1");
                dt = dSet.Tables["tab1"].Copy();
            }
            this.CloseDb();
            return dt;
        }

        public override DataTable ExecuteSchema(string sql)
        {
            // A null or empty argument throws before any connection is opened.
            if (string.IsNullOrEmpty(sql))
            {
                throw new Exception("未指定表名或语句");
            }

            DataTable dt = new DataTable();
            this.OpenDb();
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, this._cn))
            {
                // Text starting with "select " runs as a query. Anything else is sent as
                // TableDirect, with the text taken as a table name. FillSchema fills columns and
                // key information into dt but no rows.
                if (sql.Trim().StartsWith("select ", StringComparison.CurrentCultureIgnoreCase))
                {
                    adapter.SelectCommand.CommandType = CommandType.Text;
                }
                else
                {
                    adapter.SelectCommand.CommandType = CommandType.TableDirect;
                }

                if (this.IsTrans)
                {
                    adapter.SelectCommand.Transaction = this._trans;
                }

                adapter.FillSchema(dt, SchemaType.Source);
            }
            this.CloseDb();
            return dt;
        }

        /// <summary>
        /// 获取多张命令表
        /// </summary>
        /// <param name="sqls"></param>
        /// <returns></returns>
        public override DataSet ExecuteTables(params string[] sqls)
        {
            // Each adapter gets the connection string rather than _cn, so it opens and closes a
            // connection of its own, outside any transaction on this instance.
            DataSet dSet = new DataSet();

            foreach (string sql in sqls)
            {
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, this._connectionString);
                adapter.Fill(dSet);
            }
            return dSet;
        }

        /// <summary>
        /// 打开连接
        /// </summary>
        private void OpenDb()
        {
            // The connection string is assigned only when the connection is not open, because it
            // is copied just before Open.
            if (this._cn.State != System.Data.ConnectionState.Open)
            {
                this._cn.ConnectionString = this._connectionString;
                this._cn.Open();
            }

        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        private void CloseDb()
        {
            // When auto-close is off, for example after OpenConnection or BeginTrans, the
            // connection stays open for the next call or until CloseConnection.
            if (this._autoCloseDb)
            {
                this._cn.Close();
            }
        }
        #endregion

        /// <summary>
        /// 尝试连接
        /// </summary>
        /// <returns>连接成功返回true,失败返回false</returns>
        public override bool TryConnection()
        {
            // Any exception, from a bad connection string to an unreachable server, is turned into
            // false.
            try
            {
                // A connection of its own, so that _cn and its transaction stay as they are.
                MySqlConnection cn = new MySqlConnection(this._connectionString);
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
        /// 判断是否存在
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override bool Exists(string name)
        {
            this.OpenDb();
            using (MySqlCommand cmd = new MySqlCommand())
            {
                cmd.Connection = this._cn;
                // Text starting with "select" runs as is. The result is false when the query
                // returns no row (null) or the first column of the first row is DBNull.
                if (name.StartsWith("select", StringComparison.CurrentCultureIgnoreCase))
                {
                    cmd.CommandText = name;
                }
                else
                {
                    // Otherwise name is looked up as a table or view of the current database
                    // through a parameter. For example, Exists("orders") is true when such an
                    // object exists.
                    cmd.CommandText = "select table_name from information_schema.tables where table_schema=database() and table_name=@name";
                    cmd.Parameters.AddWithValue("@name", name);
                }

                object rt = cmd.ExecuteScalar();
                this.CloseDb();
                if (rt == null || Convert.IsDBNull(rt))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 获取各表的名称
        /// </summary>
        /// <returns></returns>
        public override string[] GetTables()
        {
            // Lists base tables only, so views are excluded, sorted by name. The text starts with
            // "select ", so ExecuteTable runs it as SQL.
            DataTable dtb = this.ExecuteTable("select table_name from information_schema.tables where table_schema=database() and table_type='BASE TABLE' order by table_name");
            string[] tables = new string[dtb.Rows.Count];
            for (int i = 0; i < dtb.Rows.Count; i++)
            {
                tables[i] = dtb.Rows[i][0].ToString();
            }
            return tables;
        }

        /// <summary>
        /// 使用参数化命令插入一行，值依次绑定为 @p0、@p1 等
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <param name="values"></param>
        /// <returns>插入的记录数</returns>
        public override int Insert(string tableName, string[] columns, object[] values)
        {
            // Columns map to @p0..@p(n-1) by index. For example, columns {id, name} with values
            // {1, "a"} give "insert into t(id,name) values(@p0,@p1)". A values array shorter than
            // columns leaves placeholders unbound.
            try
            {
                this.OpenDb();
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    if (this.IsTrans)
                    {
                        cmd.Transaction = this._trans;
                    }
                    StringBuilder fields = new StringBuilder();
                    StringBuilder pars = new StringBuilder();
                    for (int i = 0; i < columns.Length; i++)
                    {
                        fields.Append(columns[i]).Append(",");
                        pars.AppendFormat("@p{0},", i);
                    }
                    cmd.CommandText = string.Format("insert into {0}({1}) values({2})", tableName,
                        fields.ToString().TrimEnd(','), pars.ToString().TrimEnd(','));
                    for (int i = 0; i < values.Length; i++)
                    {
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", i), values[i]);
                    }
                    cmd.Connection = this._cn;
                    return cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseDb();
            }
        }

        /// <summary>
        /// 使用参数化命令，按条件更新指定字段的值
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <param name="values"></param>
        /// <param name="where"></param>
        /// <returns>受影响的记录数</returns>
        public override int Update(string tableName, string[] columns, object[] values, string where)
        {
            // The where text is inserted as given, and only the column values are parameters. The
            // command enlists in _trans when one is active.
            try
            {
                this.OpenDb();
                using (MySqlCommand cmd = this.GetUpdateCommand(tableName, columns, values, where))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                this.CloseDb();
            }
        }

        /// <summary>
        /// 使用参数化命令，按关键字值逐条更新指定字段的值
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columns"></param>
        /// <param name="values"></param>
        /// <param name="primaryKey"></param>
        /// <param name="keyValue"></param>
        /// <returns>受影响的记录数</returns>
        public override int Update(string tableName, string[] columns, object[] values, string primaryKey, params object[] keyValue)
        {
            try
            {
                this.OpenDb();
                int ret = 0;
                // One command serves every key: the where clause is key=@keyvalue, and only that
                // parameter's value changes between runs. Keys 1 and 2 give two updates, and their
                // counts are summed.
                using (MySqlCommand cmd = this.GetUpdateCommand(tableName, columns, values, primaryKey + "=@keyvalue"))
                {
                    // The parameter is created once with DBNull so that the loop only swaps its
                    // value. With no key values nothing runs and 0 is returned.
                    MySqlParameter key = cmd.Parameters.AddWithValue("@keyvalue", DBNull.Value);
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
                this.CloseDb();
            }
        }

        /// <summary>
        /// 执行带参数的命令
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public override int ExecuteNonQuery(string sql, params object[] values)
        {
            // Same flow as ExecuteNonQuery(string), with positional parameter values added.
            OpenDb();
            using (MySqlCommand cmd = new MySqlCommand(sql, _cn))
            {
                cmd.CommandTimeout = this._cmdTimeout;
                if (IsTrans)
                {
                    cmd.Transaction = _trans;
                }

                //设置参数
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameters are named @p0, @p1 and so on, as in ExecuteScalar.
                    cmd.Parameters.AddWithValue(string.Format("@p{0}", i), values[i]);
                }
                int ret = cmd.ExecuteNonQuery();
                CloseDb();
                return ret;
            }
        }

        /// <summary>
        /// 获取数据源清单
        /// </summary>
        /// <returns></returns>
        public override string[] GetDataSources()
        {
            // MySql.Data offers no data source enumerator.
            return new string[0];
        }

        /// <summary>
        /// 据库文件下载到本地
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override byte[] Download(string fileName)
        {
            return null;
        }

        /// <summary>
        /// 文件上传至数据库
        /// </summary>
        /// <param name="fileStream"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override string Upload(byte[] fileStream, string fileName)
        {

            return null;
        }

        /// <summary>
        /// 获取数列中最大值
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="keyField"></param>
        /// <returns></returns>
        public override int GetMaxID(string tableName, string keyField)
        {
            string sql = string.Format("select nvl(max({0}),0)+1 from {1}", keyField, tableName);

            object result = this.ExecuteScalar(sql);

            return System.Convert.ToInt32(result);
        }

        /// <summary>
        /// 获取表模式
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="behavior"></param>
        /// <returns></returns>
        private DataTable GetSchemaTable(string tableName, CommandBehavior behavior)
        {
            // The condition 1=2 returns no rows, so the reader yields only column metadata. The
            // caller's behavior decides whether key information such as IsAutoIncrement is
            // included.
            string sql = string.Format("select * from {0} where 1=2", tableName);

            MySqlDataReader myReader = (MySqlDataReader)this.ExecuteReader(sql, behavior);
            DataTable table = myReader.GetSchemaTable();
            myReader.Close();
            return table;
        }
       
        /// <summary>
        /// 获取插入语句
        /// </summary>
        /// <param name="table"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private MySqlCommand GetInsertCommand(DataTable table, string tableName)
        {

            MySqlCommand result = new MySqlCommand();
            StringBuilder fields = new StringBuilder();
            StringBuilder values = new StringBuilder();
            string strFormat = "insert into {0}({1}) values({2})";

            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Auto-increment columns are left out so the database assigns them. Placeholders
                // keep the column's ordinal, so the names can skip numbers, such as @value1 and
                // @value2 when column 0 is an identity.
                if (!table.Columns[i].AutoIncrement)
                {
                    fields.Append(table.Columns[i].ColumnName + ",");
                    values.Append(string.Format("@value{0},", i));
                }
            }

            // Columns id (auto-increment), name and qty give "insert into t(name,qty)
            // values(@value1,@value2)". InsertDataRow must bind exactly these names.
            strFormat = string.Format(strFormat, tableName,
                fields.ToString().TrimEnd(','), values.ToString().TrimEnd(','));
            // The transaction is attached only if one exists when the command is built. Callers
            // that use a local transaction set it again afterwards.
            result.Connection = this._cn;
            result.CommandText = strFormat;
            if (this.IsTrans)
            {
                result.Transaction = this._trans;
            }
            return result;
        }

        /// <summary>
        /// 获取更新语句
        /// </summary>
        /// <param name="table"></param>
        /// <param name="tableName"></param>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        private MySqlCommand GetUpdateCommand(DataTable table, string tableName, string primaryKey)
        {
            MySqlCommand result = new MySqlCommand();
            StringBuilder fields = new StringBuilder();
            string strFormat = "update {0} set {1} where {2}";

            for (int i = 0; i < table.Columns.Count; i++)
            {
                string columnName = table.Columns[i].ColumnName;

                //不是关键字段且不是自增列
                if (!table.Columns[i].AutoIncrement &&
                    !columnName.Equals(primaryKey, StringComparison.OrdinalIgnoreCase))
                {
                    // Columns id (the key), name and qty give "update t set name=@c1,qty=@c2 where
                    // id= @keyvalue". The key comparison ignores case, so "ID" also matches.
                    fields.Append(string.Format("{0}=@c{1},", columnName, i));
                }
            }

            string setPart = fields.ToString().TrimEnd(new char[] { ',' });
            string wherePart = string.Format("{0}= @keyvalue", primaryKey);

            strFormat = string.Format(strFormat, tableName, setPart, wherePart);
            result.CommandText = strFormat;
            result.Connection = this._cn;
            if (this.IsTrans)
            {
                result.Transaction = this._trans;
            }
            return result;
        }

        /// <summary>
        /// 获取删除语句
        /// </summary>
        private MySqlCommand GetDeleteCommand(string tableName, string primaryKey)
        {
            MySqlCommand result = new MySqlCommand();
            string sqlFormat = "delete from {0} where {1}=@keyvalue";
            // Only the first key column is used. Each row helper or caller binds @keyvalue before
            // executing.
            result.CommandText = string.Format(sqlFormat, tableName, primaryKey);
            result.Connection = this._cn;

            if (this.IsTrans)
            {
                result.Transaction = this._trans;
            }
            return result;
        }

        /// <summary>
        /// 将一行数据写入默认数据库的指定表中
        /// </summary>
        /// <param name="row"></param>
        /// <param name="insertCommand"></param>
        private void InsertDataRow(DataRow row, MySqlCommand insertCommand)
        {
            // Parameters are rebuilt for each row with the same skip rule as GetInsertCommand.
            // Column i binds @value{i}, so the names line up with the placeholders in the
            // statement.
            insertCommand.Parameters.Clear();

            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                if (row.Table.Columns[i].AutoIncrement)
                {
                    continue;
                }
                else
                    insertCommand.Parameters.AddWithValue("@value" + i.ToString(),
                        System.Convert.IsDBNull(row[i]) ? DBNull.Value : row[i]);
            }

            insertCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// 更新数据行
        /// </summary>
        /// <param name="row"></param>
        /// <param name="updateCommand"></param>
        private void UpdateDataRow(DataRow row, MySqlCommand updateCommand, string primaryKey)
        {
            // Uses the same @c{i} indices and the same key test as GetUpdateCommand. The key
            // column is left out of the set list and bound separately as @keyvalue.
            updateCommand.Parameters.Clear();

            string colName;
            for (int i = 0; i < row.Table.Columns.Count; i++)
            {
                if (row.Table.Columns[i].AutoIncrement)
                {
                    continue;
                }
                else
                {
                    colName = row.Table.Columns[i].ColumnName;
                    if (!colName.Equals(primaryKey, StringComparison.OrdinalIgnoreCase))
                    {
                        updateCommand.Parameters.AddWithValue("@c" + i.ToString(),
                            System.Convert.IsDBNull(row[i]) ? DBNull.Value : row[i]);
                    }
                }
            }
            // The key value is bound last and matches the "@keyvalue" in the where clause built by
            // GetUpdateCommand.
            updateCommand.Parameters.AddWithValue("@keyvalue", row[primaryKey]);
            updateCommand.ExecuteNonQuery();

        }

        /// <summary>
        /// 删除数据行；已删除或已修改的行按原始关键字值删除
        /// </summary>
        private void DeleteDataRow(DataRow row, MySqlCommand deleteCommand, string primaryKey)
        {
            deleteCommand.Parameters.Clear();
            // Added and Detached rows have no original version, so their current key is used.
            // Deleted rows can be read only through Original. A Modified row whose key changed
            // from 5 to 6 is deleted where key = 5, the value still stored.
            switch (row.RowState)
            {
                case DataRowState.Detached:
                case DataRowState.Added:
                    deleteCommand.Parameters.AddWithValue("@keyvalue", row[primaryKey]);
                    break;
                default:
                    deleteCommand.Parameters.AddWithValue("@keyvalue", row[primaryKey, DataRowVersion.Original]);
                    break;
            }
            deleteCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// 获取按条件更新指定字段的语句，值依次绑定为 @p0、@p1 等
        /// </summary>
        private MySqlCommand GetUpdateCommand(string tableName, string[] columns, object[] values, string where)
        {
            // Values are indexed by column position, so values must have at least as many items as
            // columns. Columns {name, qty}, values {"a", 3} and where "id=7" give "update t set
            // name=@p0,qty=@p1 where id=7".
            MySqlCommand result = new MySqlCommand();
            StringBuilder fields = new StringBuilder();
            for (int i = 0; i < columns.Length; i++)
            {
                fields.AppendFormat("{0}=@p{1},", columns[i], i);
                result.Parameters.AddWithValue(string.Format("@p{0}", i), values[i]);
            }
            result.CommandText = string.Format("update {0} set {1} where {2}", tableName,
                fields.ToString().TrimEnd(','), where);
            result.Connection = this._cn;
            if (this.IsTrans)
            {
                result.Transaction = this._trans;
            }
            return result;
        }

        /// <summary>
        /// 获取用户自定义的数据库对象
        /// </summary>
        /// <returns></returns>
        public override DataTable GetDbObjects()
        {
            // By default only tables and views are returned, without procedures.
            return this.GetDbObjects(true, true, false);
        }

        /// <summary>
        /// 获取数据库中的对象
        /// </summary>
        /// <param name="tables"></param>
        /// <param name="views"></param>
        /// <param name="procs"></param>
        /// <returns></returns>
        public override DataTable GetDbObjects(bool tables = true, bool views = true, bool procs = false)
        {
            // Tables, views and procedures of the current database, as (name, type) with the
            // types TABLE, VIEW and PROC.
            StringBuilder types = new StringBuilder("''");
            // The list starts with '' so the IN clause is never empty. With all flags false it
            // reads in(''), which matches nothing and gives an empty table. Tables plus procedures
            // give in('','TABLE','PROC').
            if (tables)
            {
                types.Append(",'TABLE'");
            }
            if (views)
            {
                types.Append(",'VIEW'");
            }
            if (procs)
            {
                types.Append(",'PROC'");
            }
            string sql = "select name, type from (select table_name as name, if(table_type='VIEW','VIEW','TABLE') as type from information_schema.tables where table_schema=database()"
                + " union all select routine_name, 'PROC' from information_schema.routines where routine_schema=database() and routine_type='PROCEDURE') o"
                + " where type in(" + types + ") order by type, name";
            // The text starts with "select ", so ExecuteTable runs it as SQL and not as a
            // procedure.
            return this.ExecuteTable(sql);
        }

        /// <summary>
        /// 获取数据库服务器当前时间
        /// </summary>
        /// <returns></returns>
        public override DateTime GetDbDate()
        {
            // Reads the server's clock, not the client's. MySQL accepts "from dual" as a dummy
            // table.
            object rt = this.ExecuteScalar("select sysdate() from dual");

            return Convert.ToDateTime(rt);
        }

        /// <summary>
        /// 尝试连接
        /// </summary>
        /// <returns></returns>
        public override string TryConnect()
        {
            // Unlike TryConnection, this works on the shared _cn itself. It returns ReturnValue.OK
            // on success, or the exception message instead of false.
            try
            {
                this._cn.ConnectionString = this._connectionString;
                this._cn.Open();
                this._cn.Close();
                return ReturnValue.OK;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
