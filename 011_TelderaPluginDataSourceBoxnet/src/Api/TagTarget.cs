/*
 * Tells whether a tag is applied to a file or a folder.
 */
namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    public enum TagTarget
    {
        File,
        Folder
    }
}
