namespace Teldera.Plugin.DataSource.Roughneck
{
	/// <summary>
	/// Keys of the plug-in's user data.
	/// </summary>
	public static class UserDataKeys
	{
		public const string UploadFormBounds = "Teldera.Plugin.DataSource.Roughneck.UploadFormBounds";
	}
}
