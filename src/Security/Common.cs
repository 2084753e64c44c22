/*
 * Hashes text with MD5 into uppercase hex. Check compares a code against the hash of this
 * machine's processor id joined with a fixed suffix.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace altaTec.Security
{
    public class Common
    {
        public static string HashStringWithMD5(string pwd)
        {
            MD5 md5 = MD5.Create(); //实例化一个md5对像
            // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
            byte[] encryptStr = md5.ComputeHash(Encoding.UTF8.GetBytes(pwd));
            string hashString = "";
            for (int i = 0; i < encryptStr.Length; i++)
            {
                // Each byte becomes two uppercase hex digits; for example 0x0A gives "A", padded
                // to "0A". The result is therefore always 32 characters.
                hashString = hashString + encryptStr[i].ToString("X").PadLeft(2, '0');
            }

            return hashString;
        }


        public static bool TryGetValue(string str,string keyName,out string val)
        {
            val = string.Empty;
            return true;
        }

        public static   bool Check(string code)
        {
            string str=ComputerInfo.GetCpuID();
            string key=HashStringWithMD5(string.Format("{0}SALT_PLACEHOLDER",str));
            // The comparison ignores case, so a lowercase hex code also matches.
            return key.Equals(code,StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
