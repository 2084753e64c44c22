/*
 * Converts DatabaseObjectTypeEnum values to and from their member names. Parsing ignores case. An
 * empty, null or unknown name gives Null instead of throwing, because ArgumentNullException is an
 * ArgumentException.
 */
using System;

namespace altaTec.Data
{
	public static class DatabaseObjectTypeConvert
	{
        public static string[] DboType
        {
            get
            {
                return Enum.GetNames(typeof(DatabaseObjectTypeEnum));
            }
        }

		public static string ToString(DatabaseObjectTypeEnum dbtype)
		{
			return Enum.GetName(typeof(DatabaseObjectTypeEnum),dbtype);
		}
		public static DatabaseObjectTypeEnum ToEnum(string dbtype)
		{
			try
			{
                return (DatabaseObjectTypeEnum)Enum.Parse(typeof(DatabaseObjectTypeEnum), dbtype, true);
			}
			catch(ArgumentException)
			{
                return DatabaseObjectTypeEnum.Null;
			}
		}
	}
}
