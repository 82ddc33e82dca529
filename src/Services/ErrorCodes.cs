namespace GALLANIX.WebServer.Services
{
    /// <summary>Return values of the CommServe database's procedures.</summary>
    public enum ErrorCodes
    {
        CVP_ERR_UNDEFINED_ERROR_CODE = -1,
        ReturnValueSuccess_NO_MSG = 0,
        ReturnValueFailure_SEE_MSG = 2,
        LOAD_DB_FAILED = 5
    }
}
