using System;

namespace Teldera.UI.Controllers.Licensing
{
	/// <summary>
	/// Arguemnts for the LicenseExpiring event.
	/// </summary>
	public class LicenseExpiringEventArgs : EventArgs
	{
		/// <summary>
		/// The license display name.
		/// </summary>
		private readonly string moduleName;

		/// <summary>
		/// Remaining days left on the trial license.
		/// </summary>
		private readonly int    daysLeft;

		/// <summary>
		/// Initialize the LicenseExpiringEventArgs with corresponding parameters.
		/// </summary>
		/// <param name="moduleName">The license display name.</param>
		/// <param name="daysLeft">Remaining days left on the trial license.</param>
		public LicenseExpiringEventArgs(string moduleName, int daysLeft)
		{
			// Unlike LicenseExpiredEventArgs, no validation is done: the name may be null and
			// daysLeft any value.
			this.moduleName       = moduleName;
			this.daysLeft         = daysLeft;
		}

		/// <summary>
		/// The license display name.
		/// </summary>
		public string ModuleName
		{
			get
			{
				return moduleName;
			}
		}

		/// <summary>
		/// Remaining days left on the trial.
		/// </summary>
		public int DaysLeft
		{
			get
			{
				return daysLeft;
			}
		}
	}
}
