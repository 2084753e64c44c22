using System;
using System.Data;
using System.Data.OracleClient;

namespace altaTec.Data {
    internal class eOracleDataAdapter : eDataAdapter {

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
            int i = 0;
            while (_regexPlaceholder.IsMatch(_selectCommandText)) {
                _selectCommandText = _regexPlaceholder.Replace(_selectCommandText, string.Format(":p{0} ", i), 1);
                i++;
            }
        }

        /// <summary>
        /// 加载数据集
        /// </summary>
        /// <param name="dataTable">要加载的数据集</param>
        public override void Fill(DataTable dataTable) {
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
                adapter.SelectCommand.CommandType = _commandType;
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataTable);
            }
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
            Fill(dataTable, pageIndex, pageSize, keyColumn, out recordCount);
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
            string cmd = "select top {0} * from ({1}) t1 where {2} not in(select top {3} {2} from({1}) t2 {4}) {4}";
            object[] para = { pageSize, _searchText, keyColumn, pageSize * (pageIndex - 1), _sortText };
            cmd = string.Format(cmd, para);

            using (OracleDataAdapter adapter = new OracleDataAdapter(cmd, _connectionString)) {
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataTable);
            }

            recordCount = GetRecordCount();
        }

        /// <summary>
        /// 根据页索引加载当前页的记录
        /// </summary>
        /// <param name="dataTable">要加载的数据集</param>
        /// <param name="pageIndex">页索引（从 1 开始）</param>
        /// <param name="pageSize">每页记录数</param>
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize) {
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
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
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
                FillParameters(adapter.SelectCommand);
                adapter.Fill(start, recordNum, dataTable);
            }
        }

        /// <summary>
        /// 加载 DataSet
        /// </summary>
        /// <param name="dataSet">要加载的 DataSet</param>
        public override void Fill(DataSet dataSet) {
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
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
            using (OracleDataAdapter adapter = new OracleDataAdapter(_selectCommandText, _connectionString)) {
                FillParameters(adapter.SelectCommand);
                adapter.Fill(dataSet, start, recordNum, srcTable);
            }
        }
        /// <summary>
        /// 填充数据库命令参数
        /// </summary>
        private void FillParameters(OracleCommand selectCommand) {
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
            OracleConnection cn = new OracleConnection(_connectionString);
            string cmd = "select count(*) from (" + _searchText + ") t";
            OracleCommand sqlCmd = new OracleCommand(cmd, cn);
            FillParameters(sqlCmd);
            cn.Open();
            object objRet = sqlCmd.ExecuteScalar();
            cn.Close();
            return Convert.ToInt32(objRet);
        }
    }
}
