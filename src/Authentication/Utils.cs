using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using GALLANIX.WebServer.Handlers.MultiCommCellHelper;

namespace GALLANIX.WebServer.Handlers.Authentication
{
    /// <summary>
    /// Calls of other commcells' web services, and the key encryption of what is handed to them.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Calls a REST API with the server's shared HttpClient. Gives 0 when it answers with
        /// success, else the HTTP status, or -1 when nothing answers; responseXml holds the answer.
        /// </summary>
        public static int InvokeRestApi(string url, string requestXml, out string responseXml, string authToken, string method)
        {
            responseXml = string.Empty;
            try
            {
                Uri uri = new Uri(url);
                HttpClient client = MultiCommCellHttpClientManager.GetInstance().GetHttpClient(uri.GetLeftPart(UriPartial.Authority));
                using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
                {
                    if (!string.IsNullOrEmpty(requestXml))
                    {
                        request.Content = new StringContent(requestXml, Encoding.UTF8, "application/xml");
                    }
                    if (!string.IsNullOrEmpty(authToken))
                    {
                        request.Headers.Add("Authtoken", authToken);
                    }
                    using (HttpResponseMessage response = client.Send(request))
                    using (var reader = new StreamReader(response.Content.ReadAsStream()))
                    {
                        responseXml = reader.ReadToEnd();
                        return response.IsSuccessStatusCode ? 0 : (int)response.StatusCode;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is UriFormatException)
            {
                responseXml = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// Encrypts text with a key (AES, the key's SHA-256 as the AES key): base64 of the IV and
        /// the cipher text.
        /// </summary>
        public static string Encrypt_key(string text, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text ?? string.Empty), aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }
    }
}
