// Stand-in for the product's native QSDK command wrapper QAPICsWrapper (outside code): the
// operation codes a QSDK request names.
namespace QAPICsWrapper
{
    public class CVQAPIRequest
    {
        public enum QCOMMANDS
        {
            COMMAND_READ_OPERATION = 1
        }

        public enum QAPI_OperationSubType
        {
            eQAPI_OperationSubType_DataRequest = 1
        }
    }
}
