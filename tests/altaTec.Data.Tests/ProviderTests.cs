/*
 * Tests that need no database server: they check which concrete operator and adapter types
 * eDbManager and eDBA build for each provider text, how web-service connection texts are split
 * into a url and a connection id, and which rules the operators enforce on their own. Where a
 * connection is attempted, it targets loopback port 1. Types are compared by name, and Made turns
 * creation failures into text, so a successful type, a type-load failure and a refusal message can
 * sit side by side in one theory table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using altaTec.Data;
using altaTec.WS;
using Xunit;

namespace altaTec.Data.Tests
{
    /// <summary>
    /// Which operator and adapter each provider text gives. OleDb objects are never made here:
    /// Mono's OleDb throws from its constructor and its finalizer ends the process.
    /// </summary>
    public class ProviderTests
    {
        /// <summary>
        /// Loopback port 1: web-service operators built from this url can be created, and any call
        /// that reaches out fails with a not-reachable message.
        /// </summary>
        private const string WsUrl = "http://127.0.0.1:1/dbservice.asmx";

        [Theory]
        [InlineData("mssql", "Data Source=s;Initial Catalog=d", "eSqlDbOperator", "eSqlDataAdapter")]
        [InlineData("mssql-sspi", "Data Source=s", "eSqlDbOperator", "eSqlDataAdapter")]
        [InlineData("oracle", "Data Source=s", "eOracleDbOperator", "eOracleDataAdapter")]
        [InlineData("oracle-sspi", "Data Source=s", "eOracleDbOperator", "eOracleDataAdapter")]
        [InlineData("mysql", "server=s", "eMySqlDbOperator", "eMySqlDataAdapter")]
        [InlineData("emisdbservice-sql", WsUrl + "|3|pw", "eWSSQLDbOperator", "eWSDataAdapter")]
        [InlineData("emisdbservice-oracle", WsUrl + "|3|pw", "eWSOracleDbOperator", "eWSDataAdapter")]
        [InlineData("emisdbservice2-sql", WsUrl + "|3|pw", "eWS2SQLDbOperator", "eWSDataAdapter")]
        [InlineData("emisdbservice2-oracle", WsUrl + "|3|pw", "eWS2OracleDbOperator", "eWSDataAdapter")]
        public void ManagerCreatesTheProvidersObjects(string provider, string connectionString, string op, string adapter)
        {
            eDbManager db = new eDbManager(connectionString, provider);
            eDbOperator dbOperator = db.CreateDbOperator();
            Assert.Equal(op, dbOperator.GetType().Name);
            // Web-service providers take a "url|id|password" text: ConnectionString keeps only the
            // url, and ConnectionId holds the middle number, 3 here.
            if (dbOperator is IWSDbOperator)
            {
                Assert.Equal(WsUrl, dbOperator.ConnectionString);
                Assert.Equal(3, ((IWSDbOperator)dbOperator).ConnectionId);
            }
            else
            {
                // Every other provider keeps the connection string exactly as given.
                Assert.Equal(connectionString, dbOperator.ConnectionString);
            }
            if (adapter != null)
            {
                eDataAdapter dataAdapter = db.CreateDataAdapter();
                Assert.Equal(adapter, dataAdapter.GetType().Name);
                // The adapter shares the operator's connection string, so for web services it also
                // holds only the url.
                Assert.Equal(dbOperator.ConnectionString, dataAdapter.ConnectionString);
            }
        }

        [Theory]
        [InlineData("mssql", "eSqlDbOperator", "eSqlDataAdapter")]
        [InlineData("oracle", "eOracleDbOperator", "eOracleDataAdapter")]
        [InlineData("mysql", "eMySqlDbOperator", "eMySqlDataAdapter")]
        [InlineData("emisdbservice-sql", "eWSSQLDbOperator", "尚未支持")]
        [InlineData("emisdbservice-oracle", "eWSOracleDbOperator", "TypeLoad")]
        [InlineData("emisdbservice2-sql", "eWS2SQLDbOperator", "TypeLoad")]
        [InlineData("emisdbservice2-oracle", "eWS2OracleDbOperator", "TypeLoad")]
        [InlineData("mssql-sspi", "TypeLoad", "TypeLoad")]
        [InlineData("oracle-sspi", "TypeLoad", "TypeLoad")]
        [InlineData("oledb-sql-sspi", "TypeLoad", "TypeLoad")]
        [InlineData("oraoledb-oracle", "TypeLoad", "TypeLoad")]
        public void ManagerCreatesByName(string provider, string op, string adapter)
        {
            // The static creators take only a provider text; each row gives either the type made
            // or the failure text returned by Made.
            Assert.Equal(op, Made(() => eDbManager.CreateDbOperator(provider)));
            Assert.Equal(adapter, Made(() => eDbManager.CreateDataAdapter(provider)));
        }

        /// <summary>
        /// Returns the created object's type name, "TypeLoad" for a TypeLoadException, or the
        /// message of any other exception; the narrower catch has to come before the general one,
        /// as C# requires.
        /// </summary>
        private static string Made(Func<object> create)
        {
            try
            {
                return create().GetType().Name;
            }
            catch (TypeLoadException)
            {
                return "TypeLoad";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        [Fact]
        public void UnknownProvidersAreRefused()
        {
            // An Undefined provider passes the constructor and is refused only when the operator
            // is made, whereas an unknown provider text is refused by the constructor itself, with
            // the text in the message.
            Assert.Equal("驱动类型未定义！", Assert.Throws<Exception>(() => new eDbManager("", eDbcnProviders.Undefined).CreateDbOperator()).Message);
            Assert.Equal("无效的驱动类型：db2", Assert.Throws<Exception>(() => new eDbManager("", "db2")).Message);
        }

        [Fact]
        public void WebServiceOperatorFromConfigStringAndFromParts()
        {
            WebConfigItem item = new WebConfigItem();
            item.ProviderText = "emisdbservice2-oracle";
            item.Server = WsUrl;
            item.Database = "7";
            item.Password = "pw";
            // Encode packs the item into one string that the single-argument constructor reads
            // back; Database carries the connection id, so both routes give id 7 and the same url.
            eDbOperator fromConfig = new eDbManager(WebConfigManager.Encode(item)).CreateDbOperator();
            eDbOperator fromParts = new eDbManager(WsUrl, "7", "uid", "pw", "emisdbservice2-oracle").CreateDbOperator();
            foreach (eDbOperator op in new[] { fromConfig, fromParts })
            {
                Assert.Equal("eWS2OracleDbOperator", op.GetType().Name);
                Assert.Equal(WsUrl, op.ConnectionString);
                Assert.Equal(7, ((IWSDbOperator)op).ConnectionId);
                // Nothing answers at WsUrl, so TryConnect returns a message naming the url and
                // TryConnection returns false.
                Assert.Contains("No database web service is reachable at " + WsUrl, op.TryConnect());
                Assert.False(op.TryConnection());
            }
            foreach (string provider in new[] { "emisdbservice-sql", "emisdbservice-oracle", "emisdbservice2-oracle" })
            {
                // An empty Database gives connection id 0 rather than an error.
                eDbOperator noId = new eDbManager(WebConfigManager.Encode(new WebConfigItem { ProviderText = provider, Server = WsUrl, Database = "" })).CreateDbOperator();
                Assert.Equal(0, ((IWSDbOperator)noId).ConnectionId);
            }
        }

        [Fact]
        public void DbaCreatesFromConnectionString()
        {
            // With no provider named, a Data Source/Initial Catalog string is read as SQL Server
            // and passed on unchanged.
            eDBA dba = new eDBA("Data Source=s;Initial Catalog=d");
            Assert.Equal(eDatabaseTypes.SQLServer, dba.DatabaseType);
            Assert.Equal("eSqlDbOperator", dba.CreateDbOperator().GetType().Name);
            Assert.Equal("Data Source=s;Initial Catalog=d", dba.CreateDbOperator().ConnectionString);
            Assert.Equal("eSqlDataAdapter", dba.CreateDataAdapter().GetType().Name);
        }

        [Theory]
        [InlineData("sqlserver", "sqlclient", "eSqlDbOperator", "eSqlDataAdapter")]
        [InlineData("oracle", "oracleclient", "eOracleDbOperator", "eOracleDataAdapter")]
        public void DbaCreatesByTypeNames(string dbType, string providerType, string op, string adapter)
        {
            // eDBA takes a database type name and a provider type name, while its static creators
            // need only the provider type.
            eDBA dba = new eDBA("Data Source=s", dbType, providerType);
            Assert.Equal(op, dba.CreateDbOperator().GetType().Name);
            Assert.Equal(adapter, dba.CreateDataAdapter().GetType().Name);
            Assert.Equal(op, eDBA.CreateDbOperator(providerType).GetType().Name);
            Assert.Equal(adapter, eDBA.CreateDataAdapter(providerType).GetType().Name);
            // An unknown database type fails even with a valid provider, and an unknown provider
            // or odbc fails too; each message starts with err:.
            Assert.Equal("err:未定义数据库类型！", Assert.Throws<Exception>(() => new eDBA("Data Source=s", "informix", providerType).CreateDataAdapter()).Message);
            Assert.Equal("err:未知驱动！", Assert.Throws<Exception>(() => new eDBA("Data Source=s", dbType, "jdbc").CreateDataAdapter()).Message);
            Assert.Equal("err:尚未支持ODBC驱动！", Assert.Throws<Exception>(() => new eDBA("Data Source=s", dbType, "odbc").CreateDataAdapter()).Message);
            Assert.Equal("err:尚未支持ODBC驱动！", Assert.Throws<Exception>(() => new eDBA("Data Source=s", dbType, "odbc").CreateDbOperator()).Message);
        }

        [Fact]
        public void OracleOperatorRulesWithoutServer()
        {
            // The Oracle operator answers all of these without contacting a server.
            eDbOperator op = new eDbManager("Data Source=s", "oracle").CreateDbOperator();
            Assert.Equal(eDatabaseTypes.Oracle, op.DbType);
            Assert.Empty(op.GetDataSources());
            Assert.Null(op.Download("f"));
            Assert.Null(op.Upload(new byte[0], "f"));
            DataTable noKey = new DataTable("t");
            Assert.Equal("表名未赋值", Assert.Throws<Exception>(() => op.Save(new DataTable())).Message);
            Assert.Equal("关键字未赋值", Assert.Throws<Exception>(() => op.Save(noKey)).Message);
            // Unlike Save, Rewrite gives its own message for an unnamed table.
            Assert.Equal("未指定表名", Assert.Throws<Exception>(() => op.Rewrite(new DataTable())).Message);
            DataSet ds = new DataSet();
            ds.Tables.Add(noKey);
            Assert.Equal("至少一个表未指定主键！", Assert.Throws<Exception>(() => op.Save(ds)).Message);
        }

        [Fact]
        public void SqlOperatorLeavesFileTransferToWebServices()
        {
            eDbOperator op = new eDbManager("Data Source=s", "mssql").CreateDbOperator();
            // Download and Upload return null for the SQL Server operator too.
            Assert.Null(op.Download("f"));
            Assert.Null(op.Upload(new byte[0], "f"));
        }

        [Fact]
        public void SqlSaveOpensTheConnectionAsWriteDoes()
        {
            // Nothing listens on loopback port 1: each write must fail in the connect itself.
            eDbOperator op = new eDbManager("Data Source=127.0.0.1,1;Initial Catalog=d;User ID=u;Password=p;Connect Timeout=2", "mssql").CreateDbOperator();
            // Connect Timeout=2 keeps each failed attempt short. The table has a name and a key,
            // so each call gets past those checks; a SqlException from all three shows that Save,
            // for a table and for a DataSet, opens the connection just as Write does.
            DataTable table = new DataTable("t");
            table.Columns.Add("id", typeof(int));
            table.PrimaryKey = new[] { table.Columns[0] };
            table.Rows.Add(1);
            DataSet ds = new DataSet();
            ds.Tables.Add(table);
            Assert.Throws<SqlException>(() => op.Write(table));
            Assert.Throws<SqlException>(() => op.Save(table));
            Assert.Throws<SqlException>(() => op.Save(ds));
        }

        [Theory]
        [InlineData("oracle")]
        [InlineData("mysql")]
        public void AdapterUpdateRulesWithoutServer(string provider)
        {
            eDataAdapter adapter = new eDbManager("Data Source=s", provider).CreateDataAdapter();
            // An empty row array updates nothing and returns 0 without a server; an unnamed
            // DataTable and a DataSet lacking the named table are refused with exact messages, the
            // second naming the table in brackets.
            Assert.Equal(0, adapter.Update(new DataRow[0]));
            Assert.Equal("表名未定义！", Assert.Throws<Exception>(() => adapter.Update(new DataTable())).Message);
            Assert.Equal("未找到表[x]!", Assert.Throws<Exception>(() => adapter.Update(new DataSet(), "x")).Message);
        }
    }
}
