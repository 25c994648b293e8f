/*
 * Values for the possible results of checking a connection.
 */
namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public enum CheckConnectionResult
	{
		NoError,
		InvalidLogin,
		UnsupportedVersion,
		Other
	}
}
