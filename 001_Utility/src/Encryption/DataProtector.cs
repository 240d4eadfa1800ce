/*
 * Encrypts and decrypts bytes with Windows DPAPI, for the machine or the current user as chosen in
 * the constructor. Decrypt needs the same scope and entropy as Encrypt.
 */
using System.Security.Cryptography;
namespace Utility.Encryption
{
    /// <summary>
    /// 绑定计算机或当前用户的数据保护（ProtectedData）
    /// </summary>
    public class DataProtector
    {
        public enum Store { USE_MACHINE_STORE = 1, USE_USER_STORE }

        private DataProtectionScope scope;

        public DataProtector(Store store)
        {
            // Only USE_MACHINE_STORE maps to LocalMachine; every other value, even an undefined
            // one cast to Store, gives CurrentUser.
            scope = store == Store.USE_MACHINE_STORE ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }

        public byte[] Encrypt(byte[] plainText, byte[] optionalEntropy)
        {
            return ProtectedData.Protect(plainText, optionalEntropy, scope);
        }

        public byte[] Decrypt(byte[] cipherText, byte[] optionalEntropy)
        {
            return ProtectedData.Unprotect(cipherText, optionalEntropy, scope);
        }
    }
}
