/*
 * Base for provider-specific data adapters. It keeps a select command and its positional
 * parameters, and subclasses supply filling, counting, paging and updating. Setting either
 * command-text property stores the text and runs Pretreat right away. Pretreat first calls the
 * subclass's ReplacePlaceholder, then splits the result into a search part and an "order by" part
 * for paged queries. Parameters live in two parallel lists, one of values and one of DbTypes, and
 * each add or clear method keeps them the same length.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace altaTec.Data
{
    /// <summary>
    /// 数据适配器
    /// </summary>
    public abstract class eDataAdapter : eIDataAdapter
    {
        public abstract string ConnectionString { get; set;}

        /// <summary>
        /// Shares its backing field and its preprocessing with SelectCommandText, so the two are
        /// interchangeable.
        /// </summary>
        public string CommandText
        {
            get { return _selectCommandText; }
            set
            {
                _selectCommandText = value;
                Pretreat();
            }
        }
        public string SelectCommandText
        {
            get { return _selectCommandText; }
            set
            {
                _selectCommandText = value;
                Pretreat();
            }
        }
        public CommandType CommandType
        {
            get { return _commandType; }
            set { _commandType = value; }
        }

        protected string _connectionString;

        protected string _selectCommandText;
        protected string _searchText;
        protected string _sortText;
        /// <summary>
        /// Values of the positional parameters; index i here matches index i in _paramTypes.
        /// </summary>
        protected IList<object> _parameters = new List<object>();
        protected IList<DbType> _paramTypes = new List<DbType>();

        public void AddParameters(params object[] args)
        {
            // Replaces any earlier parameters rather than appending. A null argument gets
            // DbType.Object because it has no runtime type to map.
            _parameters = new List<object>(args);
            _paramTypes.Clear();
            foreach (object o in args)
            {
                _paramTypes.Add(o == null ? DbType.Object : TypeConvertor.ToDbType(o.GetType()));
            }
        }
        /// <summary>
        /// Appends one value with an explicit type, so calls made after AddParameters extend that
        /// list.
        /// </summary>
        public void AddParameter(DbType paramType, object value)
        {
            _parameters.Add(value);
            _paramTypes.Add(paramType);
        }
        public void AddParameter(string paramType, object value)
        {
            AddParameter(DataCommon.ToDbType(paramType), value);
        }
        public void ClearParameters()
        {
            _parameters.Clear();
            _paramTypes.Clear();
        }

        protected CommandType _commandType = CommandType.Text;
        /// <summary>
        /// Matches each single literal question mark.
        /// </summary>
        protected Regex _regexPlaceholder = new Regex("[?]");

        public abstract void Fill(DataTable dataTable);
        public abstract void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, string sort, out int recordCount);
        public abstract void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount);
        public abstract void Fill(DataTable dataTable, int pageIndex, int pageSize);
        public abstract void Fill(int start,int recordNum, DataTable dataTable);
        public abstract void Fill(DataSet dataSet,int start,int recordNum,string srcTable);
        public abstract void Fill(DataSet dataSet);

        /// <summary>
        /// Example, assuming ReplacePlaceholder leaves the text unchanged: "select * from t where
        /// a=? order by id desc" yields _searchText "select * from t where a=?" and _sortText
        /// "order by id desc". The match ignores case and needs whitespace on both sides.
        /// </summary>
        private void Pretreat()
        {
            ReplacePlaceholder();
            Regex regex = new Regex(@"\s+order\s+by\s+", RegexOptions.IgnoreCase);
            if (regex.IsMatch(_selectCommandText))
            {
                string[] parts = regex.Split(_selectCommandText);
                _searchText = parts[0];
                // Split drops the matched words and their spacing, so they are put back here as a
                // normalized "order by " prefix.
                _sortText = "order by " + parts[1];
            }
            else
            {
                // Without a sort clause, the whole command is the search part and the sort part is
                // empty.
                _searchText = _selectCommandText;
                _sortText = "";
            }
        }
        public abstract void ReplacePlaceholder();
        public abstract int GetRecordCount();
        public abstract int Update(DataTable dataTable);
        public abstract int Update(DataSet dataSet);
        public abstract int Update(DataSet dataSet,string srcTable);
        public abstract int Update(DataRow[] dataRows);
    }
}
