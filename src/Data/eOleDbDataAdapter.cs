/*
 * OLE DB implementation of eDataAdapter. It works from the connection string, select text, search
 * text, sort text, command type and parameter lists held by the base class. Each Fill builds an
 * adapter from the select text, attaches the stored parameter values in list order, and fills the
 * target; one paged overload builds its own query from the search text instead. The Update
 * overloads work through the _adapter field. When the command builder cannot derive update
 * commands, they install hand-built update and delete commands that match a row on its original
 * column values.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Text;

namespace altaTec.Data
{    
    internal class eOleDbDataAdapter : eDataAdapter
    {
        /// <summary>
        /// Replaced by Fill(DataTable). The Update overloads rely on its select command for the
        /// command builder and FillSchema, so Fill(DataTable) is expected before Update on the same
        /// instance.
        /// </summary>
        private OleDbDataAdapter _adapter = new OleDbDataAdapter();
      
        /// <summary>
        /// 在子数据提供者类中实现
        /// </summary>
        public override string ConnectionString
        {
            get
            { 
                return _connectionString;
            }
            set
            {
                _connectionString =value;
            }
        }
        /// <summary>
        /// 在子数据提供者类中实现
        /// </summary>
        public override void ReplacePlaceholder()
        {
                    
        }
        /// <summary>
        /// 重载 用DataTable填充 无占位符使用
        /// </summary>
        /// <param name="dataTable">数据表</param>
        public override void Fill(DataTable dataTable)
        {
            // Unlike the other Fill overloads, this adapter is kept in _adapter instead of being
            // disposed, so later Update calls can use its select command.
            _adapter = new OleDbDataAdapter(_selectCommandText,_connectionString);
            FillParameters(_adapter.SelectCommand);
            _adapter.Fill(dataTable);           
        }
        /// <summary>
        /// 重载 用DataTable填充 无占位符使用 有排序
        /// </summary>
        /// <param name="dataTable">数据表</param>
        /// <param name="sort">排序串</param>
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize,string keyColumn, string sort, out int recordCount)
        {
            // The sort text is stored on the instance, so it also applies to later paged fills
            // that do not pass one.
            this._sortText = sort;
            this.Fill(dataTable, pageIndex, pageSize, keyColumn, out recordCount);
        }
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount)
        {
            // Builds a page by exclusion: it takes pageSize rows whose key is not among the first
            // pageSize*(pageIndex-1) keys. For pageSize 10 and pageIndex 3 that is top 10 not in
            // top 20, which is rows 21 to 30. The sort text fills both {4} slots, so it must be a
            // full ORDER BY clause or empty. Page 1 gives top 0, which excludes nothing.
            string searchSql = "select top {0} * from ({1}) t1 where {2} not in(select top {3} {2} from({1}) t2 {4}) {4}";
            object[] values={pageSize,this._searchText,keyColumn,pageSize*(pageIndex-1),this._sortText};
            searchSql=String.Format(searchSql,values);
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(searchSql,_connectionString))
            {
                FillParameters(adapter.SelectCommand);
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataTable);
            }
            // The total comes from a separate query and connection and counts every row of the
            // search text, not just this page.
            recordCount = this.GetRecordCount();
        }

        /// <summary>
		/// 重载 用DataTable分页填充 无占位符使用 注意：ORDER BY 必需!!!
		/// </summary>
		/// <param name="dataTable">数据表</param>
		/// <param name="pageIndex">当前页码</param>
		/// <param name="pageSize">每页记录数目</param>
		public override void Fill(DataTable dataTable, int pageIndex, int pageSize)
		{
			using (OleDbDataAdapter adapter = new OleDbDataAdapter(this._selectCommandText,_connectionString))
			{
                FillParameters(adapter.SelectCommand);
				// Paging happens on the client: for page 3 of size 10, the first 20 rows are read
				// and discarded and up to 10 are kept.
				adapter.Fill((pageIndex - 1) * pageSize, pageSize, dataTable);
			}
		}

		/// <summary>
		/// 重载 用DataTable分页填充 无占位符使用 注意：ORDER BY 必需!!!
		/// </summary>
		/// <param name="dataTable">数据表</param>
		/// <param name="start">开始位置</param>
		/// <param name="recordNum">记录数</param>
		public override void Fill(int start, int recordNum, DataTable dataTable)
		{
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(this._selectCommandText, _connectionString))
			{
                FillParameters(adapter.SelectCommand);
				// start is a zero-based row offset; rows before it are read and skipped.
				adapter.Fill(start, recordNum, dataTable);
			}
		}

		/// <summary>
		/// 重载 用DataSet填充 无占位符使用
		/// </summary>
		/// <param name="dataSet">数据集</param>
		public override void Fill(DataSet dataSet)
		{
			using (OleDbDataAdapter adapter = new OleDbDataAdapter(this._selectCommandText, _connectionString))
			{
				// Only this overload applies the stored command type. The other overloads send
				// their text with the default Text type.
				adapter.SelectCommand.CommandType = this._commandType;
                FillParameters(adapter.SelectCommand);
				adapter.Fill(dataSet);
			}
		}

		/// <summary>
		/// 重载 用DataSet填充 无占位符使用
		/// </summary>
		/// <param name="dataSet">数据集</param>
		/// <param name="start">数据起始行</param>
		/// <param name="recordNum">获取行记录数</param>
		public override void Fill(DataSet dataSet, int start, int recordNum, string srcTable)
		{
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(_selectCommandText,_connectionString))
			{
                FillParameters(adapter.SelectCommand);
				// Rows go into the DataSet table named srcTable; the adapter creates that table if
				// it does not exist.
				adapter.Fill(dataSet, start, recordNum, srcTable);
			}
		}

        private void FillParameters(OleDbCommand selectCommand)
        {
            for (int i = 0; i < _parameters.Count; i++)
            {
                // OLE DB binds parameters by position to each ? marker. The p{i} names are only
                // labels, so list order must match marker order in the SQL.
                OleDbParameter dbParameter = new OleDbParameter(String.Format("p{0}", i), _parameters[i]);
                // The i-th type goes with the i-th value, so _paramTypes needs at least as many
                // entries as _parameters.
                dbParameter.DbType = _paramTypes[i];
                selectCommand.Parameters.Add(dbParameter);
            }
        }

        public override int GetRecordCount()
        {
            OleDbConnection cn = new OleDbConnection(_connectionString);
            // Wraps the search text as a derived table, so it must be a complete select; its
            // parameter values are attached to this command as well.
            string mySql = "select count(*) from (" + _searchText + ") t";
            OleDbCommand cm = new OleDbCommand(mySql, cn);
            FillParameters(cm);
            cn.Open();
            object ret;
            try
            {
                ret = cm.ExecuteScalar();
            }
            finally
            {
                cn.Close();
            }
            // Convert.ToInt32 accepts whichever numeric type the provider returns for count(*).
            return Convert.ToInt32(ret);
        }

        /// <summary>
        /// 从数据表中更新数据库
        /// </summary>
        /// <param name="dataTable">数据表</param>
        /// <returns>返回整型，表示受影响的记录数</returns>

        public override int Update(DataTable dataTable)
        {
            int ret = 0;
            // The builder attaches to _adapter and, during Update, generates any insert, update or
            // delete command that has not been set, based on the select command.
            OleDbCommandBuilder cb = new OleDbCommandBuilder(_adapter);
            if (dataTable.PrimaryKey.Length > 0)
            {
                //带主键
                try
                {
                    // Throws when the select command yields no key or unique column. The catch
                    // then reads the source schema into the table and installs the hand-built
                    // commands.
                    cb.GetUpdateCommand();
                }
                catch
                {
                    //没主键
                    _adapter.FillSchema(dataTable, SchemaType.Source);
                    // Update and delete commands set explicitly are used instead of
                    // builder-generated ones; inserts still come from the builder.
                    _adapter.UpdateCommand = this.GetUpdateCommand(dataTable);
                    _adapter.DeleteCommand = this.GetDeleteCommand(dataTable);
                }
            }
            else
            {
                _adapter.FillSchema(dataTable, SchemaType.Source);
                _adapter.UpdateCommand = this.GetUpdateCommand(dataTable);
                _adapter.DeleteCommand = this.GetDeleteCommand(dataTable);
            }
            // Returns the affected-row count the database reported across all inserts, updates and
            // deletes.
            ret = _adapter.Update(dataTable);
            return ret;
        }

        /// <summary>
        /// 从数据集中更新数据库
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <returns>返回整型，表示受影响的记录数</returns>
        public override int Update(DataSet dataSet)
        {
            int ret = 0;
            foreach (DataTable dataTable in dataSet.Tables)
            {
                // Sums the per-table counts. Every table goes through the same _adapter, so all of
                // them share the select command from the last Fill(DataTable).
                ret += Update(dataTable);
            }
            return ret;
        }

        /// <summary>
        /// 从数据集的某个数据表中更新数据库
        /// </summary>
        /// <param name="dataSet">数据集</param>
        /// <returns>返回整型，表示受影响的记录数</returns>
        public override int Update(DataSet dataSet, string srcTable)
        {
            if (dataSet.Tables.Contains(srcTable))
            {
                return Update(dataSet.Tables[srcTable]);
            }
            else
            {
                throw new Exception("未找到表[" + srcTable + "]");
            }
        }

        /// <summary>
        /// 从数据行集合中更新数据库
        /// </summary>
        /// <param name="dataRows">数据行集合</param>
        /// <returns>返回整型，表示受影响的记录数</returns>
        public override int Update(DataRow[] dataRows)
        {
            int ret = 0;
            // Returning here keeps dataRows[0] from being read on an empty array.
            if (dataRows.Length == 0)
            {
                //空行直接返回
                return 0;
            }
            OleDbCommandBuilder cb = new OleDbCommandBuilder(_adapter);
            // The commands are built from the first row's table, so all rows are treated as
            // belonging to it.
            DataTable table = dataRows[0].Table;
            if (table.PrimaryKey.Length > 0)
            {
                //带主键
                try
                {
                    cb.GetUpdateCommand();
                }
                catch
                {
                    //没主键
                    _adapter.UpdateCommand = this.GetUpdateCommand(table);
                    _adapter.DeleteCommand = this.GetDeleteCommand(table);
                }
            }
            else
            {
                _adapter.UpdateCommand = this.GetUpdateCommand(table);
                _adapter.DeleteCommand = this.GetDeleteCommand(table);
            }
            ret = _adapter.Update(dataRows);
            return ret;
        }

        /// <summary>
        /// Builds an update that matches on original values. SET lists each non-autoincrement
        /// column with its current value; WHERE compares each comparable column with its original
        /// value. For columns a (nullable) and b, the text is "update T set a=?,b=? where ((? = 1
        /// AND a IS NULL) OR (a = ?)) and (b = ?)". Parameters are added in marker order.
        /// </summary>
        private OleDbCommand GetUpdateCommand(DataTable table)
        {
            if (string.IsNullOrEmpty(table.TableName))
            {
                throw new Exception("表名未定义！");
            }
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = new OleDbConnection(_connectionString);
            StringBuilder updateSetClause = new StringBuilder();
            StringBuilder whereClause = new StringBuilder();
            string sqlU = "update {0} set {1} where {2}";
            string columnName;
            string updateSetString;
            string whereString;

            //update部分
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].AutoIncrement)
                {
                    //自动编号列为只读，不参与更新
                    continue;
                }
                columnName = table.Columns[i].ColumnName;
                updateSetClause.Append(string.Format("{0}=?,", columnName));
                cmd.Parameters.Add(string.Format("p{0}", i + 1),
                DataTypeConvert.GetOleDbType(table.Columns[i]),
                0,
                columnName).SourceVersion = DataRowVersion.Current;
            }

            //where部分
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];
                OleDbType dbType = DataTypeConvert.GetOleDbType(column);

                // Binary and long text columns are left out of matching, so rows are matched on
                // the remaining columns only; SET still writes them.
                if (dbType == OleDbType.Binary
                    || dbType == OleDbType.VarBinary
                    || dbType == OleDbType.LongVarBinary
                    || dbType == OleDbType.LongVarChar)
                {
                    continue;
                }
                columnName = column.ColumnName;

                if (whereClause.Length > 0)
                {
                    whereClause.Append(" and ");
                }
                if (column.AllowDBNull)
                {
                    // 原值为空时第一个参数为1，只匹配该列为空的记录
                    whereClause.AppendFormat("((? = 1 AND {0} IS NULL) OR ({0} = ?))", columnName);
                    // With SourceColumnNullMapping, this parameter is 1 when the original value is
                    // null and 0 otherwise. A null original therefore matches through IS NULL, and
                    // a non-null one through the equality.
                    OleDbParameter isNull = cmd.Parameters.Add(string.Format("n{0}", i), OleDbType.Integer, 0, columnName);
                    isNull.SourceVersion = DataRowVersion.Original;
                    isNull.SourceColumnNullMapping = true;
                }
                else
                {
                    whereClause.AppendFormat("({0} = ?)", columnName);
                }
                // Added after the null flag, so it binds to the second ? of the nullable test, or
                // to the only ? for a non-nullable column.
                cmd.Parameters.Add(string.Format("w{0}", i),
                    dbType,
                    0, columnName).SourceVersion = DataRowVersion.Original;
            }

            // Removes the trailing comma that the SET loop leaves after its last column.
            updateSetString = updateSetClause.ToString().TrimEnd(new char[] { ',' });
            whereString = whereClause.ToString();
            sqlU = string.Format(sqlU, table.TableName, updateSetString, whereString);
            cmd.CommandText = sqlU;
            return cmd;
        }

        /// <summary>
        /// Uses the same WHERE construction as GetUpdateCommand, so a row is deleted only if every
        /// comparable column still holds its original value. When no row matches, the data adapter
        /// raises a concurrency error.
        /// </summary>
        private OleDbCommand GetDeleteCommand(DataTable table)
        {
            if (string.IsNullOrEmpty(table.TableName))
            {
                throw new Exception("表名未定义！");
            }
            string tableName = table.TableName;
            string columnName;
            OleDbCommand cmd = new OleDbCommand();
            // The command gets its own connection, which the data adapter opens and closes during
            // Update.
            cmd.Connection = new OleDbConnection(_connectionString);
            StringBuilder whereClause = new StringBuilder();
            string sql = "";

            //where部分
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];
                OleDbType dbType = DataTypeConvert.GetOleDbType(column);

                if (dbType == OleDbType.Binary
                    || dbType == OleDbType.VarBinary
                    || dbType == OleDbType.LongVarBinary
                    || dbType == OleDbType.LongVarChar)
                {
                    continue;
                }

                columnName = column.ColumnName;

                if (whereClause.Length > 0)
                {
                    whereClause.Append(" and ");
                }
                if (column.AllowDBNull)
                {
                    // 原值为空时第一个参数为1，只匹配该列为空的记录
                    whereClause.AppendFormat("((? = 1 AND {0} IS NULL) OR ({0} = ?))", columnName);
                    OleDbParameter isNull = cmd.Parameters.Add(string.Format("n{0}", i), OleDbType.Integer, 0, columnName);
                    isNull.SourceVersion = DataRowVersion.Original;
                    isNull.SourceColumnNullMapping = true;
                }
                else
                {
                    whereClause.AppendFormat("({0} = ?)", columnName);
                }
                cmd.Parameters.Add(string.Format("w{0}", i),
                    dbType,
                    0, columnName).SourceVersion = DataRowVersion.Original;
            }
            sql = "delete from {0} where {1}";
            cmd.CommandText = string.Format(sql, tableName, whereClause.ToString());
            return cmd;
        }

    }

}
