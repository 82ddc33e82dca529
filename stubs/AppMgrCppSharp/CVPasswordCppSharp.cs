// Stand-in for the product's native password library (AppMgrCppSharp.CVPasswordCppSharp): strong
// encryption with the framework's AES, its key taken from the setting PasswordEncryptionKey.
using System;
using System.Security.Cryptography;
using System.Text;
using GALLANIX.WebServer.Handlers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AppMgrCppSharp
{
    public class CVPasswordCppSharp
    {
        public CVPasswordCppSharp(bool useLegacy)
        {
        }

        /// <summary>Encrypts plain into enc (base64 of IV and cipher text); nonzero on success.</summary>
        public int encryptStrong(string plain, ref string enc)
        {
            using var aes = CreateAes();
            byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV);
            byte[] result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            enc = Convert.ToBase64String(result);
            return 1;
        }

        internal static string Decrypt(string enc)
        {
            using var aes = CreateAes();
            byte[] data = Convert.FromBase64String(enc);
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            string key = CVWebHandlerBase.HostServices.GetRequiredService<IConfiguration>()["PasswordEncryptionKey"];
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
