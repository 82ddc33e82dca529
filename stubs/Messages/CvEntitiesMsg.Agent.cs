// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the agent and
// user group entities.
namespace CvEntitiesMsg
{
    public class IDAEntity : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int applicationId { get; set; }
        public string appName { get; set; }
    }

    public class UserGroupEntity : ProcessingInfoBase
    {
        public int userGroupId { get; set; }
        public string userGroupName { get; set; }
    }
}
