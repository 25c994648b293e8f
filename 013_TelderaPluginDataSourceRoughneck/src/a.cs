using System;

namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Stand-in for the reader of the plug-in's hidden string table (service addresses, page and
	/// mail formats, record filters). That table is not part of the project and is not decoded:
	/// every call fails, so each job that needs one of these strings stops there.
	/// </summary>
	internal static class a
	{
		internal static string ab(int id)
		{
			throw new HiddenStringException(id);
		}
	}

	/// <summary>
	/// Raised when a job reaches one of the plug-in's hidden strings.
	/// </summary>
	[Serializable]
	public class HiddenStringException : NotSupportedException
	{
		public HiddenStringException(int id)
			: base(String.Format("Hidden string {0} of the Roughneck plug-in is not available: this job needs the Roughneck server's addresses, which are not part of the project.", id))
		{
		}
	}
}
