/*
 * Maps a .NET column type, plus a maximum length for strings, to the matching parameter type of
 * the OLE DB, SQL Server or Oracle client. Each DataColumn overload passes the column's DataType
 * and MaxLength on to the Type overload, where the mapping is a switch. Types outside a switch
 * throw an Exception with the message err.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Xml.XPath;

namespace altaTec.Data
{
    public static class DataTypeConvert
    {
        public static TypeCode GetTypeCode(Type type)
        {
            return Type.GetTypeCode(type);
        }

        public static OleDbType GetOleDbType(DataColumn column)
        {
            // DataColumn.MaxLength is -1 when no limit is set, which falls below every string
            // threshold here and so picks the short string type.
            return GetOleDbType(column.DataType, column.MaxLength);
        }

        public static OleDbType GetOleDbType(Type type,
            int maxLength)
        {
            // Matches on the simple type name, so any type named Int32, whatever its namespace,
            // maps the same way; a byte array's name is Byte[].
            switch (type.Name)
            {
                case "Int64": return OleDbType.BigInt;
                case "Int16": return OleDbType.SmallInt;
                case "Int32": return OleDbType.Integer;
                case "Byte[]": return OleDbType.VarBinary;
                case "Byte": return OleDbType.TinyInt;
                case "Boolean": return OleDbType.Boolean;
                case "String":
                    // The bound is strict: a maximum length of 9999 gives VarChar, while 10000 or
                    // more gives LongVarChar.
                    if (maxLength < 10000)
                        return OleDbType.VarChar;
                    else
                        return OleDbType.LongVarChar;
                case "DateTime": return OleDbType.DBTimeStamp;
                case "Decimal": return OleDbType.Decimal;
                case "Single": return OleDbType.Single;
                case "Double": return OleDbType.Double;
                default: throw new Exception("err");
            }
        }

        public static SqlDbType GetSqlDbType(DataColumn column)
        {
            return GetSqlDbType(column.DataType, column.MaxLength);
        }

        public static SqlDbType GetSqlDbType(Type type, int maxLength)
        {
            // Switches on the TypeCode, so arrays and other reference types land in Object, where
            // only byte arrays are accepted.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int64:    return SqlDbType.BigInt;
                case TypeCode.Int32:    return SqlDbType.Int;
                case TypeCode.Int16:    return SqlDbType.SmallInt;
                case TypeCode.Byte:     return SqlDbType.TinyInt;
                case TypeCode.Boolean:  return SqlDbType.Bit;
                case TypeCode.Object:
                    if (type.Name == "Byte[]" && type.IsArray)
                        return SqlDbType.VarBinary; // for image
                    else
                        throw new Exception("err");
                case TypeCode.String: 
                    if (maxLength < 10000)
			            return SqlDbType.VarChar;
		            else
            			return SqlDbType.Text;
                // A char is mapped to a 16-bit integer rather than to text.
                case TypeCode.Char:     return SqlDbType.SmallInt;
                case TypeCode.DateTime: return SqlDbType.DateTime;
                case TypeCode.Decimal:  return SqlDbType.Decimal;
                case TypeCode.Double:   return SqlDbType.Float;
                case TypeCode.Single:   return SqlDbType.Real;
                default:                throw new Exception("err");
            }
        }

        public static OracleType GetOracleDbType(DataColumn column)
        {
            return GetOracleDbType(column.DataType, column.MaxLength);
        }

        public static OracleType GetOracleDbType(Type type, int maxLength)
        {
            // Byte arrays return Blob before the switch is reached.
            if (type.IsArray)
            {
                if (type.Name == "Byte[]")
                    return OracleType.Blob; // for image
            }
            switch (Type.GetTypeCode(type))
            {
                // Int64 and Decimal both map to Number; Boolean maps to Byte and Char maps to
                // Int16.
                case TypeCode.Int64:    return OracleType.Number;
                case TypeCode.Int32:    return OracleType.Int32;
                case TypeCode.Int16:    return OracleType.Int16;
                case TypeCode.Byte:     return OracleType.Byte;
                case TypeCode.Boolean:  return OracleType.Byte;
                case TypeCode.Object:
                    if (type.Name == "Byte[]" && type.IsArray)
                        return OracleType.Blob; // for image
                    else
                        throw new Exception("err");
                case TypeCode.String: 
                    // Unlike the SQL Server and OLE DB mappings, this bound is inclusive: 4000
                    // gives VarChar and 4001 gives NClob.
                    if (maxLength <= 4000)
			            return OracleType.VarChar;
		            else
            			return OracleType.NClob;
                case TypeCode.Char:     return OracleType.Int16;
                case TypeCode.DateTime: return OracleType.DateTime;
                case TypeCode.Decimal:  return OracleType.Number;
                case TypeCode.Double:   return OracleType.Double;
                case TypeCode.Single:   return OracleType.Float;
                default:                throw new Exception("err");
            }
        }
    }
}
