/*
 * Checks, with no server, the schema model behind DDL generation. DatabaseTable and DatabaseColumn
 * keep their own edit state, and TableBuilder turns that state into create, rename and alter
 * statements. SQL Server syntax is the default; Oracle applies once DbType is set. Further tests
 * cover the catalog classes (DatabaseObjectReader, DatabaseInfo, DatabaseObject), the type maps
 * and enum name conversions. They also cover Oracle placeholder rewriting and how eDataAdapter
 * splits a query into search and sort parts. ItemTable builds a fresh shared table for each test
 * that needs one.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;
using altaTec.Data;
using altaTec.Data.Oracle;
using Xunit;

namespace altaTec.Data.Tests
{
    /// <summary>
    /// DDL, the catalog model and the type conversions: no server needed.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Four columns: id and name added by type, qty with a literal default, and created as not
        /// null with a SysDate default that each dialect translates.
        /// </summary>
        private static DatabaseTable ItemTable()
        {
            DatabaseTable table = new DatabaseTable("item");
            table.AddColumn("id", "int");
            table.AddColumn("name", "varchar", 20);
            DatabaseColumn qty = new DatabaseColumn("qty", "numeric");
            qty.DefaultValue = "0";
            table.Columns.Add(qty);
            DatabaseColumn created = new DatabaseColumn("created", "datetime");
            created.IsNull = false;
            created.DefaultValue = "SysDate";
            table.Columns.Add(created);
            return table;
        }

        [Fact]
        public void CreateTableSqlForSqlServerWritesDefaultValues()
        {
            // numeric with no length becomes numeric(19,0), a default goes in default(...) before
            // the null clause, and SysDate becomes getdate() on SQL Server.
            Assert.Equal("Create table item(id int null ,name varchar(20) null ,qty numeric(19,0) default(0) null ,created datetime default(getdate()) not null )",
                new TableBuilder(ItemTable()).GetCreateTableSQL());
        }

        [Fact]
        public void CreateTableSqlForOracle()
        {
            DatabaseTable table = ItemTable();
            TableBuilder builder = new TableBuilder(table);
            // Setting DbType after construction switches the dialect for later calls: int becomes
            // number, varchar varchar2, datetime date and SysDate sysdate.
            builder.DbType = DatabaseTypeEnum.Oracle;
            Assert.Equal("Create table item(id number null ,name varchar2(20) null ,qty numeric(19,0) default(0) null ,created date default(sysdate) not null )",
                builder.GetCreateTableSQL());
            // The builder sees a rename made after it was created and still uses the old name item
            // in the statement.
            table.TableName = "goods";
            Assert.Equal("alter table item rename to goods", builder.GetRenameTableSQL());
        }

        [Fact]
        public void AlterTableSqlAfterRenameRetypeDropAndAdd()
        {
            DatabaseTable table = ItemTable();
            foreach (DatabaseColumn column in table.Columns)
            {
                // Marks every column unchanged, so only edits after this point produce statements;
                // with nothing edited the list is empty.
                column.ResetState();
            }
            TableBuilder builder = new TableBuilder(table);
            Assert.Empty(builder.GetAlterTableSQL());
            table.TableName = "goods";
            ((DatabaseColumn)table.Columns[0]).Type = "BIGINT";
            ((DatabaseColumn)table.Columns[1]).Name = " title ";
            // Drop succeeds on a column that was reset, that is, one taken as already existing.
            Assert.True(((DatabaseColumn)table.Columns[2]).Drop());
            // A column added after the reset counts as new and yields an add statement.
            table.AddColumn("note", "text");
            Assert.True(builder.TableNameUpdated);
            Assert.Equal("sp_rename 'item','goods'", builder.GetRenameTableSQL());
            // The table rename comes first, then one group per column in table order, all using
            // the new table name. The uppercase BIGINT is written lowercase. The renamed column
            // gets a rename plus an alter column even though its type did not change.
            Assert.Equal(new[]
            {
                "sp_rename 'item','goods'",
                "alter table goods alter column id bigint null",
                "sp_rename 'goods.name','title','COLUMN'",
                "alter table goods alter column title varchar(20) null",
                "alter table goods drop column qty",
                "alter table goods add note text null",
            }, builder.GetAlterTableSQL());
            // Changing only the dialect yields the same edits in Oracle syntax, so the statements
            // are built from the current state on each call.
            builder.DbType = DatabaseTypeEnum.Oracle;
            Assert.Equal(new[]
            {
                "alter table item rename to goods",
                "alter table goods modify id number null",
                "alter table goods rename column name to title",
                "alter table goods modify title varchar2(20) null",
                "alter table goods drop column qty",
                "alter table goods add note text null",
            }, builder.GetAlterTableSQL());
        }

        [Fact]
        public void ColumnStateRules()
        {
            // A new column cannot be dropped: Drop returns false and the state stays New.
            DatabaseColumn column = new DatabaseColumn("code");
            column.Length = 10;
            Assert.Equal(EditStateEnum.New, column.State);
            Assert.False(column.Drop());
            Assert.Equal(EditStateEnum.New, column.State);
            column.ResetState();
            // After a reset a type change marks the column Updated; INT fixes the length at 4, and
            // a later Length of 99 is ignored.
            column.Type = "INT";
            Assert.Equal(EditStateEnum.Updated, column.State);
            Assert.Equal(4, column.Length);
            column.Length = 99;
            Assert.Equal(4, column.Length);
            // An Updated column cannot be dropped either; only a reset, unchanged column can.
            Assert.False(column.Drop());
            column.ResetState();
            Assert.True(column.Drop());
            Assert.Equal(EditStateEnum.Deleted, column.State);
            // Once Deleted, a type change leaves the state alone but still applies varchar's
            // default length of 50, and Length can be set again.
            column.Type = "varchar";
            Assert.Equal(EditStateEnum.Deleted, column.State);
            Assert.Equal(50, column.Length);
            column.Length = 12;
            Assert.Equal(12, column.Length);
        }

        [Fact]
        public void ObjectReaderFillsAndFinds()
        {
            DataTable rows = new DataTable();
            rows.Columns.Add("name");
            rows.Columns.Add("type");
            rows.Rows.Add("orders", "TABLE");
            rows.Rows.Add("v_orders", "v");
            rows.Rows.Add("items", "U");
            rows.Rows.Add("syn", "SYNONYM");
            DatabaseObjectReader reader = new DatabaseObjectReader();
            // Fill reads a name and a type from each row; TABLE, U and SYNONYM all become Table,
            // and v becomes View.
            reader.Fill(rows);
            Assert.Equal(new[] { DatabaseObjectTypeEnum.Table, DatabaseObjectTypeEnum.View, DatabaseObjectTypeEnum.Table, DatabaseObjectTypeEnum.Table },
                new[] { reader.Objects[0].Type, reader.Objects[1].Type, reader.Objects[2].Type, reader.Objects[3].Type });
            Assert.True(reader.Exist("v_orders"));
            // Exist compares names case-sensitively, so ORDERS does not find orders.
            Assert.False(reader.Exist("ORDERS"));
            // The default query starts with a SQL Server style select; Oracle reads from tab, and
            // MySQL gets the same query as the default.
            Assert.StartsWith("select name,case xtype", reader.QuerySql);
            reader.DbType = DatabaseTypeEnum.Oracle;
            Assert.Equal("select tname,tabtype from tab", reader.GetQuerySql());
            reader.DbType = DatabaseTypeEnum.MySQL;
            Assert.StartsWith("select name,case xtype", reader.GetQuerySql());
        }

        [Fact]
        public void DatabaseInfoAndObjects()
        {
            // The explicit Oracle type wins over the sqloledb provider in the connection string,
            // while Database is still parsed from that string.
            DatabaseInfo info = new DatabaseInfo("1", "main", DatabaseTypeEnum.Oracle, "Provider=sqloledb;Server=s;Database=d");
            Assert.Equal(DatabaseTypeEnum.Oracle, info.DbType);
            Assert.Equal("d", info.ConnectionInfo.Database);
            info.AddDatabaseObject("orders", "view");
            info.AddDatabaseObject("odd", "sequence");
            Assert.Equal(DatabaseObjectTypeEnum.View, info.DatabaseObjects[0].Type);
            // An object type name it does not know gives Null rather than an exception.
            Assert.Equal(DatabaseObjectTypeEnum.Null, info.DatabaseObjects[1].Type);

            DatabaseObject obj = new DatabaseObject("Orders", DatabaseObjectTypeEnum.Table);
            // Desc2 is the name alone until Desc is set, then Name[Desc].
            Assert.Equal("Orders", obj.Desc2);
            obj.Desc = "订单";
            Assert.Equal("Orders[订单]", obj.Desc2);
            // PrimaryKeyArray is null until PrimaryKey is set, then splits on both commas and
            // semicolons.
            Assert.Null(obj.PrimaryKeyArray);
            obj.PrimaryKey = "a,b;c";
            Assert.Equal(new[] { "a", "b", "c" }, obj.PrimaryKeyArray);
        }

        [Fact]
        public void TypeConvertorMapsBothWays()
        {
            Assert.Equal(typeof(int), TypeConvertor.ToNetType(DbType.Int32));
            // Fixed-length ANSI strings map to string, but string maps back to DbType.String, so
            // the two maps differ for strings.
            Assert.Equal(typeof(string), TypeConvertor.ToNetType(DbType.AnsiStringFixedLength));
            Assert.Equal(DbType.Decimal, TypeConvertor.ToDbType(typeof(decimal)));
            Assert.Equal(DbType.String, TypeConvertor.ToDbType(typeof(string)));
            Assert.Equal(DbType.Byte, TypeConvertor.ToDbType(typeof(byte)));
            Assert.Equal(typeof(byte), TypeConvertor.ToNetType(DbType.Byte));
            Assert.Equal(typeof(float), TypeConvertor.ToNetType(DbType.Single));
            // DbType.Time and TimeSpan have no entry, and each throws a plain Exception with its
            // own message.
            Assert.Equal("Referenced an unsupported DbType", Assert.Throws<Exception>(() => TypeConvertor.ToNetType(DbType.Time)).Message);
            Assert.Equal("Referenced an unsupported Type", Assert.Throws<Exception>(() => TypeConvertor.ToDbType(typeof(TimeSpan))).Message);
        }

        [Fact]
        public void ProviderTypesOfColumns()
        {
            Assert.Equal(OleDbType.VarChar, DataTypeConvert.GetOleDbType(typeof(string), 50));
            // Long strings switch to long types: 10000 characters gives LongVarChar, and 20000
            // gives Text on SQL Server.
            Assert.Equal(OleDbType.LongVarChar, DataTypeConvert.GetOleDbType(typeof(string), 10000));
            Assert.Equal(OleDbType.VarBinary, DataTypeConvert.GetOleDbType(new DataColumn("b", typeof(byte[]))));
            Assert.Equal(SqlDbType.Text, DataTypeConvert.GetSqlDbType(typeof(string), 20000));
            Assert.Equal(SqlDbType.VarBinary, DataTypeConvert.GetSqlDbType(new DataColumn("b", typeof(byte[]))));
            Assert.Equal(SqlDbType.Float, DataTypeConvert.GetSqlDbType(typeof(double), 0));
            Assert.Equal(OracleType.Blob, DataTypeConvert.GetOracleDbType(new DataColumn("b", typeof(byte[]))));
            // For Oracle the cut lies between 4000 characters (VarChar) and 4001 (NClob).
            Assert.Equal(OracleType.NClob, DataTypeConvert.GetOracleDbType(typeof(string), 10000));
            Assert.Equal(OracleType.NClob, DataTypeConvert.GetOracleDbType(typeof(string), 4001));
            Assert.Equal(OracleType.VarChar, DataTypeConvert.GetOracleDbType(typeof(string), 4000));
            Assert.Equal(OracleType.Number, DataTypeConvert.GetOracleDbType(typeof(decimal), 0));
            Assert.Equal(TypeCode.Int32, DataTypeConvert.GetTypeCode(typeof(int)));
            // Guid is unmapped in all three provider maps, and each throws an Exception with the
            // message err.
            Assert.Equal("err", Assert.Throws<Exception>(() => DataTypeConvert.GetOleDbType(typeof(Guid), 0)).Message);
            Assert.Equal("err", Assert.Throws<Exception>(() => DataTypeConvert.GetSqlDbType(typeof(Guid), 0)).Message);
            Assert.Equal("err", Assert.Throws<Exception>(() => DataTypeConvert.GetOracleDbType(typeof(Guid), 0)).Message);
        }

        [Fact]
        public void EnumNameConversions()
        {
            Assert.Equal(DatabaseTypeEnum.Oracle, DatabaseTypeConvert.ToEnum("oracle"));
            Assert.Equal(DatabaseTypeEnum.Null, DatabaseTypeConvert.ToEnum("informix"));
            Assert.Equal("MySQL", DatabaseTypeConvert.ToString(DatabaseTypeEnum.MySQL));
            // The lists hold seven database type names and six object type names.
            Assert.Equal(7, DatabaseTypeConvert.DBType.Length);
            Assert.Equal(DatabaseObjectTypeEnum.Procedure, DatabaseObjectTypeConvert.ToEnum("PROCEDURE"));
            // Unknown names give the Null member rather than throwing; oracle and PROCEDURE show
            // that the matching ignores case.
            Assert.Equal(DatabaseObjectTypeEnum.Null, DatabaseObjectTypeConvert.ToEnum("sequence"));
            Assert.Equal("Trigger", DatabaseObjectTypeConvert.ToString(DatabaseObjectTypeEnum.Trigger));
            Assert.Equal(6, DatabaseObjectTypeConvert.DboType.Length);
        }

        [Fact]
        public void OracleParamTranslate()
        {
            // Each ? becomes :p0, :p1 and so on in order of appearance, and the spacing around it
            // is kept.
            Assert.Equal("select * from t where a= :p0 and b>:p1 and c=:p2", OracleCommon.ParamTranslate("select * from t where a= ? and b>? and c=?"));
            // A ? inside quotes stays literal and takes no parameter number.
            Assert.Equal("update t set a='?' where b=:p0", OracleCommon.ParamTranslate("update t set a='?' where b=?"));
            Assert.Equal("insert into t(a,b,c) values(:p0,:p1, :p2)", OracleCommon.ParamTranslate("insert into t(a,b,c) values(?,?, ?)"));
        }

        [Theory]
        [InlineData("mssql", "select * from t where a=@p0  and b=@p1  order by a")]
        [InlineData("oracle", "select * from t where a=:p0  and b=:p1  order by a")]
        [InlineData("mysql", "select * from t where a=@p0  and b=@p1  order by a")]
        public void AdapterPlaceholders(string provider, string expected)
        {
            // An empty connection string is enough, since building the adapter and rewriting
            // placeholders needs no server. Each ? becomes @pN, or :pN for oracle, followed by a
            // space, hence the double spaces in the expected text.
            eDataAdapter adapter = new eDbManager("", provider).CreateDataAdapter();
            // Setting SelectCommandText rewrites the placeholders, and the rewritten query is read
            // back through CommandText.
            adapter.SelectCommandText = "select * from t where a=? and b=? order by a";
            Assert.Equal(expected, adapter.CommandText);
        }

        /// <summary>Shows the parts that CommandText splits the query into.</summary>
        private class SplitAdapter : eDataAdapter
        {
            /// <summary>
            /// Exposes the protected fields that the base CommandText setter fills.
            /// </summary>
            public string Search { get { return _searchText; } }
            public string Sort { get { return _sortText; } }
            public override string ConnectionString { get; set; }
            /// <summary>
            /// Empty overrides, since only the base CommandText setter is exercised.
            /// </summary>
            public override void ReplacePlaceholder() { }
            public override void Fill(DataTable dataTable) { }
            public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, string sort, out int recordCount) { recordCount = 0; }
            public override void Fill(DataTable dataTable, int pageIndex, int pageSize, string keyColumn, out int recordCount) { recordCount = 0; }
            public override void Fill(DataTable dataTable, int pageIndex, int pageSize) { }
            public override void Fill(int start, int recordNum, DataTable dataTable) { }
            public override void Fill(DataSet dataSet, int start, int recordNum, string srcTable) { }
            public override void Fill(DataSet dataSet) { }
            public override int GetRecordCount() { return 0; }
            public override int Update(DataTable dataTable) { return 0; }
            public override int Update(DataSet dataSet) { return 0; }
            public override int Update(DataSet dataSet, string srcTable) { return 0; }
            public override int Update(DataRow[] dataRows) { return 0; }
        }

        [Fact]
        public void CommandTextSplitsOffTheSort()
        {
            SplitAdapter adapter = new SplitAdapter();
            // A newline before ORDER and two spaces inside ORDER BY still split off the sort; it
            // comes back lowercase with single spaces and the search part is trimmed.
            adapter.CommandText = "select * from t\nORDER  BY a desc";
            Assert.Equal("select * from t", adapter.Search);
            Assert.Equal("order by a desc", adapter.Sort);
            // Here "order by" appears only inside the word border, so nothing is split off and
            // Sort is empty.
            adapter.CommandText = "select border by from t";
            Assert.Equal("select border by from t", adapter.Search);
            Assert.Equal("", adapter.Sort);
        }
    }
}
