/*
 * Holds integer search error codes, a value type of search option flags and a three-state return
 * status. SEARCH_ERROR_CODES is a struct that serves only as a container for Int32 constants and
 * has no instance fields. The three types do not reference each other in this code.
 */
using System;

namespace GALLANIX.WebServer.Handlers.Edge.Helpers
{
    public struct SEARCH_ERROR_CODES
    {
        /// <summary>
        /// The codes run without gaps from 3001 to 3038, each one more than the previous, so the
        /// next free code after this run is 3039. Like the other const fields here, their values
        /// are compiled into the assemblies that use them.
        /// </summary>
        public const Int32 QUERY_CONSTRUCT_FAILED     = 3001;
        public const Int32 FAILED_TO_INITIATE_QUERY   = 3002;
        public const Int32 FAILED_TO_INITIATE_SEARCH_RESULT_MANAGER = 3003;
        public const Int32 QUERY_INITIATION_EXCEPTION               = 3004;
        public const Int32 APPID_LIST_NULL                          = 3005;
        public const Int32 INVAID_GALAXY_FILTER                     = 3006;
        public const Int32 FAILED_TO_BUILD_RAW_QUERY                = 3007;
        public const Int32 SEARCH_PREPARE_PHASE_FAILED              = 3008;
        public const Int32 SEARCH_REQUEST_EMPTY                     = 3009;
        public const Int32 LEGAL_HOLD_SEARCH_NO_JOBS                = 3010;
        public const Int32 SEARCH_SERVER_DOWN                       = 3011;
        public const Int32 NOT_SUPPORTED                            = 3012;
        public const Int32 NO_ASSOCIATED_CLIENTS                    = 3013;
        public const Int32 SEARCH_SERVER_TIME_OUT                   = 3014;
        public const Int32 INVALID_RETENTION_RULE_SET               = 3015;
        public const Int32 USER_NOT_SPECIFIED                       = 3016;
        public const Int32 INVALID_PAGE_SIZE                        = 3017;
        public const Int32 CONTAINER_NOT_FOUND                      = 3018;
        public const Int32 CONTAINER_INPUT_MISSING                  = 3019;
        public const Int32 EDGE_EXISTING_ITEM_FOUND                 = 3020;
        public const Int32 EDGE_EXISTING_TRANSACTION_FOUND          = 3021;
        public const Int32 EDGE_INVALID_ARGUMENT                    = 3022;
        public const Int32 QUERY_EXECUTION_FAILED                   = 3023;
        public const Int32 EDGE_PERMISSION_DENIED                   = 3024;
        public const Int32 SEARCH_TEMPLATE_NOT_FOUND                = 3025;
        public const Int32 TEMPLATE_XML_IN_UNEXPECTED_FORAMT        = 3026;
        public const Int32 TEMPLATE_PARAM_IN_UNEXPECTED_FORMAT      = 3027;
        public const Int32 INVALID_SEARCH_ENGINE                    = 3028;
        public const Int32 TOKEN_NOT_VALID_FOR_OPERATION            = 3029;
        public const Int32 CI_GET_PREVIEW_PATH_FAILED               = 3030;
        public const Int32 CONTENT_EXTRACTOR_SERVICE_FAILED         = 3031;
        public const Int32 NON_FATAL_EXPECTATION_FAILED             = 3032;
        public const Int32 SEARCH_SERVER_DOWN_PARTIAL               = 3033;
        public const Int32 SPECIAL_AUTHORIZATION_REQUIRED           = 3034;
        public const Int32 CURRENT_VIEW_NOT_SUPPORTED               = 3035;
        public const Int32 GET_RESTORE_DATA_HANDLER_RESPONSE_INVALID = 3036;
        public const Int32 RESPONSE_PARSING_FAILED                   = 3037;
        public const Int32 DUMP_RESTORE_DATA_TO_DISK_FAILED          = 3038;
    }

    /// <summary>
    /// Being a struct, EdgeSearchOptions is copied on assignment and when passed by value, so
    /// setting a flag on a copy leaves the caller's instance unchanged. A default instance has
    /// every Boolean false and facetBy null.
    /// </summary>
    public struct EdgeSearchOptions
    {
        public Boolean includeDeleted;
        public Boolean includeVersions;
        public Boolean includeOnlyCustomProperty;
        public Boolean searchByIdAndPath;        
        public String  facetBy;
    }

    /// <summary>
    /// Partial has no explicit value, so it is 1, one more than Complete's 0. Error is set apart at
    /// 99, and a default RetStatus is Complete.
    /// </summary>
    public enum RetStatus
    {
        Complete = 0,
        Partial,
        Error = 99
    }
}
