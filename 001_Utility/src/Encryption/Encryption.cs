/*
 * Gathers static string conversions, one of which SQLiteHelper uses to decode its connection
 * string. The reversible ones use a DataProtector with a machine or user store, plain Base64, or
 * pass straight through to the Vector and DES classes. The one-way digests (MD5, SHA-1, SHA-256,
 * SHA-512) hash the text's bytes in the system default encoding and return lowercase hexadecimal,
 * two characters per byte. HashPassword hands its text and format to FormsAuthentication. The
 * class is abstract and has only static members, so it cannot be instantiated directly.
 */
using System;
using System.Text;
using System.Web.Security;

namespace Utility.Encryption
{
    public abstract class Encryption
    {
        /// <summary>
        /// 对字符串进行加密
        /// </summary>
        /// <param name="instr">需加密字符串</param>
        /// <returns>加密后字符串</returns>
        public static string Base64_Encrypt(string instr, bool use_machine_store)
        {
            // Base64_Decrypt chooses the store the same way, so callers pass the same flag to both
            // methods.
            DataProtector dp = new DataProtector(use_machine_store == true ? DataProtector.Store.USE_MACHINE_STORE : DataProtector.Store.USE_USER_STORE);
            try
            {
                //加密（注意：需要将中文转成英文之后加密）。
                Byte[] plain_bytes = Encoding.ASCII.GetBytes(instr.Trim());
                // The bytes come from ASCII after trimming, so each non-ASCII character has
                // already become '?' and cannot be recovered on decryption.
                Byte[] encrypted_bytes = dp.Encrypt(plain_bytes, null);
                // Base64 turns the encrypted bytes into text that can be kept in a configuration
                // value.
                return Convert.ToBase64String(encrypted_bytes);
            }
            finally
            {
                dp = null;
            }
        }
        /// <summary>
        /// 对字符串解密
        /// </summary>
        public static string Base64_Decrypt(string instr, bool use_machine_store)
        {
            DataProtector dp = new DataProtector(use_machine_store == true ? DataProtector.Store.USE_MACHINE_STORE : DataProtector.Store.USE_USER_STORE);

            try
            {

                //解密。
                Byte[] encrypted_bytes = Convert.FromBase64String(instr.Trim());
                // Reverses Base64_Encrypt: Base64 text to bytes, decrypt, then ASCII; invalid
                // Base64 throws FormatException, which the catch rethrows unchanged.
                Byte[] decrypted_bytes = dp.Decrypt(encrypted_bytes, null);
                return Encoding.ASCII.GetString(decrypted_bytes);
            }
            catch
            {
                throw;
            }
            finally
            {
                dp = null;
            }
        }
        /// <summary>
        /// 不限计算机加密
        /// </summary>
        public static string Base64_Encrypt(string instr)
        {
            // Unlike the overload with the store flag, no key is involved, so
            // Base64_Decrypt(string) alone reverses it; the bytes depend on the machine's default
            // encoding.
            return Convert.ToBase64String(Encoding.Default.GetBytes(instr));
        }
        /// <summary>
        /// 不限计算机解密
        /// </summary>
        public static string Base64_Decrypt(string instr)
        {
            return Encoding.Default.GetString(Convert.FromBase64String(instr));
        }
        /// <summary>
        /// 向量加密
        /// </summary>
        public static string Vector_Encrypt(string source, string key)
        {
            // The Vector class takes the key first and the source second, the reverse of this
            // wrapper's parameter order.
            return Vector.Encrypt(key, source);
        }
        /// <summary>
        /// 向量解密
        /// </summary>
        public static string Vector_Decrypt(string source, string key)
        {
            // Same reversed argument order as Vector_Encrypt.
            return Vector.Decrypt(key, source);
        }
        /// <summary>
        /// DES加密
        /// </summary>
        public static string Des_Encrypt(string source, string key)
        {
            // DES takes the source first and the key second; the overloads with IV pass it through
            // as a third argument.
            return DES.Encrypt(source, key);
        }
        public static string Des_Encrypt(string source, string key, string IV)
        {
            return DES.Encrypt(source, key, IV);
        }

        /// <summary>
        /// DES解密
        /// </summary>
        public static string Des_Decrypt(string source, string key)
        {
            return DES.Decrypt(source, key);
        }
        public static string Des_Decrypt(string source, string key, string IV)
        {
            return DES.Decrypt(source, key, IV);
        }
        /// <summary>
        /// MD5 Encode
        /// </summary>
        public static string MD5(string str)
        {
            System.Security.Cryptography.MD5 m5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

            // An MD5 digest is 16 bytes, so the result is 32 hex characters; the x2 format writes
            // a byte of 10 as "0a".
            byte[] s = m5.ComputeHash(System.Text.Encoding.Default.GetBytes(str));
            string tmp = "";
            for (int i = 0; i < s.Length; i++)
            {
                tmp += s[i].ToString("x2");
            }
            m5.Clear();
            return tmp;
        }
        /// <summary>
        /// SHA1 Encode
        /// </summary>
        public static string SHA1(string str)
        {
            System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();

            // SHA-1 gives 20 bytes, so 40 hex characters; like MD5, the same text can hash
            // differently on machines whose default encodings differ.
            byte[] by = sha1.ComputeHash(System.Text.Encoding.Default.GetBytes(str));
            sha1.Clear();
            string tmp = "";
            for (int i = 0; i < by.Length; i++)
            {
                tmp += by[i].ToString("x2");
            }
            return tmp;
        }
        /// <summary>
        /// SHA256 Encode
        /// </summary>
        public static string SHA256(string str)
        {
            System.Security.Cryptography.SHA256 sha256 = new System.Security.Cryptography.SHA256Managed();

            // SHA-256 gives 32 bytes, so 64 hex characters.
            byte[] by = sha256.ComputeHash(System.Text.Encoding.Default.GetBytes(str));
            sha256.Clear();
            string tmp = "";
            for (int i = 0; i < by.Length; i++)
            {
                tmp += by[i].ToString("x2");
            }
            return tmp;
        }
        /// <summary>
        /// SHA512 Encode
        /// </summary>
        public static string SHA512(string str)
        {
            System.Security.Cryptography.SHA512 sha512 = new System.Security.Cryptography.SHA512Managed();

            // SHA-512 gives 64 bytes, so 128 hex characters.
            byte[] by = sha512.ComputeHash(System.Text.Encoding.Default.GetBytes(str));
            sha512.Clear();
            string tmp = "";
            for (int i = 0; i < by.Length; i++)
            {
                tmp += by[i].ToString("x2");
            }
            return tmp;
        }
        /// <summary>
        /// 单向加密
        /// </summary>
        public static string HashPassword(string str, string format)
        {
            // The format string goes through unchanged to
            // FormsAuthentication.HashPasswordForStoringInConfigFile, which accepts names such as
            // "MD5" and "SHA1".
            return FormsAuthentication.HashPasswordForStoringInConfigFile(str, format);
        }
    }
}
