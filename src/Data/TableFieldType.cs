/*
 * Parallel arrays: each name in TypeArray pairs with the default length at the same index in
 * LengthArray.
 */
namespace altaTec.Data
{
    public static class TableFieldType
    {
        public static string[] TypeArray = new string[] { "varchar", "char", "int", "numeric", "datetime", "bigint", "text" };
        public static int[] LengthArray = new int[] { 50, 50, 4, 19, 8, 8, 16 };
    }
}
