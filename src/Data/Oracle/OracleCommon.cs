/*
 * Converts "?" placeholders in SQL text to Oracle named parameters :p0, :p1 and so on, numbered
 * left to right.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace altaTec.Data.Oracle
{
    public static class OracleCommon
    {
        /// <summary>
        /// 通用的参数转译器
        /// 占位的问号‘?’被转译为“:p0,:p1”
        /// </summary>
        /// <param name="sql">要转译成Oracle格式的参数</param>
        /// <returns></returns>
        public static string ParamTranslate(string sql)
        {
            string retStr = sql;
            // A "?" matches only after whitespace, "=", ">", "<", "(" or a comma and before
            // whitespace, a comma or ")", or as the last character; the preceding character is
            // kept. For example, "where a=? and b in (?,?)" becomes "where a=:p0 and b in
            // (:p1,:p2)".
            Regex placeholder = new Regex(@"[\s,=,>,<(]\?(?=[\s,)])|\?$");

            int cnt = 0;
            while (placeholder.IsMatch(retStr))
            {
                
                Match match = placeholder.Match(retStr);
                retStr=retStr.Remove(match.Index,match.Value.Length).Insert(match.Index,match.Value.Replace("?",string.Format(":p{0}",cnt)));

                cnt++;
            }
            return retStr;
        }
    }
}
