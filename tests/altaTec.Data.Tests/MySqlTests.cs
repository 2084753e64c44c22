/*
 * Integration tests that drive eDbOperator, eDataAdapter and eDbWriter against a live MySQL server
 * reached through environment variables. The static helpers build a manager from those variables,
 * recreate a fixed three-column table, build matching in-memory DataTables and render stored rows
 * as one compact string. Each test seeds its own table, calls one operator or adapter method and
 * compares the rendered result with an expected string. Every test uses a distinct table name, and
 * the xunit collection keeps these tests from running in parallel with others that share the
 * server.
 */
using System;
using System.Data;
using altaTec.Data;
using Xunit;

namespace altaTec.Data.Tests
{
    /// <summary>
    /// The MySQL provider against the MariaDB that .ci/run starts (ALTATEC_MYSQL_* variables).
    /// </summary>
    [Collection("mariadb")]
    public class MySqlTests
    {
        /// <summary>
        /// Reads a required setting; an unset or empty variable fails at once with an
        /// InvalidOperationException naming it, so a null never reaches the connection code.
        /// </summary>
        public static string Env(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException(name + " is not set: run the tests through .ci/run");
            }
            return value;
        }

        /// <summary>
        /// Builds a manager for the mysql provider from the server, database and user variables; a
        /// non-null password replaces the configured one, which
        /// TryConnectAnswersOkOrTheServersMessage uses to force a login failure.
        /// </summary>
        public static eDbManager Manager(string password = null)
        {
            return new eDbManager(Env("ALTATEC_MYSQL_SERVER"), Env("ALTATEC_MYSQL_DATABASE"),
                Env("ALTATEC_MYSQL_USER"), password ?? Env("ALTATEC_MYSQL_PASSWORD"), "mysql");
        }

        /// <summary>Creates the table anew as (id int key, name varchar(50), qty int).</summary>
        public static eDbOperator NewTable(string table)
        {
            eDbOperator op = Manager().CreateDbOperator();
            // Dropping first replaces any table left by an earlier run, so each test starts from
            // an empty table whose columns match what Rows builds and Read selects.
            op.ExecuteNonQuery("drop table if exists " + table);
            op.ExecuteNonQuery("create table " + table + "(id int primary key, name varchar(50), qty int)");
            return op;
        }

        /// <summary>
        /// Builds an in-memory table with the same name and columns as NewTable, keyed on id, from
        /// a flat list read three at a time as id, name, qty; Rows("t", 1, "a", 10, 2, "b", 20)
        /// gives two rows, all in Added state. A list whose length is not a multiple of three
        /// throws IndexOutOfRangeException at idNameQty[i + 1] or [i + 2].
        /// </summary>
        public static DataTable Rows(string table, params object[] idNameQty)
        {
            DataTable dt = new DataTable(table);
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("name", typeof(string));
            dt.Columns.Add("qty", typeof(int));
            // The key is needed because Save and Rewrite refuse keyless tables, as
            // SaveNeedsTableNameAndKey checks.
            dt.PrimaryKey = new[] { dt.Columns[0] };
            for (int i = 0; i < idNameQty.Length; i += 3)
            {
                dt.Rows.Add(idNameQty[i], idNameQty[i + 1], idNameQty[i + 2]);
            }
            return dt;
        }

        /// <summary>
        /// Renders rows ordered by id, fields joined by colons and rows by commas, e.g.
        /// "1:a:10,2:b:20"; an empty table gives "" and a DBNull field renders as nothing, as in
        /// "3:C:".
        /// </summary>
        public static string Read(eDbOperator op, string table)
        {
            DataTable dt = op.ExecuteTable("select id, name, qty from " + table + " order by id");
            string[] rows = new string[dt.Rows.Count];
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = string.Join(":", dt.Rows[i].ItemArray);
            }
            return string.Join(",", rows);
        }

        [Fact]
        public void OperatorIsMySql()
        {
            eDbManager db = Manager();
            // The operator and the manager both report the MySQL type for the mysql provider text.
            Assert.Equal(eDatabaseTypes.MySQL, db.CreateDbOperator().DbType);
            Assert.Equal(eDatabaseTypes.MySQL, db.DbType);
        }

        [Fact]
        public void WriteUpdatesExistingRowsAndInsertsNewOnes()
        {
            eDbOperator op = NewTable("t_write");
            op.Write(Rows("t_write", 1, "a", 10, 2, "b", 20));
            // This batch holds id 2, already stored, and id 3, which is new, so Write must update
            // one and insert the other; row 1, absent from the batch, stays untouched.
            op.Write(Rows("t_write", 2, "B", 21, 3, "c", 30));
            Assert.Equal("1:a:10,2:B:21,3:c:30", Read(op, "t_write"));
        }

        [Fact]
        public void SaveWritesAddedModifiedAndDeletedRows()
        {
            eDbOperator op = NewTable("t_save");
            op.Write(Rows("t_save", 1, "a", 10, 2, "b", 20, 3, "c", 30));
            DataTable dt = Rows("t_save", 1, "a", 10, 2, "b", 20, 3, "c", 30);
            // Marks every row Unchanged so that only the edits below count as changes.
            dt.AcceptChanges();
            // Afterwards row 0 (id 1) is Modified, row 1 (id 2) is Deleted but still in the
            // collection, and id 4 is Added.
            dt.Rows[0]["qty"] = 11;
            dt.Rows[1].Delete();
            dt.Rows.Add(4, "d", 40);
            // Row 2 is still id 3 because the deleted row remains in Rows; accepting the edit
            // makes it Unchanged again, and the expected 3:c:30 shows that Save skips unchanged
            // rows.
            dt.Rows[2]["qty"] = 99;
            dt.Rows[2].AcceptChanges();
            op.Save(dt);
            Assert.Equal("1:a:11,3:c:30,4:d:40", Read(op, "t_save"));
        }

        [Fact]
        public void SaveDataSetWritesEveryTableInOneTransaction()
        {
            eDbOperator op = NewTable("t_saveset1");
            NewTable("t_saveset2");
            // t_saveset2 already holds id 1, so the Added row with id 1 in the DataSet must fail
            // on insert.
            op.Write(Rows("t_saveset2", 1, "x", 1));
            DataSet ds = new DataSet();
            ds.Tables.Add(Rows("t_saveset1", 1, "a", 10));
            ds.Tables.Add(Rows("t_saveset2", 1, "dup", 2));
            Assert.ThrowsAny<Exception>(() => op.Save(ds));
            // The empty t_saveset1 shows that its own insert was undone along with the failed one.
            Assert.Equal("", Read(op, "t_saveset1"));
            // Accepting and then editing turns the clashing row into a Modified one, so the second
            // Save updates id 1 instead of inserting it, and both tables are written.
            ds.Tables[1].Rows[0].AcceptChanges();
            ds.Tables[1].Rows[0]["name"] = "y";
            op.Save(ds);
            Assert.Equal("1:a:10", Read(op, "t_saveset1"));
            Assert.Equal("1:y:2", Read(op, "t_saveset2"));
        }

        [Fact]
        public void SaveNeedsTableNameAndKey()
        {
            eDbOperator op = Manager().CreateDbOperator();
            DataTable noKey = new DataTable("t");
            // The exact messages are compared, so changing their text breaks this test. Table "t"
            // has a name but no key and gets the key message; the unnamed, keyless table gets the
            // name message, so the name is checked first.
            Assert.Equal("关键字未赋值", Assert.Throws<Exception>(() => op.Save(noKey)).Message);
            Assert.Equal("表名未赋值", Assert.Throws<Exception>(() => op.Save(new DataTable())).Message);
            DataSet ds = new DataSet();
            ds.Tables.Add(noKey);
            Assert.Equal("至少一个表未指定主键！", Assert.Throws<Exception>(() => op.Save(ds)).Message);
            Assert.Equal("未指定主键", Assert.Throws<Exception>(() => op.Rewrite(noKey)).Message);
        }

        [Fact]
        public void AppendAddsRowsAndDuplicateKeyRollsBack()
        {
            eDbOperator op = NewTable("t_append");
            op.Append(Rows("t_append", 1, "a", 10));
            // The batch adds a valid id 2 and then a duplicate id 1; the server's "Duplicate
            // entry" text reaches the exception, and the table still holding only row 1 shows that
            // the id 2 insert was rolled back too.
            Exception ex = Assert.ThrowsAny<Exception>(() => op.Append(Rows("t_append", 2, "b", 20, 1, "dup", 0)));
            Assert.Contains("Duplicate entry", ex.Message);
            Assert.Equal("1:a:10", Read(op, "t_append"));
        }

        [Fact]
        public void RewriteReplacesRowsByKey()
        {
            eDbOperator op = NewTable("t_rewrite");
            op.Write(Rows("t_rewrite", 1, "a", 10, 2, "b", 20, 3, "c", 30));
            // With only a table, Rewrite replaces the stored rows that match the batch's keys (id
            // 2) and keeps the others.
            op.Rewrite(Rows("t_rewrite", 2, "B", 21));
            Assert.Equal("1:a:10,2:B:21,3:c:30", Read(op, "t_rewrite"));
            // This overload also removes the listed keys 1 and 3 of the named key column and then
            // inserts the batch, leaving ids 2 and 5.
            op.Rewrite(Rows("t_rewrite", 5, "e", 50), "t_rewrite", "id", 1, 3);
            Assert.Equal("2:B:21,5:e:50", Read(op, "t_rewrite"));
        }

        [Fact]
        public void SaveNewestDeletesThenInserts()
        {
            eDbOperator op = NewTable("t_newest");
            op.Write(Rows("t_newest", 1, "a", 10));
            // Id 1 exists and id 2 does not; afterwards both hold the batch's values.
            op.SaveNewest(Rows("t_newest", 1, "A", 11, 2, "b", 20), "t_newest", "id");
            Assert.Equal("1:A:11,2:b:20", Read(op, "t_newest"));
        }

        [Fact]
        public void InsertUpdateDeleteByColumns()
        {
            eDbOperator op = NewTable("t_simple");
            string[] cols = { "id", "name", "qty" };
            // Insert returns the affected row count.
            Assert.Equal(1, op.Insert("t_simple", cols, new object[] { 1, "a", 10 }));
            op.Insert("t_simple", cols, new object[] { 2, "b", 20 });
            op.Insert("t_simple", cols, new object[] { 3, "c", 30 });
            // The where text matches ids 2 and 3, so qty becomes 5 on two rows.
            Assert.Equal(2, op.Update("t_simple", new[] { "qty" }, new object[] { 5 }, "id>1"));
            // The key-list overload matches ids 1, 3 and 9; id 9 is absent, so two rows change.
            Assert.Equal(2, op.Update("t_simple", new[] { "name", "qty" }, new object[] { "z", 7 }, "id", 1, 3, 9));
            Assert.Equal("1:z:7,2:b:5,3:z:7", Read(op, "t_simple"));
            // As with Update, the absent key 9 is not counted: two rows are deleted.
            Assert.Equal(2, op.Delete("t_simple", "id", 1, 2, 9));
            Assert.Equal("3:z:7", Read(op, "t_simple"));
        }

        [Fact]
        public void UpdateDataRowWritesRowByKey()
        {
            eDbOperator op = NewTable("t_updrow");
            op.Write(Rows("t_updrow", 1, "a", 10));
            DataTable dt = Rows("t_updrow", 1, "b", 12);
            // The stored row whose id equals this row's id takes the row's other values; the row
            // is in Added state, so the update does not depend on RowState.
            op.Update(dt.Rows[0], "t_updrow", "id");
            Assert.Equal("1:b:12", Read(op, "t_updrow"));
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            eDbOperator op = NewTable("t_trans");
            op.BeginTrans();
            op.Append(Rows("t_trans", 1, "a", 10));
            // @p0 to @p2 are bound to the trailing arguments by position; both this insert and the
            // Append join the open transaction, so RollbackTrans removes them both.
            op.ExecuteNonQuery("insert into t_trans values(@p0,@p1,@p2)", 2, "b", 20);
            op.RollbackTrans();
            Assert.Equal("", Read(op, "t_trans"));
            op.BeginTrans();
            op.Save(Rows("t_trans", 3, "c", 30));
            op.CommitTrans();
            // A fresh operator reads the table, showing that the commit is visible outside the
            // operator that made it.
            Assert.Equal("3:c:30", Read(Manager().CreateDbOperator(), "t_trans"));
        }

        [Fact]
        public void ParameterisedQueries()
        {
            eDbOperator op = NewTable("t_params");
            Assert.Equal(1, op.ExecuteNonQuery("insert into t_params values(@p0,@p1,@p2)", 1, "a", 10));
            Assert.Equal("a", op.ExecuteScalar("select name from t_params where id=@p0", 1));
            // This overload takes the command type before the values; its placeholder here is @c0,
            // and it is still bound to the first value.
            DataTable dt = op.ExecuteTable("select * from t_params where name=@c0", CommandType.Text, "a");
            Assert.Equal(1, dt.Rows.Count);
            // Query runs each text and returns one table per text, in order; the second table is
            // the single row of t_params.
            DataSet ds = op.Query("select 1", "select * from t_params");
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(1, ds.Tables[1].Rows.Count);
        }

        [Fact]
        public void ProceduresRunWithPositionalArguments()
        {
            eDbOperator op = NewTable("t_proc");
            op.ExecuteNonQuery("drop procedure if exists p_add");
            // The procedure has plain positional parameters, so ExecuteProcedure("p_add", 1, "a")
            // maps 1 to p0 and "a" to p1.
            op.ExecuteNonQuery("create procedure p_add(p0 int, p1 varchar(50)) insert into t_proc values(p0, p1, 0)");
            op.ExecuteNonQuery("drop procedure if exists p_find");
            op.ExecuteNonQuery("create procedure p_find(minId int) select id from t_proc where id >= minId order by id");
            op.ExecuteProcedure("p_add", 1, "a");
            op.ExecuteProcedure("p_add", 2, "b");
            // Of ids 1 and 2, only id 2 meets id >= 2, giving one row.
            DataTable dt = op.ExecuteProcedureTable("p_find", 2);
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(2, Convert.ToInt32(dt.Rows[0][0]));

            op.ExecuteNonQuery("drop procedure if exists p_all");
            op.ExecuteNonQuery("create procedure p_all() select id from t_proc order by id");
            // The adapter runs a parameterless procedure when CommandType is StoredProcedure and
            // fills both rows.
            eDataAdapter adapter = Manager().CreateDataAdapter();
            adapter.CommandText = "p_all";
            adapter.CommandType = CommandType.StoredProcedure;
            DataSet ds = new DataSet();
            adapter.Fill(ds);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
        }

        [Fact]
        public void EachCallClosesTheConnectionUnlessOpenedByHand()
        {
            // Without pooling, a closed connection ends its session and its user variables.
            eDbOperator op = new eDbManager(Manager().ConnectionString + ";Pooling=false;Allow User Variables=true", "mysql").CreateDbOperator();
            // Allow User Variables lets @x pass to the server as a session variable instead of a
            // command parameter. With no connection opened by hand, each call opens and closes its
            // own session, so @x reads back as DBNull in the next call.
            op.ExecuteNonQuery("set @x = 5");
            Assert.Equal(DBNull.Value, op.ExecuteScalar("select @x"));
            // The same holds for a variable assigned inside a select.
            op.ExecuteScalar("select @y := 7");
            Assert.Equal(DBNull.Value, op.ExecuteScalar("select @y"));
            // Once OpenConnection has been called, all later calls, TryConnection included, share
            // one session, so @x keeps its value until CloseConnection.
            op.OpenConnection();
            op.ExecuteNonQuery("set @x = 5");
            Assert.True(op.TryConnection());
            Assert.Equal(5, Convert.ToInt32(op.ExecuteScalar("select @x")));
            op.CloseConnection();
        }

        [Fact]
        public void CatalogQueries()
        {
            eDbOperator op = NewTable("t_catalog");
            op.ExecuteNonQuery("create or replace view v_catalog as select id from t_catalog");
            Assert.True(op.Exists("t_catalog"));
            Assert.False(op.Exists("t_missing"));
            // Exists takes an object name, so a query text gives false.
            Assert.False(op.Exists("select id from t_catalog"));
            Assert.Contains("t_catalog", op.GetTables());
            // GetTables lists tables but not views, while GetDbObjects lists both and marks each
            // with a type column.
            Assert.DoesNotContain("v_catalog", op.GetTables());
            DataTable objects = op.GetDbObjects();
            Assert.Single(objects.Select("name='v_catalog' and type='VIEW'"));
            Assert.Single(objects.Select("name='t_catalog' and type='TABLE'"));
            // The three flags pick which object kinds are returned; this combination returns no
            // TABLE rows.
            Assert.Empty(op.GetDbObjects(false, true, false).Select("type='TABLE'"));
            Assert.Empty(op.GetDataSources());
        }

        [Fact]
        public void SchemaMaxIdAndDate()
        {
            eDbOperator op = NewTable("t_schema");
            // GetMaxID returns the largest value plus one, and 1 on an empty table: after id 41 is
            // stored it gives 42.
            Assert.Equal(1, op.GetMaxID("t_schema", "id"));
            op.Write(Rows("t_schema", 41, "a", 1));
            Assert.Equal(42, op.GetMaxID("t_schema", "id"));
            // GetTableSchema returns one row per column, with the first row describing id.
            DataTable schema = op.GetTableSchema("t_schema");
            Assert.Equal("id", schema.Rows[0]["ColumnName"]);
            // ExecuteSchema accepts a bare table name or a select and returns the columns with no
            // rows; for the select it also carries the primary key.
            DataTable empty = op.ExecuteSchema("t_schema");
            Assert.Equal(3, empty.Columns.Count);
            Assert.Empty(empty.Rows);
            Assert.Equal("id", op.ExecuteSchema("select * from t_schema").PrimaryKey[0].ColumnName);
            // The range of a day on either side allows for clock and time-zone differences between
            // client and server.
            Assert.InRange(op.GetDbDate(), DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));
        }

        [Fact]
        public void CheckTableSchemaMarksAutoIncrementColumns()
        {
            eDbOperator op = Manager().CreateDbOperator();
            op.ExecuteNonQuery("drop table if exists t_auto");
            op.ExecuteNonQuery("create table t_auto(id int auto_increment primary key, name varchar(50))");
            DataTable dt = new DataTable("t_auto");
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("name", typeof(string));
            dt.PrimaryKey = new[] { dt.Columns[0] };
            // The id value 0 is a placeholder; once CheckTableSchema marks id as AutoIncrement,
            // the saved row is found at id 1, the first value the server assigns.
            dt.Rows.Add(0, "a");
            op.CheckTableSchema(dt, "t_auto");
            Assert.True(dt.Columns["id"].AutoIncrement);
            op.Save(dt);
            Assert.Equal("a", op.ExecuteScalar("select name from t_auto where id=1"));
        }

        [Fact]
        public void TryConnectAnswersOkOrTheServersMessage()
        {
            // TryConnect returns ReturnValue.OK on success and the server's message on failure,
            // while TryConnection answers with a bool.
            Assert.Equal(ReturnValue.OK, Manager().CreateDbOperator().TryConnect());
            Assert.True(Manager().CreateDbOperator().TryConnection());
            eDbOperator wrong = Manager("wrong-password").CreateDbOperator();
            Assert.Contains("Access denied", wrong.TryConnect());
            Assert.False(wrong.TryConnection());
        }

        [Fact]
        public void MissingTableShowsTheServersError()
        {
            eDbOperator op = Manager().CreateDbOperator();
            // Write on a missing table passes the server's "doesn't exist" error through in the
            // exception message.
            Exception ex = Assert.ThrowsAny<Exception>(() => op.Write(Rows("t_no_such_table", 1, "a", 1)));
            Assert.Contains("doesn't exist", ex.Message);
        }

        [Fact]
        public void AdapterFillsPagesAndUpdates()
        {
            eDbOperator op = NewTable("t_adapter");
            op.Write(Rows("t_adapter", 1, "a", 10, 2, "b", 20, 3, "c", 30, 4, "d", 40, 5, "e", 50));
            eDataAdapter adapter = Manager().CreateDataAdapter();
            // Setting CommandText rewrites each ? to @p0, leaving the extra space seen in the
            // expected text.
            adapter.CommandText = "select * from t_adapter where qty > ? order by id desc";
            Assert.Equal("select * from t_adapter where qty > @p0  order by id desc", adapter.CommandText);
            // 10 is bound to @p0, so qty > 10 leaves ids 5, 4, 3 and 2 in descending order.
            adapter.AddParameters(10);
            int count;
            DataTable page = new DataTable();
            // Reads page 2 of 3 rows sorted on id: count receives all 4 matches, and the page
            // holds only the fourth row, id 2.
            adapter.Fill(page, 2, 3, "id", out count);
            Assert.Equal(4, count);
            Assert.Single(page.Rows);
            Assert.Equal(2, Convert.ToInt32(page.Rows[0]["id"]));

            DataTable all = new DataTable("t_adapter");
            // With the parameter still bound, the adapter fills all 4 rows; row 0 is id 5, so one
            // edited row is written back by Update.
            adapter.Fill(all);
            Assert.Equal(4, all.Rows.Count);
            all.Rows[0]["name"] = "E";
            Assert.Equal(1, adapter.Update(all));
            Assert.Equal("E", op.ExecuteScalar("select name from t_adapter where id=5"));
        }

        [Fact]
        public void AdapterUpdatesTableWithoutKey()
        {
            eDbOperator op = Manager().CreateDbOperator();
            op.ExecuteNonQuery("drop table if exists t_nokey");
            op.ExecuteNonQuery("create table t_nokey(code varchar(10), qty int)");
            op.ExecuteNonQuery("insert into t_nokey values('a', 1), ('b', 2), (null, 2)");
            eDataAdapter adapter = Manager().CreateDataAdapter();
            adapter.CommandText = "select code, qty from t_nokey order by qty, code";
            DataTable dt = new DataTable("t_nokey");
            // Sorted by qty and then code, the rows are a/1, null/2 and b/2, because the server
            // sorts null first in ascending order.
            adapter.Fill(dt);
            dt.Rows[2]["qty"] = 5;
            dt.Rows[0].Delete();
            // Update accepts a subset of rows and counts both the deleted a row and b moved to 5;
            // the stored rows left are null/2 and b/5, which sum to 7.
            Assert.Equal(2, adapter.Update(new DataRow[] { dt.Rows[0], dt.Rows[2] }));
            // The row whose code is null keeps its qty: only 'b' matched the update.
            Assert.Equal(7, Convert.ToInt32(op.ExecuteScalar("select sum(qty) from t_nokey")));
        }

        [Fact]
        public void DbWriterPacketLands()
        {
            eDbOperator op = NewTable("t_packet");
            op.Write(Rows("t_packet", 1, "a", 10, 2, "b", 20, 3, "c", 30));
            // The add row inserts id 4, mod updates id 1, del removes id 2, and ovr overwrites id
            // 3 with an empty qty, which is stored as null and reads back as "3:C:".
            string xml = "<packet><table name='t_packet' key='id'>"
                + "<columns><id type='Int32'/><name type='String'/><qty type='Int32'/></columns>"
                + "<row state='add'><id>4</id><name>d</name><qty>40</qty></row>"
                + "<row state='mod'><id>1</id><name>A</name><qty>11</qty></row>"
                + "<row state='del'><id>2</id><name>b</name><qty>20</qty></row>"
                + "<row state='ovr'><id>3</id><name>C</name><qty></qty></row>"
                + "</table></packet>";
            new eDbWriter(Manager().ConnectionString, "mysql", "mysql").Save(xml);
            Assert.Equal("1:A:11,3:C:,4:d:40", Read(op, "t_packet"));
            // Without <columns>, the table's columns are read from the database.
            new eDbWriter(Manager().ConnectionString, "mysql", "mysql").Save("<packet><table name='t_packet' key='id'><columns/>"
                + "<row state='add'><id>5</id><name>e</name><qty>50</qty></row></table></packet>");
            // Id 5 is inserted using the columns read from the database.
            Assert.Equal("1:A:11,3:C:,4:d:40,5:e:50", Read(op, "t_packet"));
        }
    }
}
