/*
 * Encrypts text with AES under a key derived from a string, returning Base64 of a random IV
 * followed by the ciphertext; Decrypt splits and reverses that. Both directions get the same key
 * through GetKey, so only the key string must be shared, and the IV travels inside the output.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
namespace Utility.Encryption
{
    /// <summary>
    /// 向量加密解密类（AES，密钥由key字符串导出，随机向量放在密文之前）
    /// </summary>
    abstract class Vector
    {
        private static byte[] GetKey(string key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // SHA-256 of the UTF-8 string always yields 32 bytes, so AES runs with a 256-bit
                // key whatever the string's length.
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        public static string Encrypt(string key, string source)
        {
            using (SymmetricAlgorithm sa = Aes.Create())
            {
                sa.Key = GetKey(key);
                // A fresh IV on each call makes two encryptions of the same text differ.
                sa.GenerateIV();
                MemoryStream ms = new MemoryStream();
                // The IV is written first, unencrypted, so Decrypt can read it back from the front
                // of the output.
                ms.Write(sa.IV, 0, sa.IV.Length);
                CryptoStream cs = new CryptoStream(ms, sa.CreateEncryptor(), CryptoStreamMode.Write);
                byte[] byt = Encoding.UTF8.GetBytes(source);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                cs.Close();
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static string Decrypt(string key, string source)
        {
            byte[] byt = Convert.FromBase64String(source);
            using (SymmetricAlgorithm sa = Aes.Create())
            {
                sa.Key = GetKey(key);
                // AES has a 128-bit block, so the first 16 decoded bytes are taken as the IV and
                // the rest as ciphertext.
                byte[] iv = new byte[sa.BlockSize / 8];
                Array.Copy(byt, iv, iv.Length);
                sa.IV = iv;
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, sa.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(byt, iv.Length, byt.Length - iv.Length);
                // With a wrong key the padding check here usually throws CryptographicException
                // instead of producing text.
                cs.FlushFinalBlock();
                cs.Close();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
