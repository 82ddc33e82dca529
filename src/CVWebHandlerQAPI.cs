using System.Linq;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// Sends requests to the CommServe as QSDK commands, as the session's user.
    /// </summary>
    public class CVWebHandlerQAPI : CVWebHandlerBase
    {
        public static ProcessingInfoBase ProcessMessageQAPI<T>(T request) where T : ProcessingInfoBase
        {
            return new CVWebHandlerQAPI().ProcessMessage(request, true, -1, -1, "ProcessMessageQAPI");
        }

        public static object ProcessMessageQAPI(object request)
        {
            return ProcessMessageQAPI((ProcessingInfoBase)request);
        }

        /// <summary>
        /// Sends the request XML of the message class classId and gives the response as XML.
        /// </summary>
        public string ExecuteQAPIReqXMLResult(string requestXml, string operationType, string subType, uint classId)
        {
            var requestType = typeof(ProcessingInfoBase).Assembly.GetTypes()
                .First(t => typeof(ProcessingInfoBase).IsAssignableFrom(t) && !t.IsAbstract && ((ProcessingInfoBase)System.Activator.CreateInstance(t)).getClassDef().ClassId == classId);
            var request = (ProcessingInfoBase)XMLDecoder.ReadXml(requestXml, System.Activator.CreateInstance(requestType));
            return XMLEncoder.encode(ProcessMessage(request, true, -1, -1, "ExecuteQAPIReqXMLResult"));
        }
    }
}
