using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Utility;


namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	/// <summary>
	/// Holds the configuration of the available SharePoint sites.
	/// </summary>
	[Serializable]
	public class SitesConfiguration : ISerializable
	{
		/// <summary>
		/// Never null: the setter rejects null, and a failed deserialization keeps this empty list.
		/// </summary>
		private IList<SiteConfiguration> _sites = new List<SiteConfiguration>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SitesConfiguration"/> class.
		/// </summary>
		public SitesConfiguration()
		{
		}

		/// <summary>
		/// Any error while reading is swallowed, so unreadable stored data loads as an empty site
		/// list.
		/// </summary>
		protected SitesConfiguration(SerializationInfo info, StreamingContext context)
			: this()
		{
			try
			{
				// The key must match the one written in GetObjectData.
				this._sites = (IList<SiteConfiguration>)info.GetValue("_sites", _sites.GetType());
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Gets or sets the list of configurations for SharePoint websites.
		/// </summary>
		/// <value>The sites.</value>
		public IList<SiteConfiguration> Sites
		{
			get
			{
				return _sites;
			}
			set
			{
				ArgumentValidator.ValidateNotNull(value, "value");
				_sites = value;
			}
		}




		/// <summary>
		/// Gets the <see cref="SharePoint.Configuration.SiteConfiguration"/> associated to
		/// the specified <paramref name="siteUrl"/>.
		/// </summary>
		/// <param name="siteUrl">The url of the SharePoint site of the configuration to retrieve.</param>
		/// <param name="username">Returns the username of the SharePoint site corresponding to the site url. 
		/// <value>null</value> is returned if using Active Directory instead.</param>
		/// <param name="password">Returns the password of the SharePoint site corresponding to the site url.
		/// <value>null</value> is returned if using Active Directory instead.</param>
		public void GetCredentials(string siteUrl, out string username, out string password)
		{
			// Both stay null when no site matches, as well as when the match uses the Windows
			// identity.
			username = null;
			password = null;
			foreach (SiteConfiguration item in this._sites)
			{
				// Exact, case-sensitive comparison; the first matching entry wins.
				if (item.SiteUrl == siteUrl)
				{
					username = item.UseWindowsID ? null : item.Username;
					password = item.UseWindowsID ? null : item.Password;
					break;
				}
			}
		}

		#region Serialization and deserialization

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_sites", this._sites);
		}
		#endregion
	}
}
