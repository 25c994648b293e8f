/*
 * Kinds of database a connection can use: Access, Oracle or SQL Server.
 */
namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public enum ConnectionType
	{
		Access,
		Oracle,
		SqlServer
	}
}
