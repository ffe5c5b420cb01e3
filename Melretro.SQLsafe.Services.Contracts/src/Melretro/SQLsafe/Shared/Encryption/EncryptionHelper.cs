namespace Melretro.SQLsafe.Shared.Encryption
{
    /// <summary>
    /// Light encryption of the passwords carried in the service contracts (FileTestRequest,
    /// RestRestoreDatabase, RestoreSource). Hands over to the common library's
    /// Melretro.SQLsafe.Common.Helpers.EncryptionHelper, which uses the same algorithm and key as the
    /// core services, so either side reads the other's values. Null or empty text is returned as it is.
    /// </summary>
    public static class EncryptionHelper
    {
        public static string QuickEncrypt(string plaintext)
        {
            return Common.Helpers.EncryptionHelper.QuickEncrypt(plaintext);
        }

        public static string QuickDecrypt(string encryptedText)
        {
            return Common.Helpers.EncryptionHelper.QuickDecrypt(encryptedText);
        }
    }
}
