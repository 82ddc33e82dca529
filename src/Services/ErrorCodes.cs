namespace GALLANIX.WebServer.Services
{
    /// <summary>Return values of the CommServe database's procedures.</summary>
    public enum ErrorCodes
    {
        ReturnValueSuccess_NO_MSG = 0,
        ReturnValueFailure_SEE_MSG = 2,
        LOAD_DB_FAILED = 5
    }
}
