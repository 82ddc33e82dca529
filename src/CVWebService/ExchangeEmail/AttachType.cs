using System.Xml.XPath;

namespace CVWebService.ExchangeEmail
{
    /// <summary>
    /// Specifies all attachment types supported.
    /// </summary>
    public enum AttachType
    {
        /// <summary>
        /// For internal usage only.
        /// </summary>
        RECALLED = 0,

        /// <summary>
        /// Specifies a normal mail attachment.
        /// </summary>
        UPLOADED = 1,

        /// <summary>
        /// Specifies an embedded mail attachment.
        /// </summary>
        EMBEDDED = 2
    }
}
