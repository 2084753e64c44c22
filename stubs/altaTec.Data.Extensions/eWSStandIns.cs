// Stand-in for the maker's assembly altaTec.Data.Extensions and the database web service behind it,
// which cannot be had here. eDbManager loads these classes by name for the web-service providers
// (emisdbservice-sql/-oracle, emisdbservice2-sql/-oracle). They keep what eDbManager sets
// (ConnectionString, SecurityCode, ConnectionId) and let its code run: OpenConnection and
// CloseConnection succeed, TryConnection is false, TryConnect says that no database web service
// is reachable, and every other member throws NotSupportedException. They reach no service.
using System;
using System.Data;
using System.Data.Common;
using altaTec.WS;

namespace altaTec.Data
{
    public abstract class eWSStandInDbOperator : eDbOperator, IWSDbOperator
    {
        private string _securityCode;

        public string SecurityCode { set { _securityCode = value; } }

        public int ConnectionId { get; set; }

        public override void OpenConnection() { }

        public override void CloseConnection() { }

        public override bool TryConnection() => false;

        public override string TryConnect() => "No database web service is reachable at " + ConnectionString + " (stand-in for altaTec.Data.Extensions)";

        internal static NotSupportedException No() => new NotSupportedException("stand-in for altaTec.Data.Extensions: no database web service here");

        public override bool EnabledTrans { get => throw No(); set => throw No(); }
        public override bool IsTrans => throw No();
        public override eDatabaseTypes DbType => throw No();
        public override void BeginTrans() => throw No();
        public override void BeginTrans(IsolationLevel level) => throw No();
        public override void CommitTrans() => throw No();
        public override void RollbackTrans() => throw No();
        public override int ExecuteNonQuery(string sql) => throw No();
        public override DbDataReader ExecuteReader(string sql) => throw No();
        public override DbDataReader ExecuteReader(string sql, CommandBehavior behavior) => throw No();
        public override DbDataReader ExecuteReader(string sql, CommandType commandType) => throw No();
        public override DbDataReader ExecuteReader(string sql, CommandType commandType, CommandBehavior behavior) => throw No();
        public override object ExecuteScalar(string sql) => throw No();
        public override object ExecuteScalar(string sql, params object[] args) => throw No();
        public override int ExecuteProcedure(string procedureName, params object[] args) => throw No();
        public override DataTable ExecuteProcedureTable(string procedureName, params object[] args) => throw No();
        public override DataTable ExecuteTable(string sql) => throw No();
        public override DataTable ExecuteTable(string sql, CommandType commandType) => throw No();
        public override DataTable ExecuteTable(string sql, CommandType commandType, params object[] args) => throw No();
        public override DataSet ExecuteTables(params string[] sqls) => throw No();
        public override void Save(DataTable dTable, string tableName, string primaryKey) => throw No();
        public override void Save(DataTable dTable) => throw No();
        public override void Save(DataSet dSet) => throw No();
        public override DataTable ExecuteSchema(string commandText) => throw No();
        public override void SaveNewest(DataTable dTable, string tableName, string primaryKey) => throw No();
        public override void Write(DataTable dTable) => throw No();
        public override void Write(DataTable dTable, string tableName, string primaryKey) => throw No();
        public override void Rewrite(DataTable dTable, string tableName, string primaryKey) => throw No();
        public override void Rewrite(DataTable dTable, string tableName, string keyColumnName, params object[] keyValues) => throw No();
        public override void Rewrite(DataTable dTable) => throw No();
        public override void Append(DataTable dTable, string tableName) => throw No();
        public override void Append(DataTable dTable) => throw No();
        public override void BulkCopy(DataTable dTalbe) => throw No();
        public override void BulkCopy(DataTable dTable, string tableName) => throw No();
        public override int Delete(string tableName, string primaryKey, params object[] keyValue) => throw No();
        public override void Update(DataRow row, string tableName, string primaryKey) => throw No();
        public override int Insert(string tableName, string[] columns, object[] values) => throw No();
        public override int Update(string tableName, string[] columns, object[] values, string where) => throw No();
        public override int Update(string tableName, string[] columns, object[] values, string primaryKey, params object[] keyValue) => throw No();
        public override int ExecuteNonQuery(string sql, params object[] values) => throw No();
        public override DataTable GetTableSchema(string tableName) => throw No();
        public override DataTable GetTableSchema(string tableName, CommandBehavior behavior) => throw No();
        public override void CheckTableSchema(DataTable table, string tableName) => throw No();
        public override DataSet Query(params string[] sqls) => throw No();
        public override bool Exists(string name) => throw No();
        public override string[] GetTables() => throw No();
        public override string[] GetDataSources() => throw No();
        public override DataTable GetDbObjects() => throw No();
        public override DataTable GetDbObjects(bool tables, bool views, bool procs) => throw No();
        public override byte[] Download(string fileName) => throw No();
        public override string Upload(byte[] fileStream, string fileName) => throw No();
        public override int GetMaxID(string tableName, string keyField) => throw No();
        public override DateTime GetDbDate() => throw No();
        protected override void LocalTransBegin() => throw No();
        protected override void LocalTransCommit() => throw No();
        protected override void LocalTransRollback() => throw No();
        protected override void LocalTransReset() => throw No();
    }

    public class eWSSQLDbOperator : eWSStandInDbOperator { }

    public class eWSOracleDbOperator : eWSStandInDbOperator { }

    public class eWS2SQLDbOperator : eWSStandInDbOperator { }

    public class eWS2OracleDbOperator : eWSStandInDbOperator { }

    public class eWSDataAdapter : eDataAdapter, IWSDbOperator
    {
        private string _securityCode;

        public string SecurityCode { set { _securityCode = value; } }

        public int ConnectionId { get; set; }

        public override string ConnectionString { get => _connectionString; set => _connectionString = value; }

        private static NotSupportedException No() => eWSStandInDbOperator.No();

        public override void ReplacePlaceholder() => throw No();
        public override void Fill(DataTable dataTable) => throw No();
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, string sort, out int recordCount) => throw No();
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount) => throw No();
        public override void Fill(DataTable dataTable, int pageIndex, int pageSize) => throw No();
        public override void Fill(int start, int recordNum, DataTable dataTable) => throw No();
        public override void Fill(DataSet dataSet, int start, int recordNum, string srcTable) => throw No();
        public override void Fill(DataSet dataSet) => throw No();
        public override int GetRecordCount() => throw No();
        public override int Update(DataTable dataTable) => throw No();
        public override int Update(DataSet dataSet) => throw No();
        public override int Update(DataSet dataSet, string srcTable) => throw No();
        public override int Update(DataRow[] dataRows) => throw No();
    }
}
