using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Xml;
using log4net;
using Teldera.Entities;
using Teldera.Plugin.DataSource.SharePoint.API.Raw;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.SPAuthenticationService;
using Teldera.Plugin.DataSource.SharePoint.SPListsService;
using Teldera.Plugin.DataSource.SharePoint.SPWebsService;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.SharePoint.API {

	/// <summary>
	/// The SharePoint operations of the plug-in, made through the Lists web service of a site
	/// ("svc", already signed in for that site), and the helpers that build those clients from a
	/// site configuration.
	/// </summary>
	public static class SharePointApi {
		private static readonly ILog log = LogManager.GetLogger(typeof(SharePointApi));

		#region Web service clients

		/// <summary>Lists client of the web at url, signed in with the site's credentials.</summary>
		public static Lists GetWebServiceCredentials(this string url, SiteConfiguration configuration) {
			return SignIn(new Lists { Url = url + "/_vti_bin/Lists.asmx" }, url, configuration);
		}

		/// <summary>Webs client of the web at url, signed in with the site's credentials.</summary>
		public static Webs GetWebsServiceCredentials(this string url, SiteConfiguration configuration) {
			return SignIn(new Webs { Url = url + "/_vti_bin/Webs.asmx" }, url, configuration);
		}

		/// <summary>The raw list client used when the Lists client fails.</summary>
		public static ListService GetWebServiceCredentials2(this string url, SiteConfiguration configuration) {
			return new ListService();
		}

		private static T SignIn<T>(T svc, string url, SiteConfiguration configuration) where T : SoapHttpClientProtocol {
			svc.PreAuthenticate = true;
			svc.Credentials = configuration.GetCredentials();
			if (configuration.UseFBA) {
				// Forms sign-in: the cookie the Authentication service hands out goes with each call.
				Authentication auth = new Authentication { Url = url + "/_vti_bin/authentication.asmx", CookieContainer = new CookieContainer() };
				LoginResult result = auth.Login(configuration.Username, configuration.Password);
				if (result.ErrorCode == LoginErrorCode.NoError) {
					svc.CookieContainer = auth.CookieContainer;
				}
			}
			return svc;
		}

		#endregion

		#region Libraries

		/// <summary>
		/// Builds the library of a GetListCollection/AddList List node: Id = list GUID, Name = title,
		/// Path = absolute URL of the library's root folder (taken from its default view URL).
		/// </summary>
		public static SharePointDocumentLibrary CreateSharePointDocumentLibrary(string webUrl, string rootUrl, XmlNode listNode, int template) {
			SharePointDocumentLibrary library = template == 109 ? new SharePointPictureLibrary() : template == 115 ? new SharePointFormLibrary() : new SharePointDocumentLibrary();
			string view = listNode.Attributes["DefaultViewUrl"].Value;
			int forms = view.IndexOf("/Forms/", StringComparison.OrdinalIgnoreCase);
			string root = forms >= 0 ? view.Substring(0, forms) : view.Substring(0, view.LastIndexOf('/'));
			library.Id = listNode.Attributes["ID"].Value;
			library.Name = listNode.Attributes["Title"].Value;
			library.Path = new Uri(webUrl).GetLeftPart(UriPartial.Authority) + Uri.UnescapeDataString(root);
			library.RootSiteUrl = rootUrl;
			return library;
		}

		public static SharePointDocumentLibrary CreateDocumentLibrary(string siteUrl, Lists svc, string name, string description, SharePointFolderType type) {
			int template = type == SharePointFolderType.PictureLibrary ? 109 : 101;
			try {
				return CreateSharePointDocumentLibrary(siteUrl, null, svc.AddList(name, description ?? string.Empty, template), template);
			}
			catch (Exception ex) {
				log.Error("Failed to create library " + name, ex);
				return null;
			}
		}

		public static SharePointDocumentLibrary RenameDocumentLibrary(string siteUrl, Lists svc, string oldName, string newName) {
			try {
				XmlDocument doc = new XmlDocument();
				XmlElement properties = doc.CreateElement("List");
				properties.SetAttribute("Title", newName);
				XmlNode list = svc.UpdateList(oldName, properties, null, null, null, null);
				return CreateSharePointDocumentLibrary(siteUrl, null, list, int.Parse(list.Attributes["ServerTemplate"].Value));
			}
			catch (Exception ex) {
				log.Error("Failed to rename library " + oldName, ex);
				return null;
			}
		}

		public static bool DeleteDocumentLibrary(string siteUrl, Lists svc, string libraryName) {
			try {
				svc.DeleteList(libraryName);
				return true;
			}
			catch (Exception ex) {
				log.Error("Failed to delete library " + libraryName, ex);
				return false;
			}
		}

		#endregion

		#region Folders and files

		public static bool CreateFolder(string siteUrl, Lists svc, string listId, string parentFolder, string name, out string newFolderId) {
			newFolderId = null;
			XmlNode result = UpdateItem(svc, listId, parentFolder, "New", new Dictionary<string, string> { { "FSObjType", "1" }, { "BaseName", name } });
			if (result == null) {
				return false;
			}
			newFolderId = result.Attributes["ows_FileRef"].Value;
			return true;
		}

		public static bool RenameFolder(string siteUrl, Lists svc, string listId, string folderPath, string newName, string folderId) {
			return UpdateItem(svc, listId, null, "Update", new Dictionary<string, string> { { "ID", folderId }, { "FileRef", folderPath }, { "BaseName", newName } }) != null;
		}

		public static bool DeleteFolder(string siteUrl, Lists svc, string listId, string folderPath, string folderId) {
			return UpdateItem(svc, listId, null, "Delete", new Dictionary<string, string> { { "ID", folderId }, { "FileRef", folderPath } }) != null;
		}

		public static bool RenameFile(string siteUrl, Lists svc, string listId, string fileUrl, string newName, string extraInformation) {
			return UpdateItem(svc, listId, null, "Update", new Dictionary<string, string> { { "FileRef", fileUrl }, { "BaseName", newName } }) != null;
		}

		public static bool DeleteFile(string siteUrl, Lists svc, string listId, string fileUrl, string extraInformation) {
			return UpdateItem(svc, listId, null, "Delete", new Dictionary<string, string> { { "FileRef", fileUrl } }) != null;
		}

		public static bool SetColumnValues(string siteUrl, Lists svc, string listId, string fileUrl, string extraInformation, IDictionary<string, string> columnValues) {
			Dictionary<string, string> fields = new Dictionary<string, string>(columnValues);
			fields["FileRef"] = fileUrl;
			return UpdateItem(svc, listId, null, "Update", fields) != null;
		}

		public static bool CheckOutFile(string siteUrl, Lists svc, string fileUrl, bool checkOutToLocal, string lastModified) {
			return svc.CheckOutFile(fileUrl, checkOutToLocal.ToString().ToLower(), lastModified);
		}

		public static bool CheckInFile(string siteUrl, Lists svc, string fileUrl, string comment, CheckInType type) {
			return svc.CheckInFile(fileUrl, comment, ((int)type).ToString());
		}

		public static bool UndoCheckOutFile(string siteUrl, Lists svc, string fileUrl) {
			return svc.UndoCheckOut(fileUrl);
		}

		/// <summary>
		/// Sends one UpdateListItems method (Cmd New/Update/Delete with the given fields); returns the
		/// result row, or null when the server reports an error.
		/// </summary>
		private static XmlNode UpdateItem(Lists svc, string listId, string rootFolder, string command, IDictionary<string, string> fields) {
			XmlDocument doc = new XmlDocument();
			XmlElement batch = doc.CreateElement("Batch");
			batch.SetAttribute("OnError", "Return");
			if (rootFolder != null) {
				batch.SetAttribute("RootFolder", rootFolder);
			}
			StringBuilder method = new StringBuilder("<Method ID=\"1\" Cmd=\"" + command + "\">");
			foreach (KeyValuePair<string, string> field in fields) {
				method.Append("<Field Name=\"" + SecurityElement.Escape(field.Key) + "\">" + SecurityElement.Escape(field.Value) + "</Field>");
			}
			batch.InnerXml = method.Append("</Method>").ToString();
			try {
				XmlNode result = svc.UpdateListItems(listId, batch).FirstChild;
				if (result.FirstChild.InnerText != "0x00000000") {
					log.ErrorFormat("{0} failed: {1}", command, result.InnerText);
					return null;
				}
				return result.ChildNodes.Count > 1 ? result.ChildNodes[1] : result;
			}
			catch (Exception ex) {
				log.Error(command + " failed", ex);
				return null;
			}
		}

		/// <summary>Puts the local file at {rootUrl}/{folder}/{fileName} through the given client, asynchronously.</summary>
		public static void UploadFileAsync(string rootUrl, string folder, string localPath, string fileName, EnhancedWebClient client) {
			client.UploadFileAsync(new Uri(rootUrl + "/" + folder + "/" + fileName), "PUT", localPath);
		}

		/// <summary>The UNC form of a site URL: http://host/a/b gives \\host\a\b (https: \\host@SSL\a\b).</summary>
		public static string ConvertToUncPath(string url) {
			Uri uri = new Uri(url);
			string host = uri.IsDefaultPort ? uri.Host : uri.Host + "@" + uri.Port;
			if (uri.Scheme == Uri.UriSchemeHttps) {
				host += "@SSL";
			}
			return @"\\" + host + Uri.UnescapeDataString(uri.AbsolutePath).Replace('/', '\\');
		}

		#endregion

		#region Text and item helpers

		/// <summary>Drops the namespace prefixes of a raw list reply ("rs:", "z:" and their xmlns) so the rows read like the Lists client's.</summary>
		public static string RemoveOWSNamespaceAttributes(this string xml) {
			return Regex.Replace(Regex.Replace(xml, "\\sxmlns(:\\w+)?=\"[^\"]*\"", string.Empty), "<(/?)\\w+:", "<$1");
		}

		/// <summary>A URL without its scheme, slashes forward and without a trailing one: "http://host/web/Docs/A/" gives "host/web/Docs/A".</summary>
		public static string MakeUniformForIndexing(this string url) {
			int scheme = url.IndexOf("://", StringComparison.Ordinal);
			return (scheme >= 0 ? url.Substring(scheme + 3) : url).Replace('\\', '/').TrimEnd('/');
		}

		/// <summary>The configured site an item was crawled from (kept in its Info).</summary>
		public static string GetRootSiteUrl(this Item item) {
			return item.Info;
		}

		public static string GetExtraInformation(this Item item) {
			return item.Info;
		}

		public static Uri GetUri(this Item item) {
			return new Uri(item.Id);
		}

		#endregion
	}
}
