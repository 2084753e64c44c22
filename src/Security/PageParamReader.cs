/*
 * Screens ASP.NET request values against a list of SQL and shell keywords, and reads single
 * request parameters as typed values. Check walks the query string, then the form, skipping the
 * two hidden state fields. At the first value containing any keyword, it writes an error text and
 * ends the response. The typed getters read through the request indexer and throw on a missing or
 * unparsable value; only the string getters apply the keyword list. A group of regex helpers tests
 * value formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace altaTec.Security
{
    public class PageParamReader
    {
        private const string C_KEY_WORD = "select|insert|delete|from|drop table|update|truncate|exec master|netlocalgroup administrators|:|net user|or|and";
        private HttpRequest _request = null;
        private HttpResponse _response = null;

        private IList<string> _keyWords = new List<string>();
        public PageParamReader(HttpRequest request, HttpResponse response)
        {
            // Matching is a case-insensitive substring test, so surrounding spaces narrow an
            // entry: " or " flags "a or b" but not "color". Entries such as ":", ";", "'" and "--"
            // flag any value that holds them, including a time like "10:30".
            _keyWords.Add("select ");
            _keyWords.Add("insert ");
            _keyWords.Add("delete ");
            _keyWords.Add(" from");
            _keyWords.Add("drop table");
            _keyWords.Add("update ");
            _keyWords.Add("truncate ");
            _keyWords.Add("exec master");
            _keyWords.Add("netlocalgroup administrators");
            _keyWords.Add(":");
            _keyWords.Add("net user");
            _keyWords.Add(" or ");
            _keyWords.Add(" and ");
            _keyWords.Add("xp_cmdshell ");
            _keyWords.Add(" union ");
            _keyWords.Add("--");
            _keyWords.Add(";");
            _keyWords.Add("/*");
            _keyWords.Add("'");
            _request = request;
            _response = response;
        }

        private bool CheckRequestQuery()
        {
            bool b = false;
            if (_request.QueryString.Count != 0)
            {
                // Enumerating the collection yields keys, and each value is then looked up by its
                // key.
                foreach (string n in _request.QueryString)
                {
                    // The two ASP.NET state fields are excluded from screening.
                    if (n == "__VIEWSTATE" || n == "__EVENTVALIDATION")
                        continue;
                    if (CheckKeyWord(_request.QueryString[n]))
                    {
                        b = true;
                        break;
                    }
                }
            }
            return b;
        }

        private bool CheckRequestForm()
        {
            bool b = false;
            if (_request.Form.Count > 0)
            {
                foreach (string n in _request.Form)
                {
                    if (n == "__VIEWSTATE" || n == "__EVENTVALIDATION")
                        continue;
                    if (CheckKeyWord(_request.Form[n]))
                    {
                        b = true;
                        break;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Returns at the first keyword found. An empty string never matches, because every entry
        /// is non-empty.
        /// </summary>
        private bool CheckKeyWord(string str)
        {
            foreach (string s in _keyWords)
            {
                if (str.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }

        public void Check()
        {
            // The query string is checked first, and the form only if the query string is clean.
            if (CheckRequestQuery() || CheckRequestForm())
            {
                _response.Write("ERR404:发现隐患！");
                // Response.End stops the request after the message is written, so code after Check
                // does not run for a flagged request.
                _response.End();
            }
            return;
        }

        public int GetParameterAsInt(string paramName)
        {
            // The request indexer searches the query string, form, cookies and server variables in
            // turn, so a cookie or server variable with this name can also supply the value.
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                int result;
                if (int.TryParse(param, out result))
                    return result;
            }
            // Reached for a missing, empty or non-integer value such as "12a". The message
            // includes the raw text, which is empty when the parameter is missing.
            throw new Exception("参数读取失败：" + param);
        }

        /// <summary>
        /// Alias of GetParameterAsInt.
        /// </summary>
        public int GetParameterAsInt32(string paramName)
        {
            return GetParameterAsInt(paramName);
        }

        public short GetParameterAsInt16(string paramName)
        {
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                short result;
                if (short.TryParse(param, out result))
                    return result;
            }
            throw new Exception("参数读取失败：" + param);
        }

        public long GetParameterAsInt64(string paramName)
        {
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                long result;
                if (long.TryParse(param, out result))
                    return result;
            }
            throw new Exception("参数读取失败：" + param);
        }

        /// <summary>
        /// A missing parameter returns null and an empty one returns empty. Any value containing a
        /// keyword throws, with the parameter name and value in the message.
        /// </summary>
        public string GetParamterAsString(string paramName)
        {
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                foreach (string s in _keyWords)
                {
                    if (param.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0)
                        throw new Exception("参数[" + paramName + "]值异常:" + param);
                }
            }
            return param;
        }

        public string GetParamterAsString(string paramName, int maxLength)
        {
            string param = GetParamterAsString(paramName);
            // Truncates: "abcdef" with maxLength 3 gives "abc". A null value passes through
            // unchanged.
            if (param != null && param.Length > maxLength)
                return param.Substring(0, maxLength);
            return param;
        }

        public DateTime GetParamterAsDateTime(string paramName)
        {
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                DateTime result;
                if (DateTime.TryParse(param, out result))
                    return result;
            }
            throw new Exception("参数读取失败：" + param);
        }

        public double GetParamterAsDouble(string paramName)
        {
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                double result;
                if (double.TryParse(param, out result))
                    return result;
            }
            throw new Exception("参数读取失败：" + param);
        }

        public float GetParamterAsFloat(string paramName)
        {
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                float result;
                if (float.TryParse(param, out result))
                    return result;
            }
            throw new Exception("参数读取失败：" + param);
        }

        public object GetParamter(string paramName, TypeCode typeCode)
        {
            // The presence check runs here first, so a missing value throws even for String, which
            // on its own would return null. Each branch then reads the parameter again through its
            // typed getter.
            string param = _request[paramName];
            if (!string.IsNullOrEmpty(param))
            {
                switch (typeCode)
                {
                    case TypeCode.Int16:
                        return GetParameterAsInt16(paramName);
                    case TypeCode.Int32:
                        return GetParameterAsInt32(paramName);
                    case TypeCode.Int64:
                        return GetParameterAsInt64(paramName);
                    case TypeCode.DateTime:
                        return GetParamterAsDateTime(paramName);
                    case TypeCode.Double:
                        return GetParamterAsDouble(paramName);
                    case TypeCode.Single:
                        return GetParamterAsFloat(paramName);
                    case TypeCode.String:
                        return GetParamterAsString(paramName);
                    // Any other TypeCode, such as Boolean or Decimal, throws.
                    default: throw (new Exception("不支持"));

                }
            }
            throw new Exception("参数读取失败：" + param);
        }

        /// <summary>
        /// 判断是否为有效的手机号
        /// </summary>
        /// <param name="phone">手机号</param>
        public bool IsMobilePhoneNumber(string phone)
        {
            // Allows an optional "+86" or "86" prefix, then "1" and ten more digits, eleven digits
            // in all. Null input throws.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^((\+86)|(86))?(1)\d{10}$");
            return regex.IsMatch(phone);
        }
        public bool IsNumber(string str)
        {
            // One or more digits; \d also matches non-ASCII digits.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\d+$");
            return regex.IsMatch(str);
        }
        public bool IsNumbers(string str)
        {
            // Digits and commas in any order, so "1,2,3" passes and so does ",,".
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[0-9\,]+$");
            return regex.IsMatch(str);
        }
        public bool IsLetterAndNumber(string str)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[A-Za-z0-9]+$");
            return regex.IsMatch(str);
        }
        public bool IsLetter_Number(string str)
        {
            // \w also covers underscore and letters of any script, so "订单_1" passes. IsWord below
            // uses the same pattern.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\w+$");
            return regex.IsMatch(str);
        }
        public bool IsWord(string str)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\w+$");
            return regex.IsMatch(str);
        }
    }
}
