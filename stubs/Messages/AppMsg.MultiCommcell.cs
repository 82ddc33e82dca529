// Stand-in for the product's application message library AppMsg (outside code): the types the
// multi-commcell handler uses.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace AppMsg
{
    public class GenericEntityResponse : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorString { get; set; }
        public int warningCode { get; set; }
        public string warningMessage { get; set; }
        public GenericEntity entity { get; set; }
    }

    public class GenericResponse : ProcessingInfoBase
    {
        public List<GenericEntityResponse> response { get; set; }
    }

    public class WebEndpoints : ProcessingInfoBase
    {
        public List<string> webserverProxyUrls { get; set; }
        public List<string> webserverUrls { get; set; }
        public List<string> webconsoleUrls { get; set; }
    }

    public class CommcellUrlpair : ProcessingInfoBase
    {
    }

    public class GetLandingPageResponse : ProcessingInfoBase
    {
        public CommCellEntity commcell { get; set; }
        public string redirectUrl { get; set; }
    }

    public class SecurityAssociationThreeWay : ProcessingInfoBase
    {
        public UserEntity user { get; set; }
        public ProviderEntity company { get; set; }
        public CommCellEntity commcell { get; set; }
    }

    public class GetSecurityAssociationThreeWayRequest : ProcessingInfoBase
    {
        public int entityId { get; set; }
    }

    public class GetSecurityAssociationThreeWayResponse : ProcessingInfoBase
    {
        public List<SecurityAssociationThreeWay> associations { get; set; }
    }

    public class SetSecurityAssociationsThreeWayAssociationRequest : ProcessingInfoBase
    {
        public List<SecurityAssociationThreeWay> associations { get; set; }
    }

    public class GetServiceCommcellPropertiesResponse : ProcessingInfoBase
    {
        public List<SecurityAssociationThreeWay> associations { get; set; }
        public List<KeyValueInfo> properties { get; set; }
    }

    public class UpdateServiceCommcellPropertiesReq : ProcessingInfoBase
    {
        public CommCellEntity commcell { get; set; }
        public List<KeyValueInfo> properties { get; set; }
    }

    public class RedirectRule : ProcessingInfoBase
    {
        public string domainName { get; set; }
        public CommCellEntity commcell { get; set; }
    }

    public class GetUserSpaceforRouterCSResp : ProcessingInfoBase
    {
        private List<UMDSProvider> providersValue;
        public List<UserInfo> users { get; set; }
        public string userCreds { get; set; }
        public List<UMDSProvider> providers { get => providersValue; set { providersValue = value; isprovidersSet = true; } }
        public bool isprovidersSet { get; private set; }
        public string encryptedProviders { get; set; }
        public List<RedirectRule> redirectRules { get; set; }
    }
}
