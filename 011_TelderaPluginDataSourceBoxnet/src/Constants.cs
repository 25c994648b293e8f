using System.Drawing;
using System.IO;
using Teldera.Plugin.DataSource.Boxnet.Api;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// The source name of Box.net items in the item store (the crawler writes "Boxnet").
    /// </summary>
    public static class BoxnetDataSource
    {
        public const string Alias = BoxnetApi.NetType;
    }

    public static class Constant
    {
        public static class Boxnet
        {
            public const string SOURCE = BoxnetApi.NetType;

            public const string FILE_PATH_SEPARATOR = BoxnetFile.PATH_SEPARATOR;
        }
    }

    /// <summary>
    /// The licensed module name of the plug-in.
    /// </summary>
    public static class BoxnetPlugin
    {
        public const string ModuleCode = Constant.Boxnet.SOURCE;
    }

    public static class DataSourceConstant
    {
        /// <summary>
        /// The name of the folder view controller, which is also the key of its sidebar page.
        /// </summary>
        public const string BOX_FOLDER_VIEW_CONTROLLER = "BoxnetFolderView";
    }

    public static class PageType
    {
        public const string BoxnetPageKey = DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER;
    }

    /// <summary>
    /// The home page lists each page under its key.
    /// </summary>
    public static class BoxnetHomePage
    {
        public const string RootFolderKey = DataSourceConstant.BOX_FOLDER_VIEW_CONTROLLER;
    }

    public static class DataSourceStringTable
    {
        public const string WEB_DRIVE_PAGE_DESCRIPTION = "Box.net";

        public const string RESET_AUTH_TOKEN = "Your Box.net sign-in is no longer valid. Sign in again?";

        public const string TITLE_DIALOG = "Box.net";
    }

    public static class Messages
    {
        public const string ARGUMENT_DATASTORE_MANAGER = "dataStoreManager";

        public const string ARGUMENT_AUTHENTICATION_CONTROLLER = "authenticationController";

        public const string CRAWLER = "crawler";

        public const string LOADING = "Loading...";
    }

    public static class PluginResources
    {
        public const string CLOSE_TEXT = "Close";

        public const string BOXNET_TEXT = "Box.net";
    }

    /// <summary>
    /// File-type icons of the Box.net page; the art is absent, so each is a blank placeholder.
    /// </summary>
    public static class DataSourceResources
    {
        public static Icon excel { get { return BlankIcon.Create(); } }

        public static Icon powerpoint { get { return BlankIcon.Create(); } }

        public static Icon folder { get { return BlankIcon.Create(); } }

        public static Icon word { get { return BlankIcon.Create(); } }
    }

    /// <summary>
    /// A transparent 16x16 icon, standing in for absent art.
    /// </summary>
    internal static class BlankIcon
    {
        public static Icon Create()
        {
            const int size = 16;
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            int imageBytes = 40 + size * size * 4 + size * 4;
            w.Write((short)0); w.Write((short)1); w.Write((short)1);
            w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
            w.Write((short)1); w.Write((short)32); w.Write(imageBytes); w.Write(22);
            w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
            w.Write(0); w.Write(size * size * 4 + size * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(new byte[size * size * 4 + size * 4]);
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}

namespace Teldera.Plugin.DataSource.Boxnet.UI.Properties
{
    public static class DataStoreKey
    {
        public const string UploadWorkflowDialogBounds = "Teldera.Plugin.DataSource.Boxnet.UploadWorkflowDialogBounds";
    }
}

namespace Teldera.Plugin.CustomResources.Boxnet
{
    using Teldera.Plugin.DataSource.Boxnet;

    /// <summary>
    /// Folder icons of the Box.net tree; the art is absent, so each is a blank placeholder.
    /// </summary>
    public static class BoxnetResources
    {
        public static Icon boxNewIcon { get { return BlankIcon.Create(); } }

        public static Icon boxNewSharedIcon { get { return BlankIcon.Create(); } }

        public static Icon globe { get { return BlankIcon.Create(); } }

        public static Icon newSubFolderCollaborated { get { return BlankIcon.Create(); } }
    }
}
