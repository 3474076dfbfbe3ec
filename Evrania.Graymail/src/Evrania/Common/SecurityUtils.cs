/*
 * Encrypts and decrypts data with Windows DPAPI, bound to the current user. Each result is
 * prefixed with 20 fresh random entropy bytes, which decryption reads back before unprotecting.
 * The string methods wrap this with UTF-8 and Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Evrania.Common
{
    class SecurityUtils
    {
        public static byte[] EncryptData(byte[] plain)
        {
            var entropy = new byte[20];

            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(entropy);
            }

            var encrypted = ProtectedData.Protect(plain, entropy,DataProtectionScope.CurrentUser);
            // The cipher layout is entropy in bytes 0 to 19, then the DPAPI blob. For example, a
            // 200-byte blob gives a 220-byte cipher.
            var cipher = new byte[entropy.Length + encrypted.Length];

            Buffer.BlockCopy(entropy, 0, cipher, 0, entropy.Length);
            Buffer.BlockCopy(encrypted, 0, cipher, entropy.Length, encrypted.Length);

            return cipher;
        }

        public static byte[] DecryptData(byte[] cipher)
        {
            var entropy = new byte[20];
            Buffer.BlockCopy(cipher, 0, entropy, 0, entropy.Length);

            // Everything after the 20-byte prefix is the DPAPI blob. With CurrentUser scope,
            // Unprotect succeeds only for the user who encrypted the data.
            var encrypted = new byte[cipher.Length - entropy.Length];
            Buffer.BlockCopy(cipher, entropy.Length, encrypted, 0, cipher.Length - entropy.Length);

            var plain = ProtectedData.Unprotect(encrypted, entropy, DataProtectionScope.CurrentUser);

            return plain;
        }

        public static string EncryptString(string plain)
        {
            var data = Encoding.UTF8.GetBytes(plain);
            var cipher = EncryptData(data);

            return Convert.ToBase64String(cipher);
        }

        public static string DecryptString(string cipher)
        {
            var encrypted = Convert.FromBase64String(cipher);
            var data = DecryptData(encrypted);

            return Encoding.UTF8.GetString(data);
        }
    }
}
