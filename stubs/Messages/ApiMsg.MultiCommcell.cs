// Stand-in for the product's REST message library ApiMsg (outside code): the company creation
// messages the multi-commcell handler sends to a service commcell.
using System.Collections.Generic;
using CvEntitiesMsg;

namespace ApiMsg
{
    public class OrganizationShortName : ProcessingInfoBase
    {
        public string domainName { get; set; }
    }

    public class Organization : ProcessingInfoBase
    {
        public OrganizationShortName shortName { get; set; }
    }

    public class OrganizationProperties : ProcessingInfoBase
    {
        public List<UserEntity> operators { get; set; }
    }

    public class OrganizationInfo : ProcessingInfoBase
    {
        public Organization organization { get; set; }
        public OrganizationProperties organizationProperties { get; set; }
    }

    public class CreateOrganizationRequest : ProcessingInfoBase
    {
        public bool sendEmail { get; set; }
        public OrganizationInfo organizationInfo { get; set; }
        public bool isRequestFromIDPCommcell { get; set; }
    }

    public class CreateOrganizationResponse : ProcessingInfoBase
    {
        public AppMsg.GenericEntityResponse response { get; set; }
    }

    public class ServiceCommcell_CreateOrganizationResponse : ProcessingInfoBase
    {
        public int commcellId { get; set; }
        public string commcellName { get; set; }
        public string companyName { get; set; }
        public AppMsg.GenericEntityResponse response { get; set; }
    }

    public class ServiceCommcell_CreateOrganizationResponseList : ProcessingInfoBase
    {
        public List<ServiceCommcell_CreateOrganizationResponse> responseList { get; set; }
    }
}
