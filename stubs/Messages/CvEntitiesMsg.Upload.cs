// Stand-in for the product's entity message library CvEntitiesMsg (outside code): the types the
// content-indexing queue, browse and workflow upload use.
namespace CvEntitiesMsg
{
    public class WorkflowEntity : ProcessingInfoBase
    {
        public uint workflowId { get; set; }
    }
}
