using System;

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// The product's hidden string table (obfuscated strings). Its data is not part of the sources
	/// and is not reproduced: reading an entry fails, so the jobs that use one fail at run time.
	/// </summary>
	internal static class resources
	{
		internal static string _10085
		{
			get { throw new InvalidOperationException("Hidden string resource _10085 is not available."); }
		}
	}
}
