// Stand-in for the product's content-indexing message library DM2ContentIndexingMsg (outside
// code): the credential check and Domino login messages.
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class Error : ProcessingInfoBase
    {
        public enum errorCodes
        {
            FAILED_TO_VALIDATE_CANONICALNAME = 1401
        }

        public int errorCode { get; set; }
        public string errLogMessage { get; set; }
    }

    public class CheckCredentialReq : ProcessingInfoBase
    {
        public string username { get; set; }
        public string password { get; set; }
        public string domain { get; set; }
        public string commserver { get; set; }
        public int ccn { get; set; }
    }

    public class CheckCredentialResp : ProcessingInfoBase
    {
        public List<Error> errList { get; set; }
        public string userGUID { get; set; }
        public string userName { get; set; }
        public string aliasName { get; set; }
        public int ccn { get; set; }
    }

    public class DomainInfo : ProcessingInfoBase
    {
        public string commServ { get; set; }
        public string domainName { get; set; }
        public bool enabled { get; set; }
        public string hostName { get; set; }
        public bool isCS { get; set; }
        public int port { get; set; }
        public bool secureLDAP { get; set; }
        public string servicePassword { get; set; }
        public int serviceType { get; set; }
        public string serviceUserName { get; set; }
    }

    public class UserInfo : ProcessingInfoBase
    {
        public DomainInfo domain { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string userGuid { get; set; }
        public string aliasName { get; set; }
    }

    public class DominoLoginReq : ProcessingInfoBase
    {
        public UserInfo userInformation { get; set; }
    }

    public class DominoLoginResp : ProcessingInfoBase
    {
        public List<Error> errList { get; set; }
        public string canonicalName { get; set; }
        public string nsfFile { get; set; }
    }
}
