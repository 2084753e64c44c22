/*
 * Stores data source settings as single strings and reads them from the application's appSettings.
 * Encode joins the fields of a WebConfigItem with "$" in a fixed order and passes the result
 * through eDESCryptography.Encrypt with c_dt. Decode reverses both steps in the same order, so the
 * two must change together. The lookup methods read keys formed from C_KEY_NAME plus an index,
 * with index 0 as the default, and decode them into connection strings through WebConfigItem.
 */
using System;
using System.Web.Configuration;
using altaTec.Security;
using System.Text;

namespace altaTec.Data
{
    /// <summary>
    /// Summary description for WebConfigManager.
    /// </summary>
    public class WebConfigManager
    {
        /// <summary>
        /// Prefix for appSettings keys: emisdb0, emisdb1 and so on each hold an encoded
        /// configuration string.
        /// </summary>
        public const string C_KEY_NAME = "emisdb"; // 数据库关键字名称
        #region - Encode & Decode -

        /// <summary>
        /// 字符串 --> 加解密密钥
        /// </summary>
        private static DateTime c_dt = new DateTime(2010, 11, 15);

        /// <summary>
        /// 编码
        /// </summary>
        /// <param name="configItem"></param>
        /// <returns></returns>
        public static string Encode(WebConfigItem configItem)
        {
            return impEncode(configItem);
        }

        /// <summary>
        /// 编码（加密处理）
        /// </summary>
        /// <param name="configItem"></param>
        /// <returns></returns>
        private static string impEncode(WebConfigItem configItem)
        {
            // Field order is sysDesc, sysName, ProviderText, Server, Database, UserId, password,
            // SysUid, SysPassword, nine fields in all. None may contain "$", since Decode splits
            // on it.
            StringBuilder sb = new StringBuilder();

            sb.Append(configItem.sysDesc);
            sb.Append("$");
            sb.Append(configItem.sysName);
            sb.Append("$");
            sb.Append(configItem.ProviderText);
            sb.Append("$");
            sb.Append(configItem.Server);
            sb.Append("$");
            sb.Append(configItem.Database);
            sb.Append("$");
            sb.Append(configItem.UserId);
            sb.Append("$");
            sb.Append(configItem.Pwd);
            
            // Unless Tag equals one of three fixed values, the text "` " is appended straight
            // after the password and before the separator, so it becomes part of the seventh
            // field.
            sb.Append(configItem.Tag == "@usr10000000000" 
                || configItem.Tag=="<EDITOR_TAG_KEY>"
                || configItem.Tag=="42ad8595-bb0e-4d30-99a8-fd4d7cca53eb" ? string.Empty : "` ");

            sb.Append("$");
            sb.Append(configItem.SysUid);
            sb.Append("$");
            sb.Append(configItem.SysPassword);
            
            eDESCryptography des = new eDESCryptography(c_dt);

            return des.Encrypt(sb.ToString());
        }

        /// <summary>
        /// 解码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static WebConfigItem Decode(string str)
        {
            return impDecode(str);
        }

        /// <summary>
        /// 解码(采用解密处理的方法)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static WebConfigItem impDecode(string str)
        {
            // Null or empty input is rejected before decryption. Errors from Decrypt itself
            // propagate unchanged, since it runs outside the try below.
            if (string.IsNullOrEmpty(str))
            {
                throw new Exception("配置字符串为空字符串或零字符串");
            }
            eDESCryptography des = new eDESCryptography(c_dt);
            string s = des.Decrypt(str);
            string[] str_parts = s.Split('$');
            try
            {
                WebConfigItem webItem = new WebConfigItem();
                webItem.sysDesc = str_parts[0];
                webItem.sysName = str_parts[1];
                webItem.ProviderText = str_parts[2];
                webItem.Server = str_parts[3];
                webItem.Database = str_parts[4];
                webItem.UserId = str_parts[5];
                webItem.Password = str_parts[6];
                // A string with exactly seven fields leaves SysUid and SysPassword empty. Fewer
                // than seven fields, or exactly eight, fails on an index and is reported as a
                // format error.
                if (str_parts.Length > 7)
                {
                    webItem.SysUid = str_parts[7];
                    webItem.SysPassword = str_parts[8];
                }
                return webItem;
                
            }
            catch (Exception e)
            {
                // The original exception is replaced by this message.
                throw new Exception("字符串格式错误，解压失败！");
            } 
           
        }
        #endregion
        
        /// <summary>
        /// 默认的数据库名
        /// </summary>
        public static string DefaultDb
        {
            get
            {
                // Reads key emisdb0, the same setting as GetDefaultConfigString; returns null when
                // the key is absent.
                return WebConfigurationManager.AppSettings[string.Format("{0}0", C_KEY_NAME)];
                
            }
        }
        /// <summary>
        /// 根据字符串获取数据库连接字符串
        /// </summary>
        /// <param name="configString"></param>
        /// <returns></returns>
        public static string GetDbConnectionString(string configString)
        {

            // Decode throws on an empty or malformed string, so a missing setting surfaces here as
            // an exception.
            WebConfigItem webConfigItem = Decode(configString);
            return webConfigItem.ConnectionString;
        }
        /// <summary>
        /// 获取默认的数据库配置字符串
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultConfigString()
        {
            return WebConfigurationManager.AppSettings[string.Format("{0}0", C_KEY_NAME)];
        }
        /// <summary>
        /// 获取默认的数据库连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultDbConnectionString()
        {
            // A missing emisdb0 key gives null, which Decode rejects with an exception.
            string defaultString = GetDefaultConfigString();

            WebConfigItem webConfigItem = Decode(defaultString);
            return webConfigItem.ConnectionString;
        }
        /// <summary>
        /// 根据索引获取设置字符串
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetConfigString(int index)
        {
            // For index 2 the key is emisdb2. Keys are compared after lowercasing, so EmisDb2 also
            // counts; null means no such key.
            string keyName = string.Format("{0}{1}", C_KEY_NAME, index);
            for (int i = 0; i < WebConfigurationManager.AppSettings.Count; i++)
            {
                if (WebConfigurationManager.AppSettings.GetKey(i).ToLower() == keyName)
                {
                    return WebConfigurationManager.AppSettings[keyName];
                }
            }
            return null;

            
        }

        /// <summary>
        /// 获取数据库连接配置字符串
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetConfigString(object index)
        {
            int id = 0;
            try
            {
                // A failed parse leaves id at 0, so a non-numeric index reads the default key
                // emisdb0.
                if (int.TryParse(Convert.ToString(index), out id))
                {
                }
            }
            catch
            {
            }
            try
            {
                return WebConfigurationManager.AppSettings[string.Format("{0}{1}",C_KEY_NAME,id )];
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 获取全部的就封装连接配置字符串
        /// </summary>
        /// <returns></returns>
        public static string[] GetConfigStrings()
        {
            System.Collections.Generic.IList<string> connStrings = new System.Collections.Generic.List<string>();
            string keyName="";
            for (int i = 0; i < WebConfigurationManager.AppSettings.Count; i++)
            {
                keyName = WebConfigurationManager.AppSettings.GetKey(i);
                // Accepts "emisdb", in any case, followed only by digits.
                System.Text.RegularExpressions.Regex regString=new System.Text.RegularExpressions.Regex("^emisdb[0-9]*$",System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (regString.IsMatch(keyName))
                {
                    // Substring(6) drops the six-letter prefix, so key emisdb2 with value V yields
                    // "2:V", and a bare emisdb key yields ":V".
                    connStrings.Add(string.Format("{0}:{1}",keyName.Substring(6),WebConfigurationManager.AppSettings[keyName]));
                }
            }
            string[] results = new string[connStrings.Count];
            for (int i = 0; i < connStrings.Count; i++)
            {
                results[i] = connStrings[i];
            }
            return results;
            
        }
        /// <summary>
        /// 获取其他配置值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAppSetting(string key)
        {
            // Throws only when appSettings has no non-null keys at all; a missing key among others
            // returns null.
            if (WebConfigurationManager.AppSettings.HasKeys())
            {
                return WebConfigurationManager.AppSettings[key];
            }
            else
            {
                throw new Exception("未找到关键字！");
            }

        }
    }

    /// <summary>
    /// Connection settings object that Decode fills and the editor dialog shows in its property
    /// grid. It adds the data source name, description and platform login to the inherited
    /// connection settings.
    /// </summary>
    public class WebConfigItem : eDbcnStringBuilder
    {
        private const string c_category_other = " 系统";

        private string _sysName = "";
        private string _sysDesc = "";
        /// <summary>
        /// Hidden from the grid; set from the editor form's Tag and checked by Encode.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        /// <summary>
        /// 用于标识打开编辑器的对象名称
        /// </summary>
        public string Tag { get; set; }

        [System.ComponentModel.Category(c_category_other)]
        [System.ComponentModel.DisplayName("名称")]
        [System.ComponentModel.Description("数据源名称")]
        public string SysName
        {
            get { return _sysName; }
            set { _sysName = value; }
        }
        /// <summary>
        /// Lower-case alias over the same field as SysName, hidden from the grid; Encode and Decode
        /// use this form.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string sysName
        {
            get { return _sysName; }
            set { _sysName = value; }
        }
        [System.ComponentModel.Category(c_category_other)]
        [System.ComponentModel.DisplayName("描述")]
        [System.ComponentModel.Description("数据源描述")]
        public string SysDesc
        {
            get { return _sysDesc; }
            set { _sysDesc = value; }
        }
        /// <summary>
        /// Lower-case alias over the same field as SysDesc, hidden from the grid and used by Encode
        /// and Decode.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public string sysDesc
        {
            get { return _sysDesc; }
            set { _sysDesc = value; }
        }

        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.ReadOnly(true)]
        public string ProviderText
        {
            // Text form of _provider for the encoded string; the setter parses it back through
            // DataCommon.ToDbcnProvider.
            get { return DataCommon.ToDbcnProviderText(_provider); }
            set { _provider = DataCommon.ToDbcnProvider(value); }
        }

        private string _sysLogin = string.Empty;
        [System.ComponentModel.Category(c_category_other)]
        [System.ComponentModel.DisplayName("平台用户名")]
        [System.ComponentModel.Description("")]
        public string SysUid
        {
            get { return _sysLogin; }
            set { _sysLogin = value; }
        }

        private string _sysPassword = string.Empty;
        /// <summary>
        /// PasswordPropertyText masks the value in the property grid display.
        /// </summary>
        [System.ComponentModel.Category(c_category_other)]
        [System.ComponentModel.DisplayName("平台用户密码")]
        [System.ComponentModel.PasswordPropertyText(true)]
        public string SysPassword
        {
            get { return _sysPassword; }
            set { _sysPassword = value; }
        }
    }
}
