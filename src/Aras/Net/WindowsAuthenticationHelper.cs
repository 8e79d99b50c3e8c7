using System.Net;
using System.Xml;

namespace Aras.Net
{
    /// <summary>
    /// Documents loaded by URL go out with the user's default network credentials.
    /// </summary>
    public static class WindowsAuthenticationHelper
    {
        public static XmlDocument CreateXmlDocument()
        {
            XmlUrlResolver resolver = new XmlUrlResolver();
            resolver.Credentials = CredentialCache.DefaultCredentials;
            XmlDocument document = new XmlDocument();
            document.XmlResolver = resolver;
            return document;
        }
    }
}
