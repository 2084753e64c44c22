/*
 * Converts DatabaseTypeEnum values to and from their member names, and DBType lists all the names.
 * Parsing ignores case, and an empty, null or unknown name returns Null rather than throwing.
 */
using System;

namespace altaTec.Data
{
    public static class DatabaseTypeConvert
    {
        public static string[] DBType
        {
            get
            {
                return Enum.GetNames(typeof(DatabaseTypeEnum));
            }
        }

        public static string ToString(DatabaseTypeEnum dbtype)
        {
            return Enum.GetName(typeof(DatabaseTypeEnum), dbtype);
        }

        public static DatabaseTypeEnum ToEnum(string dbtype)
        {
            try
            {
                return (DatabaseTypeEnum)Enum.Parse(typeof(DatabaseTypeEnum), dbtype, true);
            }
            catch (ArgumentException)
            {
                return DatabaseTypeEnum.Null;
            }
        }
    }
}
