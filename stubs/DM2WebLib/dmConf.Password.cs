// Stand-in for the web library's configuration (DM2WebLib.dmConf, outside code): password
// encoding, the native password library's encryption (AES, key from PasswordEncryptionKey).
using AppMgrCppSharp;

namespace DM2WebLib
{
    public static partial class dmConf
    {
        public static string encodePass(string password)
        {
            string encoded = string.Empty;
            new CVPasswordCppSharp(false).encryptStrong(password ?? string.Empty, ref encoded);
            return encoded;
        }

        public static string decodePass(string encoded)
        {
            return CVPasswordCppSharp.Decrypt(encoded);
        }

        /// <summary>A password stored encrypted by the native password library, decrypted.</summary>
        public static string GetDecryptedPassword(string encryptedPassword)
        {
            return decodePass(encryptedPassword);
        }
    }
}
