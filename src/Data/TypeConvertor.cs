/*
 * Maps between CLR types and System.Data.DbType values using one ordered list of pairs filled by
 * the static constructor. Both lookups scan the list from the start and return the first matching
 * pair. Where a type or DbType appears more than once, the earlier entry wins; a value missing
 * from the list throws.
 */
using System;
using System.Collections.Generic;

using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;


namespace altaTec.Data
{
    public sealed class TypeConvertor
    {
        /// <summary>
        /// Only the static members are usable.
        /// </summary>
        private TypeConvertor()
        {
        }

        /// <summary>
        /// One pair in the lookup list; as a struct, each entry is copied out during the scan.
        /// </summary>
        private struct DbTypeMapEntry
        {
            public Type Type;
            public DbType DbType;

            public DbTypeMapEntry(Type type, DbType dbType)
            {
                Type = type;
                DbType = dbType;
            }
        }

        /// <summary>
        /// Static field initializers run before this body, so _DbTypeList already exists when
        /// entries are added. Because their pairs come first, decimal converts to DbType.Decimal
        /// rather than VarNumeric, and string to DbType.String. The reverse lookup still maps
        /// VarNumeric to decimal and each string DbType to string.
        /// </summary>
        static TypeConvertor()
        {
            _DbTypeList.Add(new DbTypeMapEntry(typeof(bool), DbType.Boolean));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(byte[]), DbType.Binary));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(Guid), DbType.Guid));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(DateTime), DbType.DateTime));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(byte), DbType.Byte));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(float), DbType.Single));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(double), DbType.Double));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(decimal), DbType.Decimal));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(short), DbType.Int16));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(int), DbType.Int32));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(long), DbType.Int64));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(decimal), DbType.VarNumeric));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(UInt16), DbType.UInt16));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(UInt32), DbType.UInt32));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(UInt64), DbType.UInt64));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(object), DbType.Object));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(string), DbType.String));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(string), DbType.AnsiString));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(string), DbType.AnsiStringFixedLength));
            _DbTypeList.Add(new DbTypeMapEntry(typeof(string), DbType.StringFixedLength));
        }
        private static List<DbTypeMapEntry> _DbTypeList = new List<DbTypeMapEntry>();

        /// <summary>
        /// Throws for any DbType not in the list, such as DbType.Currency or DbType.Date.
        /// </summary>
        public static Type ToNetType(DbType dbType)
        {
            foreach (DbTypeMapEntry entry in _DbTypeList)
            {
                if (entry.DbType == dbType)
                {
                    return entry.Type;
                }
            }
            throw new Exception("Referenced an unsupported DbType");
        }

        /// <summary>
        /// Matches the exact Type only, so a nullable type such as int? throws.
        /// </summary>
        public static DbType ToDbType(Type type)
        {
            foreach (DbTypeMapEntry entry in _DbTypeList)
            {
                if (entry.Type == type)
                {
                    return entry.DbType;
                }
            }
            throw new Exception("Referenced an unsupported Type");
        }
    }

}
