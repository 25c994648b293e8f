using System;
using Teldera.Utility;

namespace Teldera.UI.Controllers.Licensing
{
	/// <summary>
	/// Arguments for LicenseExpired event.
	/// </summary>
	public class LicenseExpiredEventArgs : EventArgs
	{
		/// <summary>
		/// The license display name.
		/// </summary>
		private readonly string moduleName;

		/// <summary>
		/// Initialize the LicenseExpiredEventArgs with corresponding parameters.
		/// </summary>
		/// <param name="moduleName">The license display name.</param>
		public LicenseExpiredEventArgs(string moduleName)
		{
			// Rejects null or empty names up front, so ModuleName is never empty on this class.
			ArgumentValidator.ValidateNotNullAndEmpty(
				moduleName, "moduleName");
			this.moduleName               = moduleName;
		}

		/// <summary>
		/// The ModuleName.
		/// </summary>
		public string ModuleName
		{
			get
			{
				return moduleName;
			}
		}
	}
}
