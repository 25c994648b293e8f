namespace Teldera.Plugin.DataSource.SharePoint.SPWebsService {
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml;

	/// <summary>
	/// Client of the SharePoint Webs web service (_vti_bin/webs.asmx), in the form of a generated
	/// web-service client; only the operations the plug-in calls.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[WebServiceBindingAttribute(Name = "WebsSoap", Namespace = Webs.Ns)]
	public class Webs : SoapHttpClientProtocol {
		internal const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

		public Webs() {
			this.Url = "http://localhost/_vti_bin/webs.asmx";
		}

		[SoapDocumentMethodAttribute(Ns + "GetWeb", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode GetWeb(string webUrl) {
			return (XmlNode)this.Invoke("GetWeb", new object[] { webUrl })[0];
		}

		[SoapDocumentMethodAttribute(Ns + "GetWebCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode GetWebCollection() {
			return (XmlNode)this.Invoke("GetWebCollection", new object[0])[0];
		}
	}
}
