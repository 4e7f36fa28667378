/*
 * Turns strings, byte arrays and streams into MD5 digests. Each call creates and disposes its own
 * hash object, so the methods hold no shared state. Every result is rendered as uppercase hex
 * without separators.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelneTro.Common.Utls
{
    public static class MD5Utl
    {

        public static string GetMD5String(string inputStr)
        {
            // The string is encoded as UTF-8, so the same path text always gives the same name in
            // the thumbnail caches.
            var inputBytes = Encoding.UTF8.GetBytes(inputStr);
            byte[] hash = null;
            using (HashAlgorithm algorithm = CreateAlgorithm())
            {
                hash = algorithm.ComputeHash(inputBytes);
            }

            return ConvertToString(hash);
        }

        public static string ComputeHash(byte[] inputBuffer)
        {
            var outputHashcode = default(byte[]);
            using (HashAlgorithm algorithm = CreateAlgorithm())
            {
                outputHashcode = algorithm.ComputeHash(inputBuffer);
            }
            return ConvertToString(outputHashcode);
        }

        public static string ComputeHash(System.IO.Stream inputStream)
        {
            var outputHashcode = default(byte[]);
            using (HashAlgorithm algorithm = CreateAlgorithm())
            {
                // Hashes from the stream's current position to its end.
                outputHashcode = ComputeHash(algorithm, inputStream);
            }
            return ConvertToString(outputHashcode);
        }

        private static HashAlgorithm CreateAlgorithm()
        {
            return new MD5CryptoServiceProvider();
        }

        private static byte[] ComputeHash(HashAlgorithm algorithm, System.IO.Stream inputStream)
        {
            return algorithm.ComputeHash(inputStream);
        }

        private static string ConvertToString(byte[] hashCode)
        {
            string result = string.Empty;
            if (null != hashCode && hashCode.Length > 0)
            {
                // BitConverter writes bytes such as {0x0A, 0xFF} as "0A-FF", and removing the
                // dashes gives "0AFF". An MD5 digest becomes 32 uppercase hex characters.
                result = BitConverter.ToString(hashCode);
                result = result.Replace("-", "");
            }
            return result;
        }

    }
}
