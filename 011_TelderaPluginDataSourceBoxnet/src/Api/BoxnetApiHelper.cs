using System.Xml;

namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    /// <summary>
    /// Reads the parts every Box.net response shares.
    /// </summary>
    internal static class BoxnetApiHelper
    {
        /// <summary>
        /// The text of the response's status element; an absent status throws BoxnetFormatException.
        /// </summary>
        public static string GetResponseStatus(XmlNode response)
        {
            XmlNode status = response == null ? null : response.SelectSingleNode("status");
            if (status == null)
            {
                throw new BoxnetFormatException("Missing response status node");
            }
            return status.InnerText;
        }
    }
}
