// Stand-in for the web library's configuration (DM2WebLib.dmConf, outside code): decryption of a
// password stored encrypted by the native password library.
using AppMgrCppSharp;

namespace DM2WebLib
{
    public static partial class dmConf
    {
        public static string GetDecryptedPassword(string encryptedPassword)
        {
            return CVPasswordCppSharp.Decrypt(encryptedPassword);
        }
    }
}
