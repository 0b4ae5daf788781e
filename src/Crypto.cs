using System;
using System.Security.Cryptography;
using System.Text;

namespace AlphaControlAgent
{
    /// <summary>
    /// AES (CBC) whose key and IV are derived from a password and a salt with Rfc2898DeriveBytes;
    /// the cipher text is Base64.
    /// </summary>
    public static class Crypto
    {
        public static string Encrypt(string plainText, string password, string salt)
        {
            using (Aes aes = CreateAes(password, salt))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        /// <summary>
        /// Throws FormatException or CryptographicException on a text that Encrypt did not make
        /// with the same password and salt.
        /// </summary>
        public static string Decrypt(string cipherText, string password, string salt)
        {
            using (Aes aes = CreateAes(password, salt))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        private static Aes CreateAes(string password, string salt)
        {
            using (Rfc2898DeriveBytes keyDerivation = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt)))
            {
                Aes aes = Aes.Create();
                aes.Key = keyDerivation.GetBytes(32);
                aes.IV = keyDerivation.GetBytes(16);
                return aes;
            }
        }
    }
}
