// Stand-in for the product's content-indexing message library DM2ContentIndexingMsg (outside
// code): a user's sign-in details with its domain.
namespace DM2ContentIndexingMsg
{
    public class Domain : ProcessingInfoBase
    {
        public bool isCS { get; set; }
        public int serviceType { get; set; }
        public string hostName { get; set; }
        public string domainName { get; set; }
        public string serviceUserName { get; set; }
        public string servicePassword { get; set; }
        public bool secureLDAP { get; set; }
    }

    public class UserInfo : ProcessingInfoBase
    {
        public string userName { get; set; }
        public string userGUID { get; set; }
        public Domain domain { get; set; }
    }
}
