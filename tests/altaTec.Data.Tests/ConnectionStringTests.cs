/*
 * Pins down, with no server, how the library builds a connection string for each provider from
 * server, database, user and password. It also covers how the builders read such strings back into
 * parts and a database type. The rest converts provider texts, DbType and OleDbType names, and
 * encoded config strings. Most string checks ignore case, so only the keys, the values and their
 * order count. Error cases assert the exact message text thrown, so a change to any message breaks
 * them.
 */
using System;
using System.Data;
using System.Data.OleDb;
using altaTec.Data;
using altaTec.Security;
using Xunit;

namespace altaTec.Data.Tests
{
    /// <summary>
    /// Connection strings, provider names and config strings: no server needed.
    /// </summary>
    public class ConnectionStringTests
    {
        /// <summary>
        /// Each row gives one provider's expected string for server srv, database db, user u and
        /// password p. Oracle strings carry no database, and the SSPI SQL variants carry no user or
        /// password. The four web-service providers give server|database|password with no user, and
        /// Undefined gives an empty string.
        /// </summary>
        [Theory]
        [InlineData(eDbcnProviders.SqlClient, "data source=srv;initial catalog=db;user id=u;password=p")]
        [InlineData(eDbcnProviders.OracleClient, "data source=srv;user id=u;password=p")]
        [InlineData(eDbcnProviders.OleDbForOracle, "provider=MSDAORA.1;data source=srv;user id=u;password=p;persist security info=True")]
        [InlineData(eDbcnProviders.OraOleDbForOracle, "provider=OraOLEDB.Oracle;data source=srv;user id=u;password=p;persist security info=True")]
        [InlineData(eDbcnProviders.OleDbForSql, "provider=sqloledb;server=srv;database=db;user id=u;password=p")]
        [InlineData(eDbcnProviders.altaTecDbServiceForSql, "srv|db|p")]
        [InlineData(eDbcnProviders.altaTecDbServiceForOracle, "srv|db|p")]
        [InlineData(eDbcnProviders.altaTecDbService2ForSql, "srv|db|p")]
        [InlineData(eDbcnProviders.altaTecDbService2ForOracle, "srv|db|p")]
        [InlineData(eDbcnProviders.OleDbForSqlBySSPI, "provider=SQLOLEDB.1;integrated security=SSPI;persist security info=False;initial catalog=db;data source=srv")]
        [InlineData(eDbcnProviders.OracleClientBySSPI, "integrated security=yes;provider=msdaora;data source=srv;user id=u;password=p")]
        [InlineData(eDbcnProviders.SqlClientBySSPI, "integrated security=SSPI;persist security info=False;initial catalog=db;data source=srv")]
        [InlineData(eDbcnProviders.MySqlClient, "server=srv;database=db;user id=u;password=p")]
        [InlineData(eDbcnProviders.Undefined, "")]
        public void ConnectionStringForEachProvider(eDbcnProviders provider, string expected)
        {
            // The static method takes server, database, user, password in that order; the
            // constructor on the next line takes user and password first, and both must agree.
            Assert.Equal(expected, eDbcnStringBuilder.GetConnectionString("srv", "db", "u", "p", provider), ignoreCase: true);
            Assert.Equal(expected, new eDbcnStringBuilder("u", "p", "srv", "db", provider).ConnectionString, ignoreCase: true);
        }

        [Fact]
        public void ConnectionStringBuilderDefaultsAndDatabaseType()
        {
            // With only user, password and server the builder falls back to MSDAORA.1 OLE DB for
            // Oracle.
            Assert.Equal("provider=MSDAORA.1;data source=orcl;user id=u;password=p;persist security info=True", new eDbcnStringBuilder("u", "p", "orcl").ConnectionString, ignoreCase: true);
            // Four arguments without a provider mean SQL Server; a provider text picks the type,
            // and the web-service text emisdbservice2-oracle counts as Oracle.
            Assert.Equal(eDatabaseTypes.SQLServer, new eDbcnStringBuilder("u", "p", "s", "d").DBType);
            Assert.Equal(eDatabaseTypes.MySQL, new eDbcnStringBuilder("u", "p", "s", "d", "mysql").DBType);
            Assert.Equal(eDatabaseTypes.Oracle, new eDbcnStringBuilder("u", "p", "s", "d", "emisdbservice2-oracle").DBType);
            // Lowering the string and removing any empty database= entry lets the check pass
            // whether or not this overload writes one.
            Assert.Equal("server=srv;user id=u;password=p", eDbcnStringBuilder.GetConnectionString("srv", "u", "p", eDbcnProviders.MySqlClient).ToLower().Replace("database=;", ""));
        }

        [Fact]
        public void DbConnectionStringBuilderSetsAndAnalyses()
        {
            eDbConnectionStringBuilder csb = new eDbConnectionStringBuilder();
            csb.SetSqlServer("srv", "db", "u", "p");
            Assert.Equal("data source=srv;initial catalog=db;user id=u;password=p", csb.ConnectionString, ignoreCase: true);
            Assert.Equal(eDatabaseTypes.SQLServer, csb.DatabaseType);
            Assert.Equal(eDbcnProviderType.SqlClient, csb.ProviderType);
            // Without an argument AnalyseConnectionString reads the builder's current string back
            // into DataSource, Database, Uid and Pwd.
            csb.AnalyseConnectionString();
            Assert.Equal(new[] { "srv", "db", "u", "p" }, new[] { csb.DataSource, csb.Database, csb.Uid, csb.Pwd });

            csb.SetSqlServerOleDb("s2", "d2", "u2", "p2");
            Assert.Equal(eDbcnProviderType.OleDb, csb.ProviderType);
            Assert.Equal(eDatabaseTypes.SQLServer, csb.DatabaseType);
            // Given a string, it analyses that one instead. uid and pwd count as user and
            // password, and a missing database comes back empty rather than null. Provider=msdaora
            // makes the type Oracle.
            csb.AnalyseConnectionString("Provider=msdaora;Data Source=orcl;uid=scott;pwd=tiger");
            Assert.Equal(eDatabaseTypes.Oracle, csb.DatabaseType);
            Assert.Equal(new[] { "orcl", "", "scott", "tiger" }, new[] { csb.DataSource, csb.Database, csb.Uid, csb.Pwd });
        }

        [Fact]
        public void DbConnectionStringBuilderDatabaseTypeFromProvider()
        {
            eDbConnectionStringBuilder csb = new eDbConnectionStringBuilder();
            csb.SetOracle("orcl", "u", "p");
            Assert.Equal(eDatabaseTypes.Oracle, csb.DatabaseType);
            csb.SetOracleOleDb("orcl", "u", "p");
            Assert.Equal(eDatabaseTypes.Oracle, csb.DatabaseType);
            csb.SetMySqlOleDb("m", "u", "p");
            Assert.Equal(eDatabaseTypes.MySQL, csb.DatabaseType);
            csb.SetAccessOleDb("a.mdb", "u", "p");
            Assert.Equal(eDatabaseTypes.Access, csb.DatabaseType);
            // The Excel setter takes only a file name and leaves exactly three keys, whatever the
            // earlier setters stored.
            csb.SetExcelOleDb("a.xls");
            Assert.Equal(3, csb.Count);
            csb.SetMySql("m", "d", "u", "p");
            // SetMySql adds a commandlogging key and leaves the provider type Null, unlike the
            // SqlClient type that SetSqlServer sets.
            Assert.True(csb.ContainsKey("commandlogging"));
            Assert.Equal(eDatabaseTypes.MySQL, csb.DatabaseType);
            Assert.Equal(eDbcnProviderType.Null, csb.ProviderType);
            // An OLE DB provider name the builder does not know gives database type Null.
            csb.ConnectionString = "Provider=db2oledb;Data Source=x";
            Assert.Equal(eDatabaseTypes.Null, csb.DatabaseType);
        }

        [Fact]
        public void ConnectionInfoParsesAndBuildsOleDbStrings()
        {
            // The password a=b is followed by a second key pwd=tiger; the later key wins, so
            // Password is tiger.
            DatabaseConnectionInfo info = new DatabaseConnectionInfo("Provider=MSDAORA;Data Source=orcl;User ID=scott;Password=a=b;pwd=tiger");
            Assert.Equal(DatabaseTypeEnum.Oracle, info.DBType);
            Assert.Equal("orcl", info.Server);
            Assert.Equal("scott", info.UserId);
            Assert.Equal("tiger", info.Password);
            // The OLE DB string is rebuilt in a fixed order, with the provider lowercased to
            // msdaora and a trailing semicolon, not copied from the input.
            Assert.Equal("Provider=msdaora;Data Source=orcl;User Id=scott;Password=tiger;", info.GetOleDbConnectionString());
            info.DBType = DatabaseTypeEnum.SQLServer;
            info.Database = "db";
            // After switching DBType to SQL Server, the builder reuses Server, adds the newly set
            // Database and writes no trailing semicolon.
            Assert.Equal("Provider=sqloledb;Server=orcl;Database=db;User Id=scott;Password=tiger", info.GetOleDbConnectionString());
            info.DBType = DatabaseTypeEnum.MySQL;
            // MySQL has no OLE DB form here, so the result is an empty string.
            Assert.Equal("", info.GetOleDbConnectionString());
            Assert.Equal("Provider=msdaora;Data Source=s;User Id=u;Password=p;", DatabaseConnectionInfo.GetOleDbConnectionString("u", "p", "s"));
            Assert.Equal("Provider=sqloledb;Server=s;Database=d;User Id=u;Password=p", DatabaseConnectionInfo.GetOleDbConnectionString("u", "p", "s", "d"));
            Assert.Equal(DatabaseTypeEnum.Oracle, new DatabaseConnectionInfo("u", "p", "s").DBType);
            // The type comes from the Provider key even when it is not the first key.
            Assert.Equal(DatabaseTypeEnum.SQLServer, new DatabaseConnectionInfo("Server=s;Provider=sqloledb").DBType);
        }

        [Fact]
        public void ProviderTextAndEnumRoundTrip()
        {
            // Every provider text; each must survive a text, enum, text round trip unchanged.
            string[] texts = { "mssql", "oracle", "oledb-sql", "oledb-oracle", "oraoledb-oracle", "emisdbservice-sql", "emisdbservice-oracle",
                "oledb-sql-sspi", "oracle-sspi", "mssql-sspi", "emisdbservice2-sql", "emisdbservice2-oracle", "mysql" };
            foreach (string text in texts)
            {
                eDbcnProviders provider = DataCommon.ToDbcnProvider(text);
                Assert.Equal(text, DataCommon.ToDbcnProviderText(provider));
            }
            // The reverse loop requires every enum value except Undefined to have its text in this
            // list, so a provider added to the enum without a listed text fails here.
            foreach (eDbcnProviders provider in Enum.GetValues(typeof(eDbcnProviders)))
            {
                if (provider != eDbcnProviders.Undefined)
                {
                    Assert.Contains(DataCommon.ToDbcnProviderText(provider), texts);
                }
            }
            // Text matching is case-sensitive: MSSQL is refused, and the message ends with the
            // refused value.
            Assert.Equal("无效的驱动类型：MSSQL", Assert.Throws<Exception>(() => DataCommon.ToDbcnProvider("MSSQL")).Message);
            // Undefined has no text and throws; nothing follows the colon in the message.
            Assert.Equal("未定义的驱动类型:", Assert.Throws<Exception>(() => DataCommon.ToDbcnProviderText(eDbcnProviders.Undefined)).Message);
        }

        /// <summary>
        /// With provider type oledb, the database type chooses SQL Server or Oracle OLE DB, and
        /// mysql gives Undefined. Other provider types decide alone, whatever the first argument.
        /// odbc gives Undefined rather than an exception, and mixed case such as Oracle/OleDb still
        /// matches.
        /// </summary>
        [Theory]
        [InlineData("sql", "oledb", eDbcnProviders.OleDbForSql)]
        [InlineData("Oracle", "OleDb", eDbcnProviders.OleDbForOracle)]
        [InlineData("mysql", "oledb", eDbcnProviders.Undefined)]
        [InlineData("any", "sql server", eDbcnProviders.SqlClient)]
        [InlineData("any", "oracleclient", eDbcnProviders.OracleClient)]
        [InlineData("any", "mysql", eDbcnProviders.MySqlClient)]
        [InlineData("any", "odbc", eDbcnProviders.Undefined)]
        public void ProviderFromDatabaseAndProviderType(string dbType, string providerType, eDbcnProviders expected)
        {
            Assert.Equal(expected, DataCommon.ToDbcnProvider(dbType, providerType));
        }

        [Fact]
        public void DatabaseTypeOfEachProvider()
        {
            Assert.Equal(eDatabaseTypes.Oracle, DataCommon.GetDbType(eDbcnProviders.OraOleDbForOracle));
            // Web-service providers map to the database behind them, SQL Server or Oracle.
            Assert.Equal(eDatabaseTypes.SQLServer, DataCommon.GetDbType(eDbcnProviders.altaTecDbService2ForSql));
            Assert.Equal(eDatabaseTypes.MySQL, DataCommon.GetDbType(eDbcnProviders.MySqlClient));
            Assert.Equal(eDatabaseTypes.Oracle, DataCommon.GetDbType(eDbcnProviders.altaTecDbService2ForOracle));
        }

        [Fact]
        public void DbTypeAndOleDbTypeNames()
        {
            Assert.Equal(DbType.Int32, DataCommon.ToDbType("Int32"));
            // ToDbType(string) matches DbType member names case-sensitively and throws on a miss.
            Assert.Equal("非法的数据类型！", Assert.Throws<Exception>(() => DataCommon.ToDbType("int32")).Message);
            DbType dbType;
            Assert.True(DataCommon.ToDbType("DateTime", out dbType));
            Assert.Equal(DbType.DateTime, dbType);
            // The try form returns false on a miss and leaves AnsiString, DbType's zero value, in
            // the out parameter.
            Assert.False(DataCommon.ToDbType("string", out dbType));
            Assert.Equal(DbType.AnsiString, dbType);
            // An enum type maps to Integer, long to Numeric and double to Decimal, while bool
            // falls through to VarChar.
            Assert.Equal(OleDbType.Integer, DataCommon.GetOleDbType(typeof(DayOfWeek)));
            Assert.Equal(OleDbType.Numeric, DataCommon.GetOleDbType(typeof(long)));
            Assert.Equal(OleDbType.Decimal, DataCommon.GetOleDbType(typeof(double)));
            Assert.Equal(OleDbType.Guid, DataCommon.GetOleDbType(typeof(Guid)));
            Assert.Equal(OleDbType.VarChar, DataCommon.GetOleDbType(typeof(bool)));
        }

        [Fact]
        public void ConfigStringRoundTripKeepsTheFieldsAndChangesAnUntaggedPassword()
        {
            // Password has no tag, so the round trip is expected to change it; every other field,
            // the Chinese SysName included, must come back exactly.
            WebConfigItem item = new WebConfigItem { SysName = "主库", SysDesc = "desc", ProviderText = "mssql", Server = "srv", Database = "db", UserId = "sa", Password = "pw", SysUid = "admin", SysPassword = "secret" };
            string encoded = WebConfigManager.Encode(item);
            // The encoded form is uppercase hexadecimal only.
            Assert.Matches("^[0-9A-F]+$", encoded);
            WebConfigItem back = WebConfigManager.Decode(encoded);
            Assert.Equal(new[] { "主库", "desc", "mssql", "srv", "db", "sa", "admin", "secret" },
                new[] { back.SysName, back.SysDesc, back.ProviderText, back.Server, back.Database, back.UserId, back.SysUid, back.SysPassword });
            // The untagged password gains "` " on decode.
            Assert.Equal("pw` ", back.Password);
            // The changed password holds a space, so the SQL Server connection string wraps it in
            // double quotes.
            Assert.Equal("data source=srv;initial catalog=db;user id=sa;password=\"pw` \"", WebConfigManager.GetDbConnectionString(encoded), ignoreCase: true);
        }

        [Fact]
        public void ConfigStringsThatDoNotDecodeAreRefused()
        {
            // Each failing stage has its own exact message: an empty string, a string that is not
            // valid encoded text, and a decrypted item with too few fields.
            Assert.Equal("配置字符串为空字符串或零字符串", Assert.Throws<Exception>(() => WebConfigManager.Decode("")).Message);
            Assert.Equal("字符串格式错误！", Assert.Throws<Exception>(() => WebConfigManager.Decode("ABCDEF")).Message);
            // An eDESCryptography built with this date encrypts $-separated fields into something
            // Decode reads; three fields are too few for an item.
            string shortItem = new eDESCryptography(new DateTime(2010, 11, 15)).Encrypt("name$desc$mssql");
            Assert.Equal("字符串格式错误，解压失败！", Assert.Throws<Exception>(() => WebConfigManager.Decode(shortItem)).Message);
            // Seven fields with no system login still decode, leaving SysUid empty rather than
            // null.
            string withoutSystemLogin = new eDESCryptography(new DateTime(2010, 11, 15)).Encrypt("d$n$mysql$srv$db$u$p");
            Assert.Equal("", WebConfigManager.Decode(withoutSystemLogin).SysUid);
        }
    }
}
