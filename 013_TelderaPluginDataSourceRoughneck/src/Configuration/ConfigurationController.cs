using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Utility;
using Peldetix.Roughneck.WebServices;

namespace Teldera.Plugin.DataSource.Roughneck.Configuration
{
	/// <summary>
	/// Keeps the signed-in Roughneck accounts (name and authentication token) and the current one in
	/// the user data. A null AuthenticationToken means signed out. Accounts are stored as one string
	/// array: the current account's name, then name and token of each account.
	/// </summary>
	public class ConfigurationController
	{
		private readonly DataStoreManager dataStoreManager;
		private readonly object syncRoot = new object();
		private readonly List<KeyValuePair<string, string>> accounts = new List<KeyValuePair<string, string>>();
		private string accountName;

		public ConfigurationController(DataStoreManager dataStoreManager)
		{
			ArgumentValidator.ValidateNotNull(dataStoreManager, StringLibrary.Parameter_DataStoreManager);
			this.dataStoreManager = dataStoreManager;

			var stored = dataStoreManager.UserData.TryGetUserData(PluginInfo.CONFIG_KEY) as string[];
			if (stored != null && stored.Length % 2 == 1)
			{
				accountName = stored[0];
				for (int i = 1; i < stored.Length; i += 2)
				{
					accounts.Add(new KeyValuePair<string, string>(stored[i], stored[i + 1]));
				}
			}
		}

		public event EventHandler AuthenticationTokenChanged;

		public event EventHandler<AccountDeletedEventArgs> AccountDeleted;

		/// <summary>
		/// The current account, or null when none is chosen.
		/// </summary>
		public string AccountName
		{
			get { return accountName; }
		}

		public string AuthenticationToken
		{
			get { return accountName == null ? null : GetAuthenticationTokenByAccount(accountName); }
		}

		public IList<string> AccountNames
		{
			get
			{
				lock (syncRoot)
				{
					return accounts.ConvertAll(account => account.Key);
				}
			}
		}

		public string GetAuthenticationTokenByAccount(string name)
		{
			lock (syncRoot)
			{
				int index = IndexOf(name);
				return index < 0 ? null : accounts[index].Value;
			}
		}

		/// <summary>
		/// Asks the server for a token for the user's credentials and stores it under the account
		/// name, which becomes the current account. Throws when the sign-in fails.
		/// </summary>
		public void SignIn(string name, string userName, string password)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(name, "name");

			string token;
			var factory = Helper.CreateChannelFactory<IAuthenticationTokenWebService>();
			try
			{
				token = factory.CreateChannel().GetAuthenticationToken(Helper.APPLICATION_KEY, userName, HashPassword(password));
			}
			finally
			{
				Helper.DestroyChannelFactory(factory);
			}

			SetAccount(name, token);
		}

		/// <summary>
		/// Stores the account's token and makes it the current account.
		/// </summary>
		public void SetAccount(string name, string token)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(name, "name");

			lock (syncRoot)
			{
				int index = IndexOf(name);
				if (index < 0)
				{
					accounts.Add(new KeyValuePair<string, string>(name, token));
				}
				else
				{
					accounts[index] = new KeyValuePair<string, string>(name, token);
				}
				accountName = name;
				Save();
			}

			OnAuthenticationTokenChanged();
		}

		public void SwitchAccount(string name)
		{
			if (name == accountName || GetAuthenticationTokenByAccount(name) == null)
			{
				return;
			}

			lock (syncRoot)
			{
				accountName = name;
				Save();
			}

			OnAuthenticationTokenChanged();
		}

		/// <summary>
		/// Forgets the account, after telling the server its token is no longer used. Deleting the
		/// current account signs out.
		/// </summary>
		public void DeleteAccount(string name)
		{
			string token = GetAuthenticationTokenByAccount(name);
			try
			{
				var factory = Helper.CreateChannelFactory<IAuthenticationTokenWebService>();
				try
				{
					factory.CreateChannel().InvalidateAuthenticationToken(token);
				}
				finally
				{
					Helper.DestroyChannelFactory(factory);
				}
			}
			catch (Exception)
			{
				// The account is forgotten here even when the server cannot be told.
			}

			bool wasCurrent;
			lock (syncRoot)
			{
				int index = IndexOf(name);
				if (index < 0)
				{
					return;
				}
				accounts.RemoveAt(index);
				wasCurrent = name == accountName;
				if (wasCurrent)
				{
					accountName = null;
				}
				Save();
			}

			if (AccountDeleted != null)
			{
				AccountDeleted(this, new AccountDeletedEventArgs(name));
			}
			if (wasCurrent)
			{
				OnAuthenticationTokenChanged();
			}
		}

		/// <summary>
		/// Drops the current account's token (the account stays listed).
		/// </summary>
		public void SignOut()
		{
			if (AuthenticationToken != null)
			{
				SetAccount(accountName, null);
			}
		}

		/// <summary>
		/// Opens the sign-in form, for the given account or for a new one when accountName is null.
		/// </summary>
		public void ShowConfigurationForm(IWin32Window owner, string name)
		{
			var control = owner as Control;
			if (control != null && control.InvokeRequired)
			{
				control.Invoke(new Action<IWin32Window, string>(ShowConfigurationForm), owner, name);
				return;
			}

			using (var form = new ConfigurationForm(this, name))
			{
				form.ShowDialog(owner);
			}
		}

		public void ShowAccountManagementForm(IWin32Window owner)
		{
			using (var form = new AccountManagementForm(this))
			{
				form.ShowDialog(owner);
			}
		}

		private int IndexOf(string name)
		{
			return accounts.FindIndex(account => account.Key == name);
		}

		private void Save()
		{
			var stored = new List<string> { accountName };
			foreach (var account in accounts)
			{
				stored.Add(account.Key);
				stored.Add(account.Value);
			}
			dataStoreManager.UserData.SetUserData(PluginInfo.CONFIG_KEY, stored.ToArray());
		}

		private void OnAuthenticationTokenChanged()
		{
			if (AuthenticationTokenChanged != null)
			{
				AuthenticationTokenChanged(this, EventArgs.Empty);
			}
		}

		private static string HashPassword(string password)
		{
			using (var sha = SHA256.Create())
			{
				var hash = new StringBuilder();
				foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? String.Empty)))
				{
					hash.Append(b.ToString("x2"));
				}
				return hash.ToString();
			}
		}
	}
}
