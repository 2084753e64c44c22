/*
 * Exposes Type objects for string, 32-bit and 64-bit integers and DateTime as static properties,
 * each resolved again on every get.
 */
using System;

namespace altaTec.Data
{
    public static class DataType
    {
        public static Type String
        {
            get { return Type.GetType("System.String"); }
        }

        public static Type Int32
        {
            get { return Type.GetType("System.Int32"); }
        }

        public static Type Int64
        {
            get { return Type.GetType("System.Int64"); }
        }

        public static Type DateTime
        {
            // Taken from a default DateTime value's runtime type.
            get { return _datetime.GetType(); }
        }
        private static DateTime _datetime = new DateTime();
    }
}
