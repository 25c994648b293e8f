using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Teldera.Plugin.DataSource.SharePoint
{
	/// <summary>
	/// Connects to and disconnects from a remote (UNC or WebDAV) path with the Windows networking
	/// functions, so Explorer can open a site's folders with the site's credentials.
	/// </summary>
	public static class WindowsNetworking
	{
		private const int RESOURCETYPE_DISK = 1;
		private const int CONNECT_TEMPORARY = 4;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private class NETRESOURCE
		{
			public int dwScope;
			public int dwType;
			public int dwDisplayType;
			public int dwUsage;
			public string lpLocalName;
			public string lpRemoteName;
			public string lpComment;
			public string lpProvider;
		}

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetCancelConnection2(string name, int flags, bool force);

		/// <summary>Null when connected, else the error's message.</summary>
		public static string ConnectToRemotePath(string remotePath, string username, string password)
		{
			try
			{
				int result = WNetAddConnection2(new NETRESOURCE { dwType = RESOURCETYPE_DISK, lpRemoteName = remotePath }, password, username, CONNECT_TEMPORARY);
				return result == 0 ? null : new Win32Exception(result).Message;
			}
			catch (Exception ex)
			{
				// DllNotFoundException/EntryPointNotFoundException where Windows networking is absent (Mono).
				return ex.Message;
			}
		}

		public static void DisconnectFromRemotePath(string remotePath)
		{
			try
			{
				WNetCancelConnection2(remotePath, 0, true);
			}
			catch (Exception)
			{
			}
		}
	}
}
