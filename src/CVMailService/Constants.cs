/*
 * Holds string constants for the mail service: a local EWS address, an Office 365 EWS address and
 * two key strings.
 */
using System;

namespace CVMailService
{
    static class Constants
    {
        public const String LOCAL_EWS_URL = @"https://localhost/ews/exchange.asmx";
        public const String OFFICE365_AUTO_DISCOVER_URL = @"https://outlook.office365.com/EWS/Exchange.asmx";
        public const String OFFICE365_ENVIRONMENT_KEY = @"exchangeonline";
        public const String EWS_MULTI_CLIENTS = @"ewsmulticlients";
    }
}
