using System;
using GALLANIX.WebServer.Services;

namespace GALLANIX.WebServer.Handlers.Plan
{
    /// <summary>
    /// Reads a message back from its XML form.
    /// </summary>
    internal static class XMLHelper
    {
        /// <summary>
        /// The message the XML holds, of the type its root element names; that type is given in
        /// type. XML that is no message gives null and no type, or throws with throwOnError.
        /// </summary>
        public static ProcessingInfoBase ConvertToObject(string xml, out Type type, bool throwOnError, string processedFromFunctionName)
        {
            try
            {
                var message = (ProcessingInfoBase)XmlManagedMsg.XMLDecoder.ReadXml(xml);
                type = message.GetType();
                return message;
            }
            catch (Exception e) when (!throwOnError && e is not OutOfMemoryException)
            {
                ((ICVManagedLoggerService)CVWebHandlerBase.HostServices.GetService(typeof(ICVManagedLoggerService)))?.Write(Severity.Error, $"unable to read a message from [{xml}]: {e.Message}", processedFromFunctionName);
                type = null;
                return null;
            }
        }
    }
}
