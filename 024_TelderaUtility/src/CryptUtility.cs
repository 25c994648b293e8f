namespace Teldera.Utility {
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    ///     Encrypts settings such as passwords for the current user (data protection API).
    /// </summary>
    public static class CryptUtility {

        public static byte[] CryptData(string data) {
            ArgumentValidator.ValidateNotNull(data, "data");
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser);
        }

        public static string DecryptData(byte[] data) {
            ArgumentValidator.ValidateNotNull(data, "data");
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
        }
    }
}
