/*
 * SOAP client for the SharePoint authentication service: Login sends a user name and password and
 * gets back a cookie name and an error code.
 */
namespace Teldera.Plugin.DataSource.SharePoint.SPAuthenticationService {
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml.Serialization;

	/// <summary>
	/// Client of the SharePoint Authentication web service (_vti_bin/authentication.asmx), in the
	/// form of a generated web-service client; only Login, which the site configuration form calls.
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[WebServiceBindingAttribute(Name = "AuthenticationSoap", Namespace = Authentication.Ns)]
	public class Authentication : SoapHttpClientProtocol {
		internal const string Ns = "http://schemas.microsoft.com/sharepoint/soap/";

		public Authentication() {
			// Default endpoint on the local machine; Url has to be changed to reach any other
			// server.
			this.Url = "http://localhost/_vti_bin/authentication.asmx";
		}

		[SoapDocumentMethodAttribute(Ns + "Login", RequestNamespace = Ns, ResponseNamespace = Ns, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public LoginResult Login(string username, string password) {
			// Invoke returns the reply's parts; the first one is cast to LoginResult.
			return (LoginResult)this.Invoke("Login", new object[] { username, password })[0];
		}

		public new void CancelAsync(object userState) {
			base.CancelAsync(userState);
		}
	}

	[XmlType(Namespace = Authentication.Ns)]
	public class LoginResult {
		public string CookieName;
		public LoginErrorCode ErrorCode;
	}

	[XmlType(Namespace = Authentication.Ns)]
	public enum LoginErrorCode {
		/// <summary>
		/// NoError means the sign-in succeeded; the other values say why it failed.
		/// </summary>
		NoError,
		NotInFormsAuthenticationMode,
		PasswordNotMatch,
	}
}
