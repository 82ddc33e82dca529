// Stand-in for the product's shared utility libraries pelvevel.utils and
// com.pelvevel.biz.common (outside code): the error codes and the error maker the sign-in
// handlers use.
namespace pelvevel.utils
{
    public enum ErrorCode
    {
        AUTH_LOGIN_FAILURE = 1101,
        DDS_LOGIN_ERROR = 1102,
        DDS_LOGIN_NOT_SUPPORTED = 1103
    }

    public class ErrorCodeEntity
    {
        public enum ErrorCodes
        {
            AUTH_AD_AUTHENTICATION_FAILURE = 1201,
            AUTH_DOMINO_AUTHENTICATION_FAILURE = 1202
        }
    }
}

namespace com.pelvevel.biz.common
{
    public static class utils
    {
        /// <summary>An error entry: the code, and the message after the name of its maker.</summary>
        public static DM2ContentIndexingMsg.Error AddMsgError(int errorCode, string message, string className)
        {
            return new DM2ContentIndexingMsg.Error { errorCode = errorCode, errLogMessage = string.Format("{0}:{1}", className, message) };
        }
    }
}
