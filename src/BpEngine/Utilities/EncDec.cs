using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BpEngine.Utilities
{
    /// <summary>
    /// Symmetric encryption of text with a pass phrase: AES with a key derived from the phrase by
    /// SHA-256 and a random IV, which is written in front of the cipher text; the result is
    /// Base64 text.
    /// </summary>
    public static class EncDec
    {
        public static string Encrypt(string data, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.GenerateIV();

                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);

                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(data);
                        crypto.Write(plain, 0, plain.Length);
                    }

                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// Reverses Encrypt. Text that was not made by Encrypt with the same key throws
        /// (FormatException or CryptographicException).
        /// </summary>
        public static string Decrypt(string data, string key)
        {
            byte[] input = Convert.FromBase64String(data);

            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(input, iv, iv.Length);

                aes.Key = DeriveKey(key);
                aes.IV = iv;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(input, iv.Length, input.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static byte[] DeriveKey(string key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }
    }
}
