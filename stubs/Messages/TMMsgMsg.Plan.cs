// Stand-in for the product's message library TMMsgMsg (outside code): the members the plan
// engine uses.
namespace TMMsgMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode { get; set; }
        public string errorMessage { get; set; }
    }
}
