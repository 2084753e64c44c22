/*
 * Runs Oracle queries built from the base adapter's select, search and sort texts, and fills
 * DataTables and DataSets in one of three ways: whole, by client-side row ranges, or by
 * server-side rownum paging. It also writes changes back. ReplacePlaceholder renames placeholders
 * to :p0, :p1 … and FillParameters binds the base parameter list under the same p0, p1 … names, so
 * both follow one parameter order. Only Fill(DataTable) replaces the shared _adapter, and every
 * Update overload reuses it. When the table has a primary key, OracleCommandBuilder generates the
 * commands. Otherwise hand-built update and delete statements compare the original value of every
 * non-LOB column.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Text;

namespace altaTec.Data {
    internal class eOracleDataAdapter : eDataAdapter {
        /// <summary>
        /// 最近一次 Fill(DataTable) 使用的适配器，Update 在其上生成命令
        /// </summary>
        private OracleDataAdapter _adapter = new OracleDataAdapter();

        /// <summary>
        /// 连接字符串
        /// </summary>
        public override string ConnectionString {
            get {
                return _connectionString;
            }
            set {
                _connectionString = value;
            }
        }

        /// <summary>
        /// 将查询语句的占位符（?）替换为数据库特性的形式（:p0、:p1 等）
        /// </summary>
        public override void ReplacePlaceholder() {
            // Replaces one match per pass, leftmost first, so numbering follows text order: with
            // two matches the first becomes ":p0 " and the second ":p1 ". The counter must agree
            // with FillParameters, which binds parameter i of the base list under the name p{i}.
            int i = 0;
            while (_regexPlaceholder.IsMatch(_selectCommandText)) {
                // The trailing space keeps the new name from running into the character that
                // follows, such as a closing parenthesis or a comma.
                _selectCommandText = _regexPlaceholder.Replace(_selectCommandText, string.Format(":p{0} ", i), 1);
                i++;
            }
        }

        /// <summary>
        /// 加载数据集
        /// </summary>
        /// <param name="dataTable">要加载的数据集</param>
        public override void Fill(DataTable dataTable) {
            // Replacing _adapter here gives the later Update calls a select command from which the
            // command builder can derive its statements.
            _adapter = new OracleDataAdapter(_selectCommandText, _connectionString);
            _adapter.SelectCommand.CommandType = _commandType;
            // Parameters must be attached before Fill, because the select text refers to :p0, :p1
            // … by name.
            FillParameters(_adapter.SelectCommand);
            _adapter.Fill(dataTable);
        }

        /// <summary>
        /// 按指定条件加载当前页的记录
        /// </summary>
        /// <param name="dataTable">要加载的数据集</param>
        /// <param name="pageIndex">页索引（从 1 开始）</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="keyColumn">键列名。</param>
        /// <param name="sort">排序语句，如 Name DESC，ID</param>
        /// <param name="recordCount">返回总记录数</param>
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, string sort, out int recordCount) {
            // Keeps the current sort text and restores it in finally, so a sort passed for one
            // call does not carry over to later calls, even if the query throws. A null or empty
            // sort keeps the existing _sortText.
            string sortText = _sortText;
            if (!string.IsNullOrEmpty(sort)) {
                _sortText = "order by " + sort;
            }
            try {
                Fill(dataTable, pageIndex, pageSize, keyColumn, out recordCount);
            } finally {
                _sortText = sortText;
            }
        }

        /// <summary>
        /// 按指定条件加载当前页的记录
        /// </summary>
        /// <param name="dataTable">要加载的数据集</param>
        /// <param name="pageIndex">页索引（从 1 开始）</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="keyColumn">键列名。</param>
        /// <param name="recordCount">返回总记录数</param>
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount) {
            // Oracle 无 top：以 rownum 取排序后的前若干行
            string cmd = "select * from (select * from ({1}) t1 where {2} not in(select {2} from(select {2} from({1}) t2 {4}) where rownum <= {3}) {4}) where rownum <= {0}";
            // {0} page size, {1} search query, {2} key column, {3} rows to skip, {4} sort clause.
            // For pageIndex 3 and pageSize 10, {3} is 20: the innermost query collects the keys of
            // the first 20 sorted rows, the middle one drops rows with those keys and sorts again,
            // and the outer rownum keeps 10, giving rows 21–30. For pageIndex 1, {3} is 0, rownum
            // <= 0 selects nothing and no row is excluded. The key column needs to identify rows
            // uniquely.
            object[] para = { pageSize, _searchText, keyColumn, pageSize * (pageIndex - 1), _sortText };
            cmd = string.Format(cmd, para);

            using (OracleDataAdapter adapter = new OracleDataAdapter(cmd, _connectionString)) {
                // No CommandType is set, so the composed SQL runs as text, built from _searchText
                // rather than _selectCommandText.
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataTable);
            }

            // The total comes from a second query over the same search text on its own connection,
            // so it counts every match, not only this page.
            recordCount = GetRecordCount();
        }

        /// <summary>
        /// 根据页索引加载当前页的记录
        /// </summary>
        /// <param name="dataTable">要加载的数据集</param>
        /// <param name="pageIndex">页索引（从 1 开始）</param>
        /// <param name="pageSize">每页记录数</param>
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize) {
            // Paging here is client-side: DbDataAdapter.Fill(startRecord, maxRecords, table) runs
            // the whole select and discards the rows before the start. pageIndex 2 with pageSize
            // 10 starts at record 10 and keeps up to 10 rows. pageIndex 0 gives a negative start,
            // which the adapter rejects.
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);
                adapter.Fill(pageSize * (pageIndex - 1), pageSize, dataTable);
            }
        }

        /// <summary>
        /// 根据指定的起始记录和记录数加载数据
        /// </summary>
        /// <param name="start">指定要检索的第一个从零开始的记录的索引</param>
        /// <param name="recordNum">指定检索记录的数量</param>
        /// <param name="dataTable">结果填充到的 DataTable</param>
        public override void Fill(int start, int recordNum, DataTable dataTable) {
            // Same client-side skipping as the page overload, but the caller gives the zero-based
            // start and the count directly.
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);
                adapter.Fill(start, recordNum, dataTable);
            }
        }

        /// <summary>
        /// 加载 DataSet
        /// </summary>
        /// <param name="dataSet">要加载的 DataSet</param>
        public override void Fill(DataSet dataSet) {
            // Every result set the select returns is loaded into the DataSet; no row range is
            // applied.
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataSet);
            }
        }
        /// <summary>
        /// 根据指定的起始记录和记录数加载数据
        /// </summary>
        /// <param name="dataSet">要加载的 DataSet</param>
        /// <param name="start">指定要检索的第一个从零开始的记录的索引</param>
        /// <param name="recordNum">指定检索记录的数量</param>
        /// <param name="srcTable">要加载的 DataTable</param>
        public override void Fill(DataSet dataSet, int start, int recordNum, string srcTable) {
            // Rows go into the table named srcTable inside the DataSet, with the same client-side
            // range skipping.
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataSet, start, recordNum, srcTable);
            }
        }
        /// <summary>
        /// 填充数据库命令参数
        /// </summary>
        private void FillParameters(OracleCommand selectCommand) {
            // New parameter objects are created on each call, so every command gets its own set.
            // _paramTypes is read at the same index as _parameters and must hold at least as many
            // entries. The names carry no colon and match the p{i} part of the :p{i} placeholders.
            for (int i = 0; i < _parameters.Count; i++) {
                OracleParameter p = new OracleParameter(string.Format("p{0}", i), _parameters[i]);
                p.DbType = _paramTypes[i];
                selectCommand.Parameters.Add(p);
            }
        }

        /// <summary>
        /// 获取记录集中的记录总数
        /// </summary>
        public override int GetRecordCount() {
            // Counts on a connection of its own and closes it in finally once the scalar is read.
            // COUNT(*) over an empty result gives 0.
            OracleConnection cn = new OracleConnection(_connectionString);
            // The search text is wrapped as a subquery, so it may carry its own joins and filters
            // but must be a complete select.
            string cmd = "select count(*) from (" + _searchText + ") t";
            OracleCommand sqlCmd = new OracleCommand(cmd, cn);
            FillParameters(sqlCmd);
            cn.Open();
            object objRet;
            try {
                objRet = sqlCmd.ExecuteScalar();
            } finally {
                cn.Close();
            }
            return Convert.ToInt32(objRet);
        }

        /// <summary>
        /// 将数据表的修改写回数据库
        /// </summary>
        /// <param name="dataTable">数据表</param>
        /// <returns>受影响的记录数</returns>
        public override int Update(DataTable dataTable) {
            // Commands are set up again on every call, because the table's primary key, name and
            // columns decide which path SetUpdateCommands takes.
            SetUpdateCommands(dataTable);
            return _adapter.Update(dataTable);
        }

        /// <summary>
        /// 将数据集中所有表的修改写回数据库
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <returns>受影响的记录数</returns>
        public override int Update(DataSet dataSet) {
            // Each table goes through the single-table overload on the same _adapter, and the
            // affected counts are summed.
            int ret = 0;
            foreach (DataTable dataTable in dataSet.Tables) {
                ret += Update(dataTable);
            }
            return ret;
        }

        /// <summary>
        /// 将数据集中指定表的修改写回数据库
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <param name="srcTable">表名</param>
        /// <returns>受影响的记录数</returns>
        public override int Update(DataSet dataSet, string srcTable) {
            // An unknown table name raises an error before anything is written.
            if (!dataSet.Tables.Contains(srcTable)) {
                throw new Exception("未找到表[" + srcTable + "]!");
            }
            return Update(dataSet.Tables[srcTable]);
        }

        /// <summary>
        /// 将数据行的修改写回数据库
        /// </summary>
        /// <param name="dataRows">数据行</param>
        /// <returns>受影响的记录数</returns>
        public override int Update(DataRow[] dataRows) {
            // An empty array returns 0 without touching the database. Otherwise the first row's
            // table decides the commands, so all rows are expected to come from that table.
            if (dataRows.Length == 0) {
                return 0;
            }
            SetUpdateCommands(dataRows[0].Table);
            return _adapter.Update(dataRows);
        }

        /// <summary>
        /// 有主键时由 OracleCommandBuilder 生成命令；无主键或生成失败时按所有列手工生成更新、删除命令
        /// </summary>
        private void SetUpdateCommands(DataTable table) {
            // With a primary key, GetUpdateCommand makes the builder read the adapter's select
            // command now. If that succeeds, the builder stays attached to _adapter and supplies
            // the commands during Update. Any exception, such as no select command yet, falls
            // through to the hand-built path.
            OracleCommandBuilder cb = new OracleCommandBuilder(_adapter);
            if (table.PrimaryKey.Length != 0) {
                try {
                    cb.GetUpdateCommand();
                    return;
                } catch {
                }
            }
            // The hand-built statements name the table directly, so a table without a name cannot
            // be updated this way.
            if (string.IsNullOrEmpty(table.TableName)) {
                throw new Exception("表名未定义！");
            }
            OracleCommand update = new OracleCommand();
            OracleCommand delete = new OracleCommand();
            update.Connection = new OracleConnection(_connectionString);
            delete.Connection = new OracleConnection(_connectionString);
            StringBuilder sets = new StringBuilder();
            // Auto-increment columns are left out of the SET list. Parameter names use the column
            // index, so with columns ID (auto), NAME and AGE the clause reads NAME=:p1,AGE=:p2,
            // and each :p parameter takes the row's current value.
            for (int i = 0; i < table.Columns.Count; i++) {
                DataColumn dc = table.Columns[i];
                if (!dc.AutoIncrement) {
                    sets.AppendFormat("{0}=:p{1},", dc.ColumnName, i);
                    update.Parameters.Add(string.Format(":p{0}", i), DataTypeConvert.GetOracleDbType(dc), 0, dc.ColumnName).SourceVersion = DataRowVersion.Current;
                }
            }
            // The WHERE text is built once through the update command and reused for delete. The
            // second call only adds matching :n and :w parameters to the delete command, since
            // each command needs its own parameter objects.
            string where = GetWhereClause(table, update);
            GetWhereClause(table, delete);
            update.CommandText = string.Format("update {0} set {1} where {2}", table.TableName, sets.ToString().TrimEnd(','), where);
            delete.CommandText = string.Format("delete from {0} where {1}", table.TableName, where);
            _adapter.UpdateCommand = update;
            _adapter.DeleteCommand = delete;
        }

        /// <summary>
        /// 以原始值比较各列的 where 子句，大对象列不参与比较
        /// </summary>
        private string GetWhereClause(DataTable table, OracleCommand cmd) {
            // Blob and NClob columns are skipped. Every other column must still equal its original
            // value, so an update or delete only matches a row that still holds the values read
            // earlier.
            StringBuilder where = new StringBuilder();
            for (int i = 0; i < table.Columns.Count; i++) {
                DataColumn dc = table.Columns[i];
                OracleType type = DataTypeConvert.GetOracleDbType(dc);
                if (type == OracleType.Blob || type == OracleType.NClob) {
                    continue;
                }
                if (where.Length > 0) {
                    where.Append(" and ");
                }
                // For a nullable column, SourceColumnNullMapping makes :n carry 1 when the
                // original value is null and 0 otherwise. If the original is null, :n=1 matches
                // the IS NULL branch. If the original is 5, :n=0, so only column = 5 can match.
                if (dc.AllowDBNull) {
                    // 原值为空时 :n 为1，只匹配该列为空的记录
                    where.AppendFormat("((:n{1} = 1 AND {0} IS NULL) OR ({0} = :w{1}))", dc.ColumnName, i);
                    OracleParameter isNull = cmd.Parameters.Add(string.Format(":n{0}", i), OracleType.Int32, 0, dc.ColumnName);
                    isNull.SourceVersion = DataRowVersion.Original;
                    isNull.SourceColumnNullMapping = true;
                } else {
                    where.AppendFormat("({0} = :w{1})", dc.ColumnName, i);
                }
                // Every compared column gets a :w parameter bound to the original row version. The
                // :n, :w and :p names share column indexes without clashing because their prefixes
                // differ.
                cmd.Parameters.Add(string.Format(":w{0}", i), type, 0, dc.ColumnName).SourceVersion = DataRowVersion.Original;
            }
            return where.ToString();
        }
    }
}
