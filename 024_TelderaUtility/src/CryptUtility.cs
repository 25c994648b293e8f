namespace Teldera.Utility {
    using System;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    ///     Encrypts settings such as passwords for the current user (data protection API).
    /// </summary>
    public static class CryptUtility {

        public static string CryptData(string data) {
            ArgumentValidator.ValidateNotNull(data, "data");
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser));
        }

        public static string DecryptData(string data) {
            ArgumentValidator.ValidateNotNull(data, "data");
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser));
        }
    }
}
