/*
 * Actions a Box.net folder permission can cover, from downloading through upload and viewing.
 */
namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    public enum BoxnetFolderPermission
    {
        Downloading,
        Commenting,
        Delete,
        Tagging,
        Rename,
        SetItemOptions,
        Preview,
        Sharing,
        TaskCreation,
        Upload,
        Viewing
    }
}
