using System;

namespace Teldera.Plugin.DataSource.Roughneck.Configuration
{
	/// <summary>
	/// Names the account removed from the account list.
	/// </summary>
	public class AccountDeletedEventArgs : EventArgs
	{
		public AccountDeletedEventArgs(string accountName)
		{
			AccountName = accountName;
		}

		public string AccountName { get; private set; }
	}
}
