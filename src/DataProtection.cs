/*
 * Encrypts strings with Windows DPAPI, tied to the current user account, and decrypts them again,
 * returning null instead of throwing when the platform call fails. Strings are converted to bytes
 * as UTF-8 in both directions, and both calls pass the same extra entropy, so decryption succeeds
 * only with that entropy and the same user.
 */
using System.Security.Cryptography;
using System.Text;

namespace DominoAddin
{
    public static class DataProtection
    {
        public static byte[] Protect(string data)
        {
            var arr = Encoding.UTF8.GetBytes(data);
            return Protect(arr);
        }

        /// <summary>
        /// Both Protect and UnprotectInt use these bytes, so changing them makes data stored
        /// earlier undecryptable.
        /// </summary>
        static byte[] s_aditionalEntropy = Encoding.ASCII.GetBytes("ENTROPY_PLACEHOLDER");

        static byte[] Protect(byte[] data)
        {
            try
            {
                // Encrypt the data using DataProtectionScope.CurrentUser. The result can be decrypted
                //  only by the same current user.
                return ProtectedData.Protect(data, s_aditionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException ex)
            {
                TraceMsg.Error("Data was not encrypted. An error occurred.");
                TraceMsg.Error(ex);
                // The public Protect(string) passes this null straight to its caller.
                return null;
            }
        }

        public static string Unprotect(byte[] data)
        {
            var arr = UnprotectInt(data);
            // A failed decryption gives null rather than an empty string.
            if (arr == null)
                return null;
            var str = Encoding.UTF8.GetString(arr);
            return str;
        }

        static byte[] UnprotectInt(byte[] data)
        {
            try
            {
                // Decrypt the data using DataProtectionScope.CurrentUser.
                return ProtectedData.Unprotect(data, s_aditionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException ex)
            {
                TraceMsg.Error("Data was not decrypted. An error occurred.");
                TraceMsg.Error(ex);
                return null;
            }
        }
    }
}
