using System;
using System.Security.Cryptography;
using System.Text;

namespace FendeVel.Platform.General
{
    /// <summary>
    /// Reversible encryption of short texts, such as a password kept in a saved file: AES with a
    /// fresh IV in front of the cipher text, written as Base64.
    /// </summary>
    public static class Encrypt
    {
        private static readonly byte[] s_key = SHA256.HashData(Encoding.UTF8.GetBytes("FendeVel.Platform.General.Encrypt"));

        public static string EncryptString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Throws FormatException or CryptographicException when text was not made by
        /// EncryptString.
        /// </summary>
        public static string DecryptString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = s_key;
                byte[] iv = new byte[16];
                Array.Copy(data, iv, iv.Length);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, iv.Length, data.Length - iv.Length), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
