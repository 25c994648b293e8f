/*
 * Sends GetListItems as a hand-built SOAP envelope over HttpWebRequest and returns the inner XML
 * of the reply's GetListItemsResult element. The request field holds the call in flight, so
 * Dispose, perhaps on another thread, can abort it. Each call replaces that field, so one instance
 * serves one call at a time.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace Teldera.Plugin.DataSource.SharePoint.API.Raw {

	/// <summary>
	/// Plain SOAP call of the Lists service's GetListItems, returning the reply's list items as
	/// text; used when the Lists client cannot read a reply. Dispose aborts a call in flight.
	/// </summary>
	public class ListService : IDisposable {
		/// <summary>
		/// Volatile so that Dispose on another thread reads the latest request assigned.
		/// </summary>
		private volatile HttpWebRequest request;

		public string GetListItems(string asmxUrl, string listId, XmlNode query, XmlNode queryOptions, ICredentials credentials) {
			// Only listId is escaped. Query and queryOptions go in as raw XML, and a rowLimit of
			// int.MaxValue asks for every row.
			string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<GetListItems xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><listName>" + SecurityElement.Escape(listId) + "</listName>"
				+ "<query>" + (query == null ? string.Empty : query.OuterXml) + "</query><rowLimit>" + int.MaxValue + "</rowLimit>"
				+ "<queryOptions>" + (queryOptions == null ? string.Empty : queryOptions.OuterXml) + "</queryOptions></GetListItems></soap:Body></soap:Envelope>";
			byte[] data = Encoding.UTF8.GetBytes(body);
			request = (HttpWebRequest)WebRequest.Create(asmxUrl);
			request.Method = "POST";
			request.ContentType = "text/xml; charset=utf-8";
			request.Headers.Add("SOAPAction", "\"http://schemas.microsoft.com/sharepoint/soap/GetListItems\"");
			request.Credentials = credentials;
			request.PreAuthenticate = true;
			using (Stream stream = request.GetRequestStream()) {
				stream.Write(data, 0, data.Length);
			}
			XmlDocument reply = new XmlDocument();
			using (WebResponse response = request.GetResponse()) {
				reply.Load(response.GetResponseStream());
			}
			// Matching on local-name() finds the result element whatever namespace prefix the
			// reply uses.
			XmlNode items = reply.SelectSingleNode("//*[local-name()='GetListItemsResult']");
			return items.InnerXml;
		}

		public void Dispose() {
			// Copied to a local so that the null check and Abort act on the same request.
			HttpWebRequest current = request;
			if (current != null) {
				current.Abort();
			}
		}
	}
}
