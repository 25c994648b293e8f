/*
 * SOAP client for the SharePoint Lists service. Each method sends its arguments as one wrapped,
 * literal request and casts the first part of the reply. GetListCollection and GetListItems return
 * raw XML of lists and rows; AddList, UpdateList, DeleteList and UpdateListItems change lists and
 * items; the check-out methods return the server's yes or no as a bool.
 */
namespace Teldera.Plugin.DataSource.SharePoint.SPListsService {
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml;

	/// <summary>
	/// Client of the SharePoint Lists web service (_vti_bin/lists.asmx), in the form of a generated
	/// web-service client; only the operations the plug-in calls.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[WebServiceBindingAttribute(Name = "ListsSoap", Namespace = Lists.Ns)]
	public class Lists : SoapHttpClientProtocol {
		internal const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

		public Lists() {
			// Default endpoint on the local machine; Url has to be changed to reach a real site.
			this.Url = "http://localhost/_vti_bin/lists.asmx";
		}

		[SoapDocumentMethodAttribute(Ns + "GetListCollection", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode GetListCollection() {
			// The operation takes no arguments, hence the empty array.
			return (XmlNode)this.Invoke("GetListCollection", new object[0])[0];
		}

		[SoapDocumentMethodAttribute(Ns + "GetListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID) {
			// Invoke matches the arguments by position, so this array has to keep the order of the
			// method's parameters; reordering it sends values under the wrong names.
			return (XmlNode)this.Invoke("GetListItems", new object[] { listName, viewName, query, viewFields, rowLimit, queryOptions, webID })[0];
		}

		[SoapDocumentMethodAttribute(Ns + "AddList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode AddList(string listName, string description, int templateID) {
			// templateID chooses the template for the new list; the reply XML describes the list
			// the server created.
			return (XmlNode)this.Invoke("AddList", new object[] { listName, description, templateID })[0];
		}

		[SoapDocumentMethodAttribute(Ns + "UpdateList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode UpdateList(string listName, XmlNode listProperties, XmlNode newFields, XmlNode updateFields, XmlNode deleteFields, string listVersion) {
			return (XmlNode)this.Invoke("UpdateList", new object[] { listName, listProperties, newFields, updateFields, deleteFields, listVersion })[0];
		}

		[SoapDocumentMethodAttribute(Ns + "DeleteList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void DeleteList(string listName) {
			// The operation returns nothing, so the reply is not read.
			this.Invoke("DeleteList", new object[] { listName });
		}

		[SoapDocumentMethodAttribute(Ns + "UpdateListItems", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public XmlNode UpdateListItems(string listName, XmlNode updates) {
			// updates carries the batch of item changes as XML; the reply is returned unread.
			return (XmlNode)this.Invoke("UpdateListItems", new object[] { listName, updates })[0];
		}

		[SoapDocumentMethodAttribute(Ns + "CheckOutFile", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool CheckOutFile(string pageUrl, string checkoutToLocal, string lastmodified) {
			// The reply's first part is cast to bool, so a reply of another type throws.
			return (bool)this.Invoke("CheckOutFile", new object[] { pageUrl, checkoutToLocal, lastmodified })[0];
		}

		[SoapDocumentMethodAttribute(Ns + "CheckInFile", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool CheckInFile(string pageUrl, string comment, string CheckinType) {
			// The check-in type goes as a string, as the service declares it.
			return (bool)this.Invoke("CheckInFile", new object[] { pageUrl, comment, CheckinType })[0];
		}

		[SoapDocumentMethodAttribute(Ns + "UndoCheckOut", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public bool UndoCheckOut(string pageUrl) {
			return (bool)this.Invoke("UndoCheckOut", new object[] { pageUrl })[0];
		}

		public new void CancelAsync(object userState) {
			// The new modifier hides the base method; the call only forwards to it.
			base.CancelAsync(userState);
		}
	}
}
