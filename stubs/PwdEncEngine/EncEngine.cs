// Replacement for the maker's own password engine (PwdEncEngine), which no registry serves.
// AES keyed by the second argument through Rfc2898DeriveBytes; a random salt and IV are kept
// in front of the cipher text, and the whole is returned as Base64.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PwdEncEngine
{
    /// <summary>
    /// Encrypt and Decrypt pair up only under the same key string. Decrypt reads the 16-byte salt
    /// and one AES block of IV from the front of the decoded bytes, then derives the 32-byte key
    /// again with 10000 iterations.
    /// </summary>
    public static class EncEngine
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string text, string key)
        {
            using (var aes = Aes.Create())
            {
                byte[] salt = new byte[SaltSize];
                using (var rng = RandomNumberGenerator.Create())
                    rng.GetBytes(salt);
                aes.Key = DeriveKey(key, salt);
                aes.GenerateIV();

                using (var output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public static string Decrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                int ivSize = aes.BlockSize / 8;
                byte[] salt = new byte[SaltSize];
                byte[] iv = new byte[ivSize];
                Array.Copy(data, 0, salt, 0, SaltSize);
                Array.Copy(data, SaltSize, iv, 0, ivSize);
                aes.Key = DeriveKey(key, salt);
                aes.IV = iv;

                using (var decryptor = aes.CreateDecryptor())
                {
                    int offset = SaltSize + ivSize;
                    byte[] plain = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static byte[] DeriveKey(string key, byte[] salt)
        {
            using (var derive = new Rfc2898DeriveBytes(key, salt, Iterations))
                return derive.GetBytes(32);
        }
    }
}
