/*
 * Carries a handler failure to the POST route, which answers with StatusCode and an error body.
 * Each constructor chains down to the one taking an HttpStatusCode. That constructor stores the
 * status, numeric code and method name, and passes entity on as the inner exception only when it
 * is an Exception. The HandlerError forms turn the kind into a status through GetStatusCode, and
 * forms without a code reuse the status number as the code.
 */
using System;
using System.Net;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// Kinds of handler failure. Each is answered with the HTTP status HandlerException.StatusCode gives.
    /// </summary>
    public enum HandlerError
    {
        /// <summary>
        /// Only the kinds listed in GetStatusCode have their own status; all others answer 500.
        /// </summary>
        Error, GeneralError, FAILURE, UnhandledError, UnderlyingService, ERR_INTERNAL_ERR, DbExecutionFailure,
        SqlStoreProcError, InfoRetrieval, e_Generic_Error, HandlerError_UI, HandlerError_Http, e_OK,
        INVALID_ARGUMENT, InvalidInput, AccessDenied, PermissionDenied, e_NotFound, PLAN_DOES_NOT_EXIST, HandlerError_Conflict
    }

    /// <summary>
    /// A handler's failure, answered to the caller as its HTTP status with the error code and message.
    /// </summary>
    public class HandlerException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public int ErrorCode { get; }
        public string MethodName { get; }
        /// <summary>
        /// Set only by the XML-message constructors; the route reads its error when the exception's
        /// message is empty.
        /// </summary>
        public ProcessingInfoBase xmlMessage { get; }

        /// <summary>
        /// An empty methodName falls back to tMethod.
        /// </summary>
        public HandlerException(HandlerError error, int errorCode, string errorMessage, object entity = null, string methodName = "", int lineNumber = 0, string tMethod = "")
            : this(GetStatusCode(error), errorCode, errorMessage, entity, string.IsNullOrEmpty(methodName) ? tMethod : methodName, lineNumber)
        {
        }

        /// <summary>
        /// The ErrorCodes value becomes the numeric code, so LOAD_DB_FAILED gives code 5.
        /// </summary>
        public HandlerException(HandlerError error, ErrorCodes errorCode, string errorMessage, object entity = null, string methodName = "")
            : this(error, (int)errorCode, errorMessage, entity, methodName)
        {
        }

        /// <summary>
        /// An entity that is not an Exception is kept nowhere.
        /// </summary>
        public HandlerException(HttpStatusCode statusCode, int errorCode, string errorMessage, object entity = null, string methodName = "", int lineNumber = 0, string tMethod = "")
            : base(errorMessage, entity as Exception)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
            MethodName = string.IsNullOrEmpty(methodName) ? tMethod : methodName;
        }

        public HandlerException(HttpStatusCode statusCode, string errorMessage, object entity = null, string methodName = "", int lineNumber = 0)
            : this(statusCode, (int)statusCode, errorMessage, entity, methodName, lineNumber)
        {
        }

        /// <summary>
        /// The code is the status number: AccessDenied gives status 403 and code 403.
        /// </summary>
        public HandlerException(HandlerError error, string errorMessage)
            : this(error, (int)GetStatusCode(error), errorMessage)
        {
        }

        /// <summary>
        /// Always status 500, keeping the caller's code.
        /// </summary>
        public HandlerException(int errorCode, string errorMessage)
            : this(HttpStatusCode.InternalServerError, errorCode, errorMessage)
        {
        }

        public HandlerException(HttpStatusCode statusCode, ProcessingInfoBase xmlMessage, string errorMessage, string methodName = "", int lineNumber = 0)
            : this(statusCode, (int)statusCode, errorMessage, null, methodName, lineNumber)
        {
            // Set after chaining, so the message sits beside a code equal to the status number.
            this.xmlMessage = xmlMessage;
        }

        public HandlerException(HandlerError error, ProcessingInfoBase xmlMessage, string errorMessage, string tMethod = "")
            : this(GetStatusCode(error), xmlMessage, errorMessage, tMethod)
        {
        }

        private static HttpStatusCode GetStatusCode(HandlerError error)
        {
            switch (error)
            {
                // e_OK makes the route answer the error body with status 200.
                case HandlerError.e_OK: return HttpStatusCode.OK;
                case HandlerError.INVALID_ARGUMENT:
                case HandlerError.InvalidInput: return HttpStatusCode.BadRequest;
                case HandlerError.AccessDenied:
                case HandlerError.PermissionDenied: return HttpStatusCode.Forbidden;
                case HandlerError.e_NotFound:
                case HandlerError.PLAN_DOES_NOT_EXIST: return HttpStatusCode.NotFound;
                case HandlerError.HandlerError_Conflict: return HttpStatusCode.Conflict;
                default: return HttpStatusCode.InternalServerError;
            }
        }
    }
}
