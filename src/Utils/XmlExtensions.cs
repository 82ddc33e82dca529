namespace GALLANIX.WebServer.Handlers.Utils
{
    public static class XmlExtensions
    {
        /// <summary>
        /// The message's XML form; an empty string for null.
        /// </summary>
        public static string SerializedObjectToString(this object obj)
        {
            return XmlManagedMsg.XMLEncoder.encode(obj);
        }
    }
}
