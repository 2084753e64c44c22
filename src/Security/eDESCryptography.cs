/*
 * Encrypts and decrypts strings with DES, using a key derived from the number of whole days
 * between a given moment and a fixed reference time. Ciphertext travels as uppercase hex. Both
 * directions need instances built from the same date for their keys to agree.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace altaTec.Security
{
    public class eDESCryptography
    {
        private DateTime c_standardTime = new  DateTime(1979,1,18,1,20,0);
        private const string c_securityCode="KEY_";
        private DateTime currentTime;
        private string key;

        /// <summary>
        /// The day count is floored, padded on the right with '-' to at least four characters, and
        /// its last four characters are appended to the prefix, giving the eight-byte key DES
        /// needs. For example, 12 days gives "12--" and 12345 days gives "2345".
        /// </summary>
        public eDESCryptography(DateTime currentDateTime)
        {
            currentTime=currentDateTime;
            TimeSpan timeSpan=currentTime.Subtract(c_standardTime);
            string cTime=Convert.ToString(Math.Floor(timeSpan.TotalDays)).PadRight(4,'-');
            key = c_securityCode + cTime.Substring(cTime.Length - 4);
        }

        /// <summary>
        /// The parameterless form fixes the date, so every instance built this way shares one key.
        /// </summary>
        public eDESCryptography():this(new DateTime(2007,2,20,11,0,0))
        {
        }

        public string Decrypt(string content)
        {
            try
            {
                return DesDecrypt(content, key);
            }
            catch
            {
                // Any failure, including bad hex or a wrong key, surfaces as this single message.
                throw new Exception("字符串格式错误！");
            }
        }

        public string Encrypt(string content)
        {
            return DesEncrypt(content, key);
        }

        private string DesDecrypt(string content, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // Two hex characters make one byte; with an odd length the last character is ignored.
            byte[] inputByteArray = new byte[content.Length / 2];
            for (int x = 0; x < content.Length / 2; x++)
            {
                int i = (Convert.ToInt32(content.Substring(x * 2, 2), 16));
                inputByteArray[x] = (byte)i;
            }
            des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            // The same eight bytes serve as key and IV, and DesEncrypt sets them identically.
            des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            // Bytes are decoded with Encoding.Default, the same way DesEncrypt encoded them, so
            // both sides must share that code page.
            return System.Text.Encoding.Default.GetString(ms.ToArray());
        }

        private string DesEncrypt(String content, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = System.Text.Encoding.Default.GetBytes(content);
            des.Key = System.Text.Encoding.ASCII.GetBytes(sKey);
            des.IV = System.Text.Encoding.ASCII.GetBytes(sKey);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // X2 keeps exactly two digits per byte, which is the form DesDecrypt parses.
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

    }
}
