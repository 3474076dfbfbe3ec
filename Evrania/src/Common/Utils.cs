/*
 * Base64Utils turns text into Base64 over its UTF-16 bytes and back. SecurityUtils protects bytes
 * with Windows DPAPI for the current user and puts a fresh 20-byte random entropy value in front
 * so DecryptData can split it off again. EncryptString and DecryptString wrap that pair with UTF-8
 * and Base64 so the result can be kept as text.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Evrania.Common
{
    class Base64Utils
    {
        public static string EncodeTo64(string toEncode)
        {
            // ASCIIEncoding.Unicode is the inherited Encoding.Unicode, which is UTF-16
            // little-endian: "abc" gives 6 bytes and an 8-character Base64 string.
            byte[] toEncodeAsBytes = ASCIIEncoding.Unicode.GetBytes(toEncode);
            string returnValue = Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }
        public static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);
            string returnValue = ASCIIEncoding.Unicode.GetString(encodedDataAsBytes);
            return returnValue;
        }
    }
    class SecurityUtils
    {
        public static byte[] EncryptData(byte[] plain)
        {
            // The output is 20 entropy bytes followed by the DPAPI blob, and DecryptData depends
            // on this fixed 20-byte prefix.
            byte[] entropy = new byte[20];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }
            // CurrentUser scope means only the same Windows account can unprotect the blob.
            byte[] protectedData = ProtectedData.Protect(plain, entropy, DataProtectionScope.CurrentUser);

            byte[] cipher = new byte[entropy.Length + protectedData.Length];
            Buffer.BlockCopy(entropy, 0, cipher, 0, entropy.Length);
            Buffer.BlockCopy(protectedData, 0, cipher, entropy.Length, protectedData.Length);
            return cipher;
        }
        public static byte[] DecryptData(byte[] cipher)
        {
            byte[] entropy = new byte[20];
            // Input shorter than 20 bytes makes these copies throw, and a changed prefix or blob
            // makes Unprotect fail.
            Buffer.BlockCopy(cipher, 0, entropy, 0, entropy.Length);

            byte[] protectedData = new byte[cipher.Length - entropy.Length];
            Buffer.BlockCopy(cipher, entropy.Length, protectedData, 0, cipher.Length - entropy.Length);

            byte[] plain = ProtectedData.Unprotect(protectedData, entropy, DataProtectionScope.CurrentUser);
            return plain;
        }

        public static string EncryptString(string plain)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(plain);
            return Convert.ToBase64String(EncryptData(buffer));
        }
        public static string DecryptString(string cipher)
        {
            byte[] buffer = Convert.FromBase64String(cipher);
            return Encoding.UTF8.GetString(DecryptData(buffer));
        }
    }
}
