using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using MySql.Data.MySqlClient;

namespace altaTec.Data.MySql
{
    class eMySqlDataAdapter:eDataAdapter
    {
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
                _selectCommandText = _regexPlaceholder.Replace(_selectCommandText, string.Format(":p{0} ", i_param), 1);
                i_param++;
            }
        }

        public override void Fill(DataTable dataTable)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                adapter.SelectCommand.CommandType = _commandType;

                FillParameters(adapter.SelectCommand);

                adapter.Fill(dataTable);
            }

        }

        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, string sort, out int recordCount)
        {
            this.Fill(dataTable, pageIndex, pageSize, keyColumn, out recordCount);
        }

        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount)
        {
            string sql = "select top {0} * from ({1}) t1 where {2} not in(select top {3} {2} from({1}) t2 {4}) {4}";

            sql = string.Format(sql, pageSize, _searchText, keyColumn, pageSize * (pageIndex - 1),_sortText);

            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, _connectionString))
            {
                FillParameters(adapter.SelectCommand);

                adapter.Fill(dataTable);
            }
            recordCount = GetRecordCount();
        }

        public override void Fill(DataTable dataTable, int pageIndex, int pageSize)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {

                FillParameters(adapter.SelectCommand);

                adapter.Fill(pageSize * (pageIndex - 1), pageSize, dataTable);
            }

        }

        public override void Fill(int start, int recordNum, DataTable dataTable)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                FillParameters(adapter.SelectCommand);

                adapter.Fill(start, recordNum, dataTable);
            }
        }

        public override void Fill(DataSet dataSet)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                FillParameters(adapter.SelectCommand);

                adapter.Fill(dataSet);
            }
        }

        public override void Fill(DataSet dataSet, int start, int recordNum, string srcTable)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(_selectCommandText, _connectionString))
            {
                FillParameters(adapter.SelectCommand);

                adapter.Fill(dataSet, start, recordNum, srcTable);
            }
        }

        private void FillParameters(MySqlCommand selectCommand)
        {
            for (int i = 0; i < _parameters.Count; i++)
            {
                MySqlParameter param = new MySqlParameter(string.Format("p{0}", i), _parameters[i]);
                param.DbType = _paramTypes[i];
                selectCommand.Parameters.Add(param);
            }
        }

        public override int GetRecordCount()
        {
            MySqlConnection connection = new MySqlConnection(_connectionString);
            string cmdText = "select count(*) from (" + _searchText + ") t" ;

            MySqlCommand command = new MySqlCommand(cmdText, connection);

            FillParameters(command);

            connection.Open();
            object ret = command.ExecuteScalar();
            connection.Close();
            return Convert.ToInt32(ret);
        }
    }
}
