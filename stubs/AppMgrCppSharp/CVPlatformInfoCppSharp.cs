// Stand-in for the product's native registry access (AppMgrCppSharp.CVPlatformInfoCppSharp):
// values persist in a JSON file in the temp folder, named by the setting RegistryFile.
using System.Collections.Generic;
using System.IO;
using GALLANIX.WebServer.Handlers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace AppMgrCppSharp
{
    public class CVPlatformInfoCppSharp
    {
        private static readonly object FileLock = new object();

        private static string FilePath => Path.Combine(Path.GetTempPath(), CVWebHandlerBase.HostServices.GetRequiredService<IConfiguration>()["RegistryFile"]);

        public void setValue(string section, string key, string value)
        {
            lock (FileLock)
            {
                var values = Load();
                values[section + "\\" + key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        public void setValue(string section, string key, uint value)
        {
            setValue(section, key, value.ToString());
        }

        public void getValue(string section, string key, ref string value)
        {
            lock (FileLock)
            {
                if (Load().TryGetValue(section + "\\" + key, out string stored))
                {
                    value = stored;
                }
            }
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }
    }
}
