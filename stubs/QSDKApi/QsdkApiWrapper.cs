// Stand-in for the product's native QSDK library (QSDKApiCsWrapper.QSDKApi): password decryption,
// the reverse of the CVPasswordCppSharp stand-in's encryption.
using System.Text;

namespace QSDKApiCsWrapper.QSDKApi
{
    public static class QsdkApiWrapper
    {
        /// <summary>Decrypts enc into plain, up to plainSize characters; 0 on success.</summary>
        public static int QDecryptPasswordAnsi(string enc, StringBuilder plain, ref int plainSize)
        {
            try
            {
                string text = AppMgrCppSharp.CVPasswordCppSharp.Decrypt(enc);
                if (text.Length > plainSize)
                {
                    return 2;
                }
                plain.Clear().Append(text);
                plainSize = text.Length;
                return 0;
            }
            catch (System.Exception)
            {
                return 1;
            }
        }
    }
}
