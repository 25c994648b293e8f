/*
 * Tells whether an operation is aimed at a file or a folder.
 */
namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    public enum Target
    {
        File, Folder
    }
}
