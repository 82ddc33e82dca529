using System;

namespace GALLANIX.WebServer.Services
{
    /// <summary>
    /// Sends a request to the CommServe's database or its app manager and gives the exit code and
    /// the response.
    /// </summary>
    public interface IBackendProcessorService
    {
        (int, ProcessingInfoBase) HandleMessageDB(ProcessingInfoBase req, Type responseType, bool useCurrentSessionUserInfo, int userId, int appId, string callingMethodName = "");
        (int, ProcessingInfoBase) HandleMessageAppManager(ProcessingInfoBase req, Type responseType, bool useCurrentSessionUserInfo, int userId, int appId, string callingMethodName = "");
    }
}
