using System;
using System.Net;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	/// <summary>
	/// One configured SharePoint site: its URL (absolute, lower case) and how to sign in to it,
	/// with the user's Windows identity or a user name and password (UseFBA: forms sign-in).
	/// </summary>
	[Serializable]
	public class SiteConfiguration
	{
		public string SiteUrl { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public bool UseWindowsID { get; set; }

		public bool UseFBA { get; set; }

		public bool HideSubSites { get; set; }

		public bool HasCredentials()
		{
			return UseWindowsID || !string.IsNullOrEmpty(Username);
		}

		public ICredentials GetCredentials()
		{
			return UseWindowsID ? CredentialCache.DefaultCredentials : new NetworkCredential(Username, Password);
		}

		/// <summary>A web client signed in to the site, for uploads and downloads.</summary>
		public EnhancedWebClient CreateWebClient()
		{
			return new EnhancedWebClient { Credentials = GetCredentials() };
		}
	}
}
