// Stand-in for the web library (DM2WebLib, outside code): the sign-in app types, a user's domain
// settings, and a domain's full details from the CommServe stand-in's data file ("domains").
using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;
using GALLANIX.WebServer.CommServe;

namespace DM2WebLib
{
    public static class SAML
    {
        public enum supportedAppType
        {
            DDS = 3
        }
    }

    public class UserDomainItem
    {
        public bool isDomainControllerEnabled { get; set; }
        public string HostName { get; set; }
        public int Port { get; set; }
        public bool UseSecureLDAP { get; set; }
        public string ServicePass { get; set; }
        public int ServiceType { get; set; }
        public string ServiceUser { get; set; }
    }

    public static class DomainExtensions
    {
        /// <summary>The domain of that name as the CommServe holds it; only the name when unknown.</summary>
        public static DomainInfo GetFullDomainInfo(this string domainName)
        {
            return (CommServ.Instance.Data<List<DomainInfo>>("domains") ?? new List<DomainInfo>())
                .FirstOrDefault(d => string.Equals(d.domainName, domainName, StringComparison.OrdinalIgnoreCase))
                ?? new DomainInfo { domainName = domainName };
        }
    }
}
