// Stand-in for the product's message library EVGuiMsg (outside code): the cloud registration
// request.
using CvEntitiesMsg;

namespace EVGuiMsg
{
    public class RegistrationInformation : ProcessingInfoBase
    {
        public string ccguid { get; set; }
        public uint ccinstalltime { get; set; }
        public uint majorbrandid { get; set; }
        public uint minibrandid { get; set; }
        public byte[] password { get; set; }
        public string emailAddress { get; set; }
        public bool isRegistered { get; set; }
        public string activationCode { get; set; }
    }

    public class SetRegistrationInfoReq : ProcessingInfoBase
    {
        public CommCellEntity commCell { get; set; }
        public RegistrationInformation registrationInformation { get; set; }
    }
}
