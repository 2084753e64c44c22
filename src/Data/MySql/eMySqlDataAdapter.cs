/*
 * Runs select queries against MySQL into DataTable and DataSet objects and writes row changes
 * back, using the SQL text, parameter values and types held in the eDataAdapter fields.
 * ReplacePlaceholder rewrites placeholders in _selectCommandText to @p0, @p1 and so on.
 * FillParameters binds _parameters to those same names by position, so both agree on numbering.
 * Fill(DataTable) keeps its adapter in _adapter, and the Update overloads build their commands on
 * that adapter, so Update works from the select of the latest Fill(DataTable). The key-column
 * paging overload queries _searchText and _sortText instead of _selectCommandText.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using MySql.Data.MySqlClient;

namespace altaTec.Data.MySql
{
    /// <summary>
    /// Each Fill overload other than Fill(DataTable) creates its own short-lived adapter and
    /// disposes it, leaving _adapter untouched.
    /// </summary>
    class eMySqlDataAdapter:eDataAdapter
    {
        /// <summary>
        /// 最近一次 Fill(DataTable) 使用的适配器，Update 在其上生成命令
        /// </summary>
        private MySqlDataAdapter _adapter = new MySqlDataAdapter();

        public override string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                _connectionString = value;
            }
        }

        public override void ReplacePlaceholder()
        {
            int i_param = 0;
            while (_regexPlaceholder.IsMatch(_selectCommandText))
            {
                _selectCommandText = _regexPlaceholder.Replace(_selectCommandText, string.Format("@p{0} ", i_param), 1);
                i_param++;
            }
        }

        public override void Fill(DataTable dataTable)
        {
            // Later Update calls rely on this replacement, since both the command builder and the
            // manual commands are attached to this adapter.
            _adapter = new MySqlDataAdapter(_selectCommandText, _connectionString);
            _adapter.SelectCommand.CommandType = _commandType;

            FillParameters(_adapter.SelectCommand);

            _adapter.Fill(dataTable);

        }

        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, string sort, out int recordCount)
        {
            // The current sort text is saved and restored in the finally block, so a sort given
            // for one call does not carry into later calls, even if the query throws. A null or
            // empty sort leaves _sortText as it is.
            string sortText = _sortText;
            if (!string.IsNullOrEmpty(sort))
            {
                _sortText = "order by " + sort;
            }
            try
            {
                this.Fill(dataTable, pageIndex, pageSize, keyColumn, out recordCount);
            }
            finally
            {
                _sortText = sortText;
            }
        }

        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount)
        {
            // MySQL 以 limit 偏移量,行数 分页
            string sql = "select * from ({1}) t1 {4} limit {3},{0}";

            // In the template, {0} is the page size, {1} is _searchText wrapped as derived table
            // t1, {3} is the row offset and {4} is _sortText. pageIndex is 1-based: pageIndex 3
            // with pageSize 20 gives offset 40 and "limit 40,20", which is rows 41 to 60.
            sql = string.Format(sql, pageSize, _searchText, keyColumn, pageSize * (pageIndex - 1),_sortText);

            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, _connectionString))
            {
                // Parameters are bound to the wrapped query, so _searchText must use the same @p
                // names that FillParameters gives to _parameters.
                FillParameters(adapter.SelectCommand);

                adapter.Fill(dataTable);
            }
            // The total comes from a second query, a count over the same _searchText with the same
            // parameters, so recordCount covers all matching rows, not just this page.
            recordCount = GetRecordCount();
        }

        public override void Fill(DataTable dataTable, int pageIndex, int pageSize)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                adapter.SelectCommand.CommandType = _commandType;

                FillParameters(adapter.SelectCommand);

                // Paging happens on the client. The adapter reads the result of _selectCommandText
                // and keeps pageSize rows starting at zero-based row pageSize * (pageIndex - 1);
                // for pageIndex 3 and pageSize 10 that is rows 20 to 29.
                adapter.Fill(pageSize * (pageIndex - 1), pageSize, dataTable);
            }

        }

        public override void Fill(int start, int recordNum, DataTable dataTable)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);

                // start is a zero-based row index and recordNum the most rows kept; rows before
                // start are still read and discarded by the adapter.
                adapter.Fill(start, recordNum, dataTable);
            }
        }

        public override void Fill(DataSet dataSet)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);

                adapter.Fill(dataSet);
            }
        }

        public override void Fill(DataSet dataSet, int start, int recordNum, string srcTable)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);

                // Rows go into the table named srcTable, which the adapter creates in dataSet if
                // it is absent.
                adapter.Fill(dataSet, start, recordNum, srcTable);
            }
        }

        /// <summary>
        /// Names each parameter p{i} after its position in _parameters and gives it the DbType at
        /// the same position in _paramTypes, so _paramTypes needs at least as many entries as
        /// _parameters. With no parameters the command gets none.
        /// </summary>
        private void FillParameters(MySqlCommand selectCommand)
        {
            for (int i = 0; i < _parameters.Count; i++)
            {
                MySqlParameter param = new MySqlParameter(string.Format("p{0}", i), _parameters[i]);
                param.DbType = _paramTypes[i];
                selectCommand.Parameters.Add(param);
            }
        }

        /// <summary>
        /// Wraps _searchText as a derived table and counts its rows, binding the same positional
        /// parameters. The connection is open only for the scalar call and is closed in the finally
        /// block even when the query fails.
        /// </summary>
        public override int GetRecordCount()
        {
            MySqlConnection connection = new MySqlConnection(_connectionString);
            string cmdText = "select count(*) from (" + _searchText + ") t" ;

            MySqlCommand command = new MySqlCommand(cmdText, connection);

            FillParameters(command);

            connection.Open();
            object ret;
            try
            {
                ret = command.ExecuteScalar();
            }
            finally
            {
                connection.Close();
            }
            return Convert.ToInt32(ret);
        }

        public override int Update(DataTable dataTable)
        {
            // Commands are built on _adapter, the adapter of the most recent Fill(DataTable), so
            // the key-based path derives them from that select.
            SetUpdateCommands(dataTable);
            return _adapter.Update(dataTable);
        }

        public override int Update(DataSet dataSet)
        {
            // Adds up the rows affected across every table of dataSet; each table goes through
            // Update(DataTable) and gets commands built from its own columns.
            int ret = 0;
            foreach (DataTable dataTable in dataSet.Tables)
            {
                ret += Update(dataTable);
            }
            return ret;
        }

        public override int Update(DataSet dataSet, string srcTable)
        {
            // An unknown table name fails before any database work.
            if (!dataSet.Tables.Contains(srcTable))
            {
                throw new Exception("未找到表[" + srcTable + "]!");
            }
            return Update(dataSet.Tables[srcTable]);
        }

        public override int Update(DataRow[] dataRows)
        {
            // An empty array returns 0 without building commands. Otherwise the commands come from
            // the first row's table, so all rows are expected to belong to it.
            if (dataRows.Length == 0)
            {
                return 0;
            }
            SetUpdateCommands(dataRows[0].Table);
            return _adapter.Update(dataRows);
        }

        /// <summary>
        /// 有主键时由 MySqlCommandBuilder 生成命令；无主键或生成失败时按所有列手工生成更新、删除命令
        /// </summary>
        private void SetUpdateCommands(DataTable table)
        {
            // The builder is attached to _adapter. When the table has a primary key and
            // GetUpdateCommand succeeds, the method returns and leaves the adapter's commands to
            // the builder. Any exception from it is swallowed, and the manual path below runs
            // instead.
            MySqlCommandBuilder builder = new MySqlCommandBuilder(_adapter);
            if (table.PrimaryKey.Length != 0)
            {
                try
                {
                    builder.GetUpdateCommand();
                    return;
                }
                catch
                {
                }
            }
            // The manual statements name the table through table.TableName, so an unnamed table is
            // rejected here.
            if (string.IsNullOrEmpty(table.TableName))
            {
                throw new Exception("表名未定义！");
            }
            MySqlCommand update = new MySqlCommand();
            MySqlCommand delete = new MySqlCommand();
            StringBuilder sets = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];
                // Auto-increment columns are left out of the SET list, but the index i still
                // advances, so parameter numbers follow column positions: columns (id
                // auto-increment, name, age) give "name=@p1,age=@p2". SET values use each row's
                // Current version.
                if (!column.AutoIncrement)
                {
                    sets.AppendFormat("{0}=@p{1},", column.ColumnName, i);
                    AddSourceParameter(update, string.Format("@p{0}", i), column, DataRowVersion.Current);
                }
            }
            // The where clause is built once per command so that update and delete each get their
            // own @n and @w parameter objects. Both calls yield the same text, which is reused for
            // the delete.
            string where = GetWhereClause(table, update);
            GetWhereClause(table, delete);
            // TrimEnd drops the comma left by the last SET entry. The @p prefix in SET and the @w
            // and @n prefixes in the where clause keep a column's current and original values
            // apart.
            update.CommandText = string.Format("update {0} set {1} where {2}", table.TableName, sets.ToString().TrimEnd(','), where);
            delete.CommandText = string.Format("delete from {0} where {1}", table.TableName, where);
            // Only update and delete commands are set on this path.
            _adapter.UpdateCommand = update;
            _adapter.DeleteCommand = delete;
        }

        /// <summary>
        /// 以原始值比较各列的 where 子句，二进制与长文本列不参与比较
        /// </summary>
        private string GetWhereClause(DataTable table, MySqlCommand command)
        {
            // Skipped columns are byte arrays and strings whose MaxLength is at least 10000; a
            // string column with the DataColumn default MaxLength of -1 still takes part. Names
            // use the column index, so column 3 gives @w3 and, if nullable, @n3.
            StringBuilder where = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];
                if (column.DataType == typeof(byte[]) || (column.DataType == typeof(string) && column.MaxLength >= 10000))
                {
                    continue;
                }
                // Puts " and " only between terms, never before the first.
                if (where.Length > 0)
                {
                    where.Append(" and ");
                }
                if (column.AllowDBNull)
                {
                    // 原值为空时 @n 为1，只匹配该列为空的记录
                    where.AppendFormat("((@n{1} = 1 AND {0} IS NULL) OR ({0} = @w{1}))", column.ColumnName, i);
                    // SourceColumnNullMapping makes the adapter set @n from whether the original
                    // value is null, not from the value itself.
                    AddSourceParameter(command, string.Format("@n{0}", i), column, DataRowVersion.Original).SourceColumnNullMapping = true;
                }
                else
                {
                    where.AppendFormat("({0} = @w{1})", column.ColumnName, i);
                }
                // Every compared column binds @w to its Original version, so the where clause
                // matches the row as it was read, not as edited.
                AddSourceParameter(command, string.Format("@w{0}", i), column, DataRowVersion.Original);
            }
            return where.ToString();
        }

        private MySqlParameter AddSourceParameter(MySqlCommand command, string name, DataColumn column, DataRowVersion version)
        {
            // The value starts null. At Update time the adapter copies it from SourceColumn of
            // each row, in the chosen SourceVersion. The parameter is returned so a caller can set
            // more flags on it.
            MySqlParameter param = new MySqlParameter(name, null);
            param.SourceColumn = column.ColumnName;
            param.SourceVersion = version;
            command.Parameters.Add(param);
            return param;
        }
    }
}
