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

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// The source of the files the Box.net page handles (its items in the store).
    /// </summary>
    public static class FilePluginController
    {
        public const string FILESOURCE_NAME = BoxnetApi.NetType;
    }

    /// <summary>
    /// Image keys of the file types the Box.net page has a tab icon for.
    /// </summary>
    public static class FileTypeImageList
    {
        public static class IconKeys
        {
            public const string Folder = "folder";
            public const string Excel = "xls";
            public const string ExcelX = "xlsx";
            public const string Powerpoint = "ppt";
            public const string PowerpointX = "pptx";
            public const string Word = "doc";
            public const string WordX = "docx";
        }
    }

    /// <summary>
    /// Texts and images of the Box.net dialogs; the images are blank placeholders (the art is absent).
    /// </summary>
    public static class Resources
    {
        public const string PhraseSendFileToBoxNet = "Send to Box.net";
        public const string PhraseAndFileName = "File name";
        public const string TableHeaderTags = "Tags";
        public const string TableHeaderFolder = "Box.net folder";
        public const string TableHeaderDescription = "Description";
        public const string PhraseEnterTagsHere = "Enter tags here";
        public const string PhraseEnterDescriptionHere = "Enter a description here";
        public const string PhraseEnterDestinationPathHere = "Enter the destination folder here";
        public const string PhraseConflictFolder = "A folder with this name already exists in the destination folder.";
        public const string PhraseConflictFile = "A file with this name already exists in the destination folder.";
        public const string MessageInvalidFileName = "The name is not valid for a Box.net file.";
        public const string TitleInvalidFileName = "Invalid name";
        public const string CopyingFolderWaitMessage = "Copying the folder, please wait...";
        public const string ReplyBoxLabel = "Reply";
        public const string new_comment = "Write a comment";
        public const string control_reply = "Post";

        public static Image close_image { get { return BlankIcon.Create().ToBitmap(); } }

        public static Image refresh { get { return BlankIcon.Create().ToBitmap(); } }

        public static Image no_comments { get { return BlankIcon.Create().ToBitmap(); } }
    }

    public static class ButtonResources
    {
        public static Image folder_16x16 { get { return BlankIcon.Create().ToBitmap(); } }
    }
}
