/*
 * Wraps SqlDataAdapter to run the base class's select text against SQL Server. It fills DataTables
 * or DataSets whole or by page, counts the matching rows, and writes changes back.
 * ReplacePlaceholder renames the placeholders in the select text to @p0, @p1 and so on, and
 * FillParameters binds the stored values under those same index-based names. So ReplacePlaceholder
 * must run before any Fill that uses _selectCommandText. Only Fill(DataTable) stores its adapter
 * in _adapter, and the Update overloads all act on that adapter.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace altaTec.Data
{
    internal class eSqlDataAdapter : eDataAdapter
    {
        /// <summary>
        /// The adapter that the Update overloads act on. It starts with no command, and each call
        /// to Fill(DataTable) replaces it with one that holds the select command SqlCommandBuilder
        /// needs.
        /// </summary>
        private SqlDataAdapter _adapter = new SqlDataAdapter();

        public override string ConnectionString
        {
            set { _connectionString = value; }
            get { return _connectionString; }
        }
        public override void ReplacePlaceholder()
        {
            //sql server的占位符为“＠＊＊＊＊”，当为了参数化查询方便，并未求0、1、2...的假名为此占位符与参数名一致（＠p0、＠p1。。。）
            int i = 0;
            while (_regexPlaceholder.IsMatch(_selectCommandText))
            {
                // A count of 1 rewrites only the leftmost remaining match, so the i-th placeholder
                // becomes @p{i}. This is the same index FillParameters uses for _parameters[i].
                _selectCommandText = _regexPlaceholder.Replace(_selectCommandText, String.Format("@p{0} ", i), 1);
                i++;
            }
        }
        public override void Fill(DataTable dataTable)
        {
            // The new adapter is kept in _adapter, so a later Update call builds its commands from
            // this query.
            _adapter = new SqlDataAdapter(_selectCommandText, _connectionString);
            FillParameters(_adapter.SelectCommand);
            _adapter.Fill(dataTable);
            // FillSchema runs after the data load and adds schema details such as the primary key,
            // which the Update overloads check through PrimaryKey.
            _adapter.FillSchema(dataTable, SchemaType.Mapped);
        }
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize,string keyColumn, string sort, out int recordCount)
        {
            // Saves the current _sortText so the temporary order by clause is undone in finally,
            // even if the fill throws. A null or empty sort keeps the existing clause.
            string sortText = _sortText;
            if (!string.IsNullOrEmpty(sort))
                _sortText = "order by " + sort;
            try
            {
                Fill(dataTable, pageIndex, pageSize, keyColumn, out recordCount);
            }
            finally
            {
                _sortText = sortText;
            }
        }
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount)
        {
            // Takes the first pageSize rows whose key is not among the first
            // pageSize*(pageIndex-1) keys under the same ordering. For example, with pageIndex 3
            // and pageSize 10, the top 20 keys are excluded and rows 21 to 30 are returned. With
            // pageIndex 1 the inner query becomes top 0, so nothing is excluded. This query is
            // built from _searchText, not _selectCommandText.
            string sql = "select top {0} * from ({1}) t1 where {2} not in(select top {3} {2} from({1}) t2 {4}) {4}";
            sql = string.Format(sql, pageSize, _searchText, keyColumn, pageSize * (pageIndex - 1),_sortText);
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, _connectionString))
            {
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataTable);
            }
            // The count runs as a separate query over the whole _searchText, so recordCount is the
            // total number of matches, not the size of this page.
            recordCount=GetRecordCount();
        }
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter(_selectCommandText, _connectionString))
            {
                FillParameters(adapter.SelectCommand);
                // The adapter skips the earlier records on the client side. For example, page 2
                // with size 10 starts at record 10 and reads at most 10 records.
                adapter.Fill((pageIndex - 1) * pageSize, pageSize, dataTable);
            }
        }
        public override void Fill(int start, int recordNum, DataTable dataTable)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter(_selectCommandText, _connectionString))
            {
                FillParameters(adapter.SelectCommand);
                // start is a zero-based record position and recordNum is the most records to load.
                adapter.Fill(start, recordNum, dataTable);
            }
        }
        public override void Fill(DataSet dataSet)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter(_selectCommandText, _connectionString))
            {
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataSet);
            }
        }
        public override void Fill(DataSet dataSet, int start, int recordNum, string srcTable)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter(_selectCommandText, _connectionString))
            {
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataSet, start, recordNum, srcTable);
            }
        }

        /// <summary>
        /// Binds _parameters[i] as p{i} with the DbType taken from _paramTypes[i], so both lists
        /// must share the same indexes. Each call adds parameters to the command it is given, which
        /// is why every caller passes a newly created command.
        /// </summary>
        private void FillParameters(SqlCommand selectCommand)
        {
            for (int i = 0; i < _parameters.Count; i++)
            {
                SqlParameter sp = new SqlParameter(string.Format("p{0}", i), _parameters[i]);
                sp.DbType = _paramTypes[i];
                selectCommand.Parameters.Add(sp);
            }
        }
        public override int GetRecordCount()
        {
            // Wraps _searchText as the derived table t and counts its rows, binding the same
            // parameters as the paged fill. The connection is opened before the try block and
            // closed in finally.
            SqlConnection conn = new SqlConnection(_connectionString);
            string strSql = "select count(*) from (" + _searchText + ") t";
            SqlCommand cm = new SqlCommand(strSql, conn);
            FillParameters(cm);
            conn.Open();
            object ret;
            try
            {
                ret = cm.ExecuteScalar();
            }
            finally
            {
                conn.Close();
            }
            return Convert.ToInt32(ret);

        }
        public override int Update(DataTable dataTable)
        {
            int affectedNum = 0;
            // The builder works from _adapter's select command. Calling GetUpdateCommand forces it
            // to generate its commands, and it throws when that select exposes no key. The catch
            // then puts hand-built update and delete commands in place.
            SqlCommandBuilder sb = new SqlCommandBuilder(_adapter);
            if (dataTable.PrimaryKey.Length != 0)
            {
                try
                {
                    sb.GetUpdateCommand();//获取了主键，执行语句
                }
                catch
                {//主键被删除，手工重新生成CommmandText
                    _adapter.UpdateCommand = GetUpdateCommand(dataTable);
                    _adapter.DeleteCommand = GetDeleteCommand(dataTable);
                }
            }
            else
            {//无主键主键，必手工生成CommandText
                _adapter.UpdateCommand = GetUpdateCommand(dataTable);
                _adapter.DeleteCommand = GetDeleteCommand(dataTable);
            }
            // Applies the table's added, modified and deleted rows through _adapter and returns
            // the number of rows affected.
            affectedNum = _adapter.Update(dataTable);
            return affectedNum;
        }
        public override int Update(DataSet dataSet)
        {
            int affectedNum = 0;
            // Every table goes through the same _adapter and its select command, and the affected
            // counts are added together.
            foreach (DataTable dt in dataSet.Tables)
            {
                affectedNum += Update(dt);
            }
            return affectedNum;
        }
        public override int Update(DataSet dataSet, string srcTable)
        {
            if (!dataSet.Tables.Contains(srcTable))
            {
                // The message says the named table was not found.
                throw new Exception("未找到表[" + srcTable + "]!");
            }
            return Update(dataSet.Tables[srcTable]);
        }
        public override int Update(DataRow[] dataRows)
        {
            int affectedNum = 0;
            // Returns early because dataRows[0] would throw on an empty array.
            if (dataRows.Length == 0)
                return 0;
            SqlCommandBuilder sb = new SqlCommandBuilder(_adapter);
            // The key check and any hand-built commands come from the first row's table, so every
            // row is taken to belong to that table.
            DataTable dt = dataRows[0].Table;
            if (dt.PrimaryKey.Length != 0)
            {
                try
                {
                    sb.GetUpdateCommand();//获取了主键，执行语句
                }
                catch
                {//主键被删除，手工重新生成CommmandText
                    _adapter.UpdateCommand = GetUpdateCommand(dt);
                    _adapter.DeleteCommand = GetDeleteCommand(dt);
                }
            }
            else
            {//无主键主键，必手工生成CommandText
                _adapter.UpdateCommand = GetUpdateCommand(dt);
                _adapter.DeleteCommand = GetDeleteCommand(dt);
            }
            affectedNum = _adapter.Update(dataRows);
            return affectedNum;
        }

        private SqlCommand GetUpdateCommand(DataTable table)
        {
            if (string.IsNullOrEmpty(table.TableName))
                throw new Exception("表名未定义！");
            SqlCommand cm = new SqlCommand();
            cm.Connection = new SqlConnection(_connectionString);
            StringBuilder columnPairBuilder = new StringBuilder();
            StringBuilder wherePairBuilder = new StringBuilder();
            string strSql = "update {0} set {1} where {2}";
            //为where子句和set子句设置参数
            string columnName = "";
            string columnPairs;
            string wherePairs;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].AutoIncrement)//自增字段应为主键，无须设置
                    continue;
                columnName = table.Columns[i].ColumnName;
                columnPairBuilder.Append(string.Format("{0}=@p{1},", columnName, i));
                // The source column mapping makes the adapter copy each row's current value into
                // the parameter when the update runs.
                cm.Parameters.Add(string.Format("@p{0}", i), DataTypeConvert.GetSqlDbType(table.Columns[i]), 0, columnName).SourceVersion = DataRowVersion.Current;
            }
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn dc = table.Columns[i];
                SqlDbType sqlDbType = DataTypeConvert.GetSqlDbType(dc);
                if (sqlDbType == SqlDbType.Binary ||
                   sqlDbType == SqlDbType.VarBinary ||
                   sqlDbType == SqlDbType.Image ||
                   sqlDbType == SqlDbType.Text)
                {//大型二进制流、text不能作为两侧相等比较的字段，泳无须设置
                    continue;
                }
                columnName = dc.ColumnName;
                if (wherePairBuilder.Length > 0)
                    wherePairBuilder.Append(" and ");
                if (dc.AllowDBNull)
                {//原值为空时@n为1，只匹配该列为空的记录
                    // For a nullable column Name at index 1, this produces "((@n1 = 1 AND Name IS
                    // NULL) OR (Name = @w1))". With SourceColumnNullMapping set, @n1 is 1 when the
                    // original value is null, because a plain equals test never matches NULL.
                    wherePairBuilder.AppendFormat("((@n{1} = 1 AND {0} IS NULL) OR ({0} = @w{1}))", columnName, i);
                    SqlParameter isNull = cm.Parameters.Add(string.Format("@n{0}", i), SqlDbType.Int, 0, columnName);
                    isNull.SourceVersion = DataRowVersion.Original;
                    isNull.SourceColumnNullMapping = true;
                }
                else
                    wherePairBuilder.AppendFormat("({0} = @w{1})", columnName, i);
                cm.Parameters.Add(string.Format("@w{0}", i), sqlDbType, 0, columnName).SourceVersion = DataRowVersion.Original;
            }
            // Removes the trailing comma that the loop leaves after the last assignment.
            columnPairs = columnPairBuilder.ToString().TrimEnd(',');
            wherePairs = wherePairBuilder.ToString();
            strSql = string.Format(strSql, table.TableName, columnPairs, wherePairs);
            cm.CommandText = strSql;
            return cm;
        }
        /// <summary>
        /// Builds the same original-value WHERE clause as GetUpdateCommand, so a row is deleted
        /// only where the database still holds the values that were loaded for it.
        /// </summary>
        private SqlCommand GetDeleteCommand(DataTable table)
        {
            if (string.IsNullOrEmpty(table.TableName))
                throw new Exception("表名未定义！");
            string tableName = table.TableName;
            SqlCommand cm = new SqlCommand();
            cm.Connection = new SqlConnection(_connectionString);
            StringBuilder wherePairbuilder = new StringBuilder();
            string columnName = "";
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn dc = table.Columns[i];
                SqlDbType sqlDbType = DataTypeConvert.GetSqlDbType(dc);
                if (sqlDbType == SqlDbType.Binary ||
                   sqlDbType == SqlDbType.VarBinary ||
                   sqlDbType == SqlDbType.Image ||
                   sqlDbType == SqlDbType.Text)
                {//大型二进制流、text不能作为两侧相等比较的字段，泳无须设置
                    continue;
                }
                columnName = dc.ColumnName;
                if (wherePairbuilder.Length > 0)
                    wherePairbuilder.Append(" and ");
                if (dc.AllowDBNull)
                {//原值为空时@n为1，只匹配该列为空的记录
                    wherePairbuilder.AppendFormat("((@n{1} = 1 AND {0} IS NULL) OR ({0} = @w{1}))", columnName, i);
                    SqlParameter isNull = cm.Parameters.Add(string.Format("@n{0}", i), SqlDbType.Int, 0, columnName);
                    isNull.SourceVersion = DataRowVersion.Original;
                    isNull.SourceColumnNullMapping = true;
                }
                else
                    wherePairbuilder.AppendFormat("({0} = @w{1})", columnName, i);
                cm.Parameters.Add(string.Format("w{0}", i), sqlDbType, 0, columnName).SourceVersion = DataRowVersion.Original;
            }
            string strSql = "delete from {0} where {1}";
            // The table name comes from the DataTable's TableName, which is why an empty name is
            // rejected above.
            cm.CommandText = string.Format(strSql, tableName, wherePairbuilder.ToString());
            return cm;
        }
    }
}
