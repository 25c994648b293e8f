/*
 * Loads the site list once from user data under CONFIG_KEY and keeps that one object for the
 * controller's lifetime. Every read or write of its Sites list, including the save in Save, takes
 * a lock on that list. Add, edit and delete each store the whole configuration and then raise
 * ConfigurationChanged. The management dialog's buttons call those same methods and refill its
 * list box from the shared list.
 */
using System;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.SharePoint.Configuration
{
	/// <summary>
	/// Keeps the configured sites in user data and runs the add, edit and manage dialogs. Every
	/// change is saved and then announced through ConfigurationChanged, on the caller's thread.
	/// </summary>
	public class ConfigurationController
	{
		public const string CONFIG_KEY = "Teldera.Plugin.DataSource.SharePoint.Configuration.SitesConfiguration";

		private readonly DataStoreManager _dataStoreManager;
		private readonly SitesConfiguration _sitesConfiguration;

		public ConfigurationController(DataStoreManager dataStoreManager)
		{
			ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
			_dataStoreManager = dataStoreManager;
			// The as-cast turns a missing entry, or one of another type, into null, so a new empty
			// configuration is used instead.
			_sitesConfiguration = dataStoreManager.UserData.TryGetUserData(CONFIG_KEY) as SitesConfiguration ?? new SitesConfiguration();
		}

		public event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;

		public SitesConfiguration SitesConfiguration
		{
			get { return _sitesConfiguration; }
		}

		public SiteConfiguration GetSiteConfiguration(string siteUrl)
		{
			lock (_sitesConfiguration.Sites)
			{
				foreach (SiteConfiguration site in _sitesConfiguration.Sites)
				{
					// URLs match ignoring case, and the first match wins, so two URLs that differ
					// only in case count as the same site.
					if (string.Equals(site.SiteUrl, siteUrl, StringComparison.OrdinalIgnoreCase))
						return site;
				}
			}
			return null;
		}

		/// <summary>Adds a site (or replaces the one with the same URL) and announces it.</summary>
		public void AddSiteConfiguration(SiteConfiguration siteConfiguration)
		{
			// Found by URL, ignoring case, so adding the same URL again replaces the earlier entry
			// instead of keeping both.
			SiteConfiguration old = GetSiteConfiguration(siteConfiguration.SiteUrl);
			lock (_sitesConfiguration.Sites)
			{
				_sitesConfiguration.Sites.Remove(old);
				_sitesConfiguration.Sites.Add(siteConfiguration);
			}
			// Saved before the event is raised, so the stored configuration is already current
			// when handlers run.
			Save();
			OnConfigurationChanged(new ConfigurationChangedEventArgs(ConfigurationChangeType.SiteAdded, siteConfiguration));
		}

		/// <summary>Lets the user edit a site's sign-in; true when the edited site was saved.</summary>
		public bool EditSiteConfiguration(SiteConfiguration siteConfiguration)
		{
			using (SiteConfigurationForm form = new SiteConfigurationForm(siteConfiguration))
			{
				// Any result other than OK returns false with no save and no event.
				if (form.ShowDialog() != DialogResult.OK)
					return false;
			}
			Save();
			OnConfigurationChanged(new ConfigurationChangedEventArgs(ConfigurationChangeType.SiteUpdated, siteConfiguration));
			return true;
		}

		public bool DeleteSiteConfiguration(string siteUrl)
		{
			SiteConfiguration site = GetSiteConfiguration(siteUrl);
			// An unknown URL returns false with no save and no event.
			if (site == null)
				return false;
			lock (_sitesConfiguration.Sites)
			{
				_sitesConfiguration.Sites.Remove(site);
			}
			Save();
			OnConfigurationChanged(new ConfigurationChangedEventArgs(ConfigurationChangeType.SiteRemoved, site));
			return true;
		}

		public bool ShowAddSiteForm(IWin32Window owner)
		{
			using (SiteConfigurationForm form = new SiteConfigurationForm())
			{
				if (form.ShowDialog(owner) != DialogResult.OK)
					return false;
				AddSiteConfiguration(form.SiteConfiguration);
				return true;
			}
		}

		public void ShowSitesManagementForm(IWin32Window owner)
		{
			using (SitesManagementForm form = new SitesManagementForm())
			{
				// Refills the list with each site's URL and disables edit and delete, because
				// clearing the items also drops the selection.
				Action fill = delegate
				{
					form.SitesListBox.Items.Clear();
					lock (_sitesConfiguration.Sites)
					{
						foreach (SiteConfiguration site in _sitesConfiguration.Sites)
							form.SitesListBox.Items.Add(site.SiteUrl);
					}
					form.EditSiteButton.Enabled = form.DeleteSiteButton.Enabled = false;
				};
				form.SitesListBox.SelectedIndexChanged += delegate
				{
					form.EditSiteButton.Enabled = form.DeleteSiteButton.Enabled = form.SitesListBox.SelectedItem != null;
				};
				form.AddSiteButton.Click += delegate
				{
					if (ShowAddSiteForm(form))
						fill();
				};
				form.EditSiteButton.Click += delegate
				{
					EditSiteConfiguration(GetSiteConfiguration((string)form.SitesListBox.SelectedItem));
				};
				form.DeleteSiteButton.Click += delegate
				{
					// The list is refilled after a delete so the removed URL disappears.
					DeleteSiteConfiguration((string)form.SitesListBox.SelectedItem);
					fill();
				};
				fill();
				form.ShowDialog(owner);
			}
		}

		private void Save()
		{
			lock (_sitesConfiguration.Sites)
			{
				// The whole configuration is stored under CONFIG_KEY while the lock keeps other
				// callers from changing the list.
				_dataStoreManager.UserData.SetUserData(CONFIG_KEY, _sitesConfiguration);
			}
		}

		protected virtual void OnConfigurationChanged(ConfigurationChangedEventArgs e)
		{
			// Handlers run on the calling thread; with no subscriber nothing happens.
			if (ConfigurationChanged != null)
				ConfigurationChanged(this, e);
		}
	}
}
