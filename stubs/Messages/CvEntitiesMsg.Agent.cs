// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the agent
// entity.
namespace CvEntitiesMsg
{
    public class IDAEntity : ProcessingInfoBase
    {
        public int clientId { get; set; }
        public string clientName { get; set; }
        public int applicationId { get; set; }
        public string appName { get; set; }
    }

}
