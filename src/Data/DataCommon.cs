/*
 * Converts between the text names and enum values used to describe databases and their drivers.
 * Driver names go both ways: ToDbcnProvider maps thirteen fixed lowercase keys to eDbcnProviders,
 * and ToDbcnProviderText maps each of those thirteen values back to the same key, so the two
 * round-trip. A second ToDbcnProvider overload builds a provider from a database name and a driver
 * family instead. GetDbType collapses any provider to its database engine, and GetOleDbType picks
 * an OLE DB parameter type for a .NET type. The methods share no state and can be called in any
 * order.
 */
using System;
using System.Data.OleDb;
using System.Data;

namespace altaTec.Data
{
    public class DataCommon
    {
        /// <summary>
        /// Try-style wrapper around the parsing overload. Any exception from it, including one for
        /// a null or unknown name, becomes false with dbType set to AnsiString, so callers must
        /// check the return value rather than dbType.
        /// </summary>
        public static bool ToDbType(string dbTypeName, out DbType dbType)
        {
            try
            {
                dbType = ToDbType(dbTypeName);
                return true;
            }
            catch
            {
                dbType = DbType.AnsiString;
                return false;
            }
        }

        public static DbType ToDbType(string dbTypeName)
        {
            // IsDefined compares names with exact case, so "Int32" is accepted and "int32" throws.
            // A numeric string such as "5" is not a member name and throws too.
            if (Enum.IsDefined(typeof(DbType), dbTypeName))
            {
                return ((DbType)Enum.Parse(typeof(DbType), dbTypeName, true));
            }
            else
            {
                throw (new Exception("非法的数据类型！"));
            }

        }

        /// <summary>
        /// Keys are matched exactly and case-sensitively, so "MSSQL" or " mssql" falls to the
        /// default and throws. A null provider also reaches the default. Each key here is the same
        /// text that ToDbcnProviderText returns for the resulting value.
        /// </summary>
        public static eDbcnProviders ToDbcnProvider(string provider)
        {
            switch (provider)
            {
                case "oledb-oracle":
                    return eDbcnProviders.OleDbForOracle;
                case "oraoledb-oracle":
                    return eDbcnProviders.OraOleDbForOracle;
                case "oledb-sql":
                    return eDbcnProviders.OleDbForSql;
                case "oracle":
                    return eDbcnProviders.OracleClient;
                case "mssql":
                    return eDbcnProviders.SqlClient;
                case "emisdbservice-sql":
                    return eDbcnProviders.altaTecDbServiceForSql;
                case "emisdbservice-oracle":
                    return eDbcnProviders.altaTecDbServiceForOracle;
                case "mssql-sspi":
                    return eDbcnProviders.SqlClientBySSPI;
                case "oracle-sspi":
                    return eDbcnProviders.OracleClientBySSPI;
                case "oledb-sql-sspi":
                    return eDbcnProviders.OleDbForSqlBySSPI;
                case "emisdbservice2-sql":
                    return eDbcnProviders.altaTecDbService2ForSql;

                case "mysql":
                    return eDbcnProviders.MySqlClient;
                case "emisdbservice2-oracle":
                    return eDbcnProviders.altaTecDbService2ForOracle;
                default:
                    throw (new Exception("无效的驱动类型：" + provider));
            }
        }

        /// <summary>
        /// Works from two loose descriptions rather than one key. Both inputs are lowercased, so a
        /// null for either throws a NullReferenceException. Unknown combinations return Undefined
        /// instead of throwing. For example, ("SQL", "OleDb") gives OleDbForSql and ("mysql",
        /// "oledb") gives Undefined. ("anything", "SqlClient") gives SqlClient, because dbType is
        /// read only on the oledb branch. No SSPI or service variant can come out of this overload.
        /// </summary>
        public static eDbcnProviders ToDbcnProvider(string dbType, string providerType)
        {
            eDbcnProviders eProvider = eDbcnProviders.Undefined;

            dbType = dbType.ToLower();
            switch (providerType.ToLower())
            {
                case "oledb":
                    if (dbType == "sqlserver" || dbType == "mssql" || dbType == "sql")
                    {
                        eProvider = eDbcnProviders.OleDbForSql;
                    }
                    else if (dbType == "oracle")
                    {
                        eProvider = eDbcnProviders.OleDbForOracle;
                    }
                    break;
                case "sqlserver":
                case "sqlclient":
                case "sql":
                case "mssql":
                case "sql server":
                    eProvider = eDbcnProviders.SqlClient;
                    break;
                case "oracle":
                case "oracleclient":
                    eProvider = eDbcnProviders.OracleClient;
                    break;

                case "mysql":
                    eProvider = eDbcnProviders.MySqlClient;
                    break;
                default:
                    break;
            }
            return eProvider;
        }

        /// <summary>
        /// Inverse of ToDbcnProvider(string): a value built from a key comes back as that same key.
        /// Undefined, or any value without a case here, throws.
        /// </summary>
        public static string ToDbcnProviderText(eDbcnProviders provider)
        {
            switch (provider)
            {
                case eDbcnProviders.SqlClient:
                    return "mssql";
                case eDbcnProviders.OracleClient:
                    return "oracle";
                case eDbcnProviders.OleDbForSql:
                    return "oledb-sql";
                case eDbcnProviders.OleDbForOracle:
                    return "oledb-oracle";
                case eDbcnProviders.OraOleDbForOracle:
                    return "oraoledb-oracle";
                case eDbcnProviders.altaTecDbServiceForOracle:
                    return "emisdbservice-oracle";
                case eDbcnProviders.altaTecDbServiceForSql:
                    return "emisdbservice-sql";
                case eDbcnProviders.OleDbForSqlBySSPI:
                    return "oledb-sql-sspi";
                case eDbcnProviders.OracleClientBySSPI:
                    return "oracle-sspi";
                case eDbcnProviders.SqlClientBySSPI:
                    return "mssql-sspi";
                case eDbcnProviders.altaTecDbService2ForSql:
                    return "emisdbservice2-sql";

                case eDbcnProviders.MySqlClient:
                    return "mysql";
                case eDbcnProviders.altaTecDbService2ForOracle:
                    return "emisdbservice2-oracle";
                default:
                    throw (new Exception("未定义的驱动类型:"));
            }

        }

        /// <summary>
        /// Groups every provider variant by the engine it talks to, so the OLE DB, client, SSPI and
        /// service forms of one engine give the same result. Undefined and anything unlisted give
        /// Null rather than an exception.
        /// </summary>
        public static eDatabaseTypes GetDbType(eDbcnProviders provider)
        {
            switch (provider)
            {
                case eDbcnProviders.OracleClient:
                case eDbcnProviders.altaTecDbService2ForOracle:
                case eDbcnProviders.OleDbForOracle:
                case eDbcnProviders.OraOleDbForOracle:
                case eDbcnProviders.altaTecDbServiceForOracle:
                case eDbcnProviders.OracleClientBySSPI:
                    return eDatabaseTypes.Oracle;
                case eDbcnProviders.SqlClient:
                case eDbcnProviders.OleDbForSql:
                case eDbcnProviders.altaTecDbServiceForSql:
                case eDbcnProviders.OleDbForSqlBySSPI:
                case eDbcnProviders.SqlClientBySSPI:
                case eDbcnProviders.altaTecDbService2ForSql:
                    return eDatabaseTypes.SQLServer;

                case eDbcnProviders.MySqlClient:
                    return eDatabaseTypes.MySQL;
                default:
                    return eDatabaseTypes.Null;
            }

        }


        /// <summary>
        /// 通过变量类型获取相应的OleDbType
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static OleDbType GetOleDbType(Type type)
        {
            // The checks run in order and the first match wins. An enum of any underlying type is
            // sent as Integer. A null type throws on Equals.
            if (type.Equals(typeof(int)) || type.IsEnum)
            {
                return OleDbType.Integer;
            }
            else if (type.Equals(typeof(string)))
            {
                return OleDbType.VarChar;
            }
            else if (type.Equals(typeof(long)))
            {
                // long maps to Numeric, not BigInt.
                return OleDbType.Numeric;
            }
            else if (type.Equals(typeof(double)) || type.Equals(typeof(Double)) || type.Equals(typeof(decimal)))
            {
                return OleDbType.Decimal;
            }
            else if (type.Equals(typeof(DateTime)))
            {
                return OleDbType.DBTimeStamp;
            }
            else if (type.Equals(typeof(byte[])))
            {
                return OleDbType.Binary;
            }
            else if (type.Equals(typeof(Guid)))
            {
                return OleDbType.Guid;
            }
            else
            {
                // Types without a branch, such as bool, float or short, are sent as VarChar.
                return OleDbType.VarChar;
            }
        }
    }
}
