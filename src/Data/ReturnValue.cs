/*
 * Shared status words passed around as strings. Each property returns the same text as its
 * matching constant, so either can be compared against a result. C_NONE and C_IGNORE have no
 * property and are reached only through the constants.
 */
namespace altaTec.Data
{
    /// <summary>
    /// 通用的返回值
    /// </summary>
    public static class ReturnValue
    {
        /// <summary>
        /// Values are lowercase, so comparing with text in another case needs a case-insensitive
        /// compare.
        /// </summary>
        public const string C_OK = "ok";
        public const string C_NO = "no";
        public const string C_YES = "yes";
        public const string C_NONE = "none";
        public const string C_ERR = "err";
        public const string C_IGNORE = "ignore";

        /// <summary>
        /// ok
        /// </summary>
        public static string OK
        {
            get
            {
                return C_OK;
            }
        }
        /// <summary>
        /// 否认
        /// </summary>
        public static string No
        {
            get
            {
                return C_NO;
            }
        }
        /// <summary>
        /// 肯定
        /// </summary>
        public static string Yes
        {
            get
            {
                return C_YES;
            }
        }
        /// <summary>
        /// 出错
        /// </summary>
        public static string Err
        {
            get
            {
                return C_ERR;
            }
        }
    }
}
