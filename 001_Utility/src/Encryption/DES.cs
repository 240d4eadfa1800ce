/*
 * Encrypts and decrypts UTF-8 strings with DES and carries the ciphertext as Base64 text. Both
 * directions derive an 8-byte key and IV from the given strings in the same way. A value therefore
 * decrypts only with the same key and IV text that encrypted it. The two-argument overloads reuse
 * the key text as the IV.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
namespace Utility.Encryption
{
    /// <summary>
    /// DES加密解密类
    /// </summary>
    abstract class DES
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="originalValue"></param>
        /// <param name="key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static string Encrypt(string originalValue, string key, string IV)
        {
            // Appending eight characters and then cutting to the first eight pads short keys and
            // truncates long ones. For example, "abc" becomes "abc12345" and "abcdefghij" becomes
            // "abcdefgh". The IV is handled the same way.
            key = key + "12345678";
            IV = IV + "12345678";
            key = key.Substring(0, 8);
            IV = IV.Substring(0, 8);
            //中文等非ASCII字符的UTF8字节多于8个，只取前8个字节
            byte[] keyBytes = Encoding.UTF8.GetBytes(key), ivBytes = Encoding.UTF8.GetBytes(IV);
            // DES needs exactly 8 bytes for both key and IV. Resize keeps the first 8 bytes, so
            // eight CJK characters give 24 UTF-8 bytes, of which only 8 remain, and the key may
            // end partway through a character.
            Array.Resize(ref keyBytes, 8);
            Array.Resize(ref ivBytes, 8);
            SymmetricAlgorithm sa = new DESCryptoServiceProvider();
            sa.Key = keyBytes;
            sa.IV = ivBytes;
            ICryptoTransform ct = sa.CreateEncryptor();
            byte[] byt = Encoding.UTF8.GetBytes(originalValue);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
            cs.Write(byt, 0, byt.Length);
            // FlushFinalBlock writes the last padded block. Without it the output would be missing
            // its final bytes.
            cs.FlushFinalBlock();
            cs.Close();
            // The ciphertext bytes are returned as Base64 so they can travel as a plain string.
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// 加密，此处作了简化
        /// </summary>
        /// <param name="originalValue"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Encrypt(string originalValue, string key)
        {
            // The key text doubles as the IV, so both are derived from the same padded 8
            // characters.
            return Encrypt(originalValue, key, key);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="encryptedValue"></param>
        /// <param name="key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static string Decrypt(string encryptedValue, string key, string IV)
        {
            key = key + "12345678";
            IV = IV + "12345678";
            key = key.Substring(0, 8);
            IV = IV.Substring(0, 8);
            //中文等非ASCII字符的UTF8字节多于8个，只取前8个字节
            byte[] keyBytes = Encoding.UTF8.GetBytes(key), ivBytes = Encoding.UTF8.GetBytes(IV);
            Array.Resize(ref keyBytes, 8);
            Array.Resize(ref ivBytes, 8);
            SymmetricAlgorithm sa = new DESCryptoServiceProvider();
            sa.Key = keyBytes;
            sa.IV = ivBytes;
            ICryptoTransform ct = sa.CreateDecryptor();
            // The input must be valid Base64, or FromBase64String throws a FormatException.
            byte[] byt = Convert.FromBase64String(encryptedValue);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
            cs.Write(byt, 0, byt.Length);
            // If the key or IV differs from the one used to encrypt, the padding check here can
            // throw a CryptographicException, or the decrypted text comes out garbled.
            cs.FlushFinalBlock();
            cs.Close();
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// 解密，简化
        /// </summary>
        /// <param name="encryptedValue"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Decrypt(string encryptedValue, string key)
        {
            // Pairs with the two-argument Encrypt, which also reuses the key as the IV.
            return Decrypt(encryptedValue, key, key);
        }
    }
}
