/*
 * Holds the feedback FTP settings read from appSettings, plus a DES pair that turns strings into
 * Base64 ciphertext and back. Both methods use the same static key and IV, so only DesDecrypt with
 * those exact values reads what DesEncrypt produced. DesEncrypt writes the text as UTF-8 through a
 * CryptoStream into memory and returns the used bytes as Base64. DesDecrypt undoes two character
 * substitutions, decodes the Base64 and reads the decrypted bytes back as text.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelneTro.Common.Utls
{
    public class FTPUtl
    {
        // Feedback FTP server, from appSettings; Rpt_Url ends with '/'. Unset, feedback is not uploaded.
        public static string Rpt_Url = ConfigurationManager.AppSettings["Rpt_Url"];
        /// <summary>
        /// AppSettings returns null for a missing key, so user and password are null when they are
        /// not configured.
        /// </summary>
        public static string Rpt_User = ConfigurationManager.AppSettings["Rpt_User"];
        public static string Rpt_Pwd = ConfigurationManager.AppSettings["Rpt_Pwd"];

        public static byte[] _KEY = Encoding.ASCII.GetBytes("KEY_HERE");       // 定义密钥(64 bit , 8 byte)
        public static byte[] _IV = { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };        // 定义向量IV(64bit , 8 byte)

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="normalTxt">正文</param>
        /// <returns>密文</returns>
        public static string DesEncrypt(string normalTxt)
        {
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            MemoryStream stream = new MemoryStream(); // 直接实例化一个memory用于存储CryptoStream的加密结果
            CryptoStream stream2 = new CryptoStream(stream, provider.CreateEncryptor(_KEY, _IV), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(stream2);
            writer.Write(normalTxt);
            writer.Flush();
            // The writer is flushed first so every character reaches the crypto stream.
            // FlushFinalBlock then writes the last padded block, without which the output would be
            // cut short. With the default padding, 5 ASCII characters become 8 bytes, which is 12
            // Base64 characters.
            stream2.FlushFinalBlock();
            writer.Flush();

            //下面的代码是为了返64位的字符串
            return Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length);
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="securityTxt">密文</param>
        /// <returns>正文</returns>
        public static string DesDecrypt(string securityTxt)
        {
            Byte[] Result;
            try
            {
                // 增加非法字符的处理
                securityTxt = securityTxt.Replace("_%_", "/");
                securityTxt = securityTxt.Replace("-%-", "#");
                // Null input, which fails at Replace, and text that is not valid Base64 both end
                // in the catch and return null.
                Result = Convert.FromBase64String(securityTxt);
            }
            catch
            {
                return null;
            }
            DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
            MemoryStream stream = new MemoryStream(Result);
            CryptoStream stream2 = new CryptoStream(stream, provider.CreateDecryptor(_KEY, _IV), CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(stream2);
            // Errors during decryption, such as bad padding from a different key, are not caught
            // and reach the caller.
            return reader.ReadToEnd();
        }
    }
}
