// Stand-in for the product's message library EVGuiMsg (outside code): the members the plan
// engine uses.
namespace EVGuiMsg
{
    public class ErrorInfo : ProcessingInfoBase
    {
        public uint errorCode { get; set; }
        public string errorString { get; set; }
    }
}
