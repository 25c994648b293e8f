namespace Teldera.Utility {

    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    ///     Contatins windows const values.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Contains all Windows constant value")]
    [SuppressMessage(
        "Microsoft.Design",
        "CA1034:NestedTypesShouldNotBeVisible",
        Justification = "Lack of support of namespace at method return type")]
    public static class WindowsConstants {

        /// <summary>
        ///     Contains HResult values.
        /// </summary>
        public static class HResultValues {

            /// <summary>
            ///     Operation result value.
            /// </summary>
            public const uint S_OK = 0x00000000;

            /// <summary>
            ///     Operation result value.
            /// </summary>
            public const uint E_FAIL = 0x80004005;

            /// <summary>
            ///     Operation result value.
            /// </summary>
            public const uint E_ABORT = 0x80004004;
        }

        /// <summary>
        ///     The ListBox is owner-drawn and has a fixed size.
        /// </summary>
        public const int LBS_OWNERDRAWFIXED = 0x0010;

        /// <summary>
        ///     Activation state in WM_ACTIVATE
        /// </summary>
        public const int WA_INACTIVE = 0;

        /// <summary>
        ///     Activation state in WM_ACTIVATE
        /// </summary>
        public const int WA_ACTIVE = 1;

        /// <summary>
        ///     Activation state in WM_ACTIVATE
        /// </summary>
        public const int WA_CLICKACTIVE = 2;

        /// <summary>
        ///     Frame window's being activated.
        /// </summary>
        public const int WM_ACTIVATE = 0x0006;

        /// <summary>
        ///     A hotkey is pressed.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;

        /// <summary>
        ///     WM_NCHITTEST is sent to a window when the cursor moves.
        /// </summary>
        public const int WM_NCHITTEST = 0x0084;

        /// <summary>
        ///     The window has a line border.
        /// </summary>
        public const int WS_BORDER = 0x00800000;

        /// <summary>
        ///     The window has a title bar.
        /// </summary>
        public const int WS_CAPTION = 0x00C00000;

        /// <summary>
        ///     The window has a sizing border. Synonymous with WS_SIZEBOX
        /// </summary>
        public const int WS_SIZEBOX = 0x00040000;

        /// <summary>
        ///     The window has a window menu on its title bar.
        /// </summary>
        public const int WS_SYSMENU = 0x00080000;

        /// <summary>
        ///     The window has a vertical scroll bar.
        /// </summary>
        public const int WS_VSCROLL = 0x00200000;

        /// <summary>
        ///     The Alt key must be held down while the hotkey key is pressed.
        /// </summary>
        public const int MOD_ALT = 1;

        /// <summary>
        ///     The mouse wheel is rotated.
        /// </summary>
        public const int WM_MOUSEWHEEL = 0x20A;

        /// <summary>
        ///     The window's size is about to adjust.
        /// </summary>
        public const int WM_SIZING = 0x0214;

        /// <summary>
        ///     The window's position is about to adjust.
        /// </summary>
        public const int WM_MOVING = 0x0216;

        /// <summary>
        ///     The window's size/position adjustment has begun.
        /// </summary>
        public const int WM_ENTERSIZEMOVE = 0x0231;

        /// <summary>
        ///     The window's size/position adjustment has ended.
        /// </summary>
        public const int WM_EXITSIZEMOVE = 0x0232;

        /// <summary>
        ///     The mouse cursor's moving.
        /// </summary>
        public const int WM_SETCURSOR = 0x0020;

        /// <summary>
        ///     The child window's WM_CREATE or WM_DESTROY message.
        /// </summary>
        public const int WM_PARENTNOTIFY = 0x0210;

        /// <summary>
        ///     Right mouse double click event.
        /// </summary>
        public const int WM_RBUTTONDBLCLK = 0x0206;

        /// <summary>
        ///     Right mouse down event.
        /// </summary>
        public const int WM_RBUTTONDOWN = 0x0204;

        /// <summary>
        ///     Left mouse double click event.
        /// </summary>
        public const int WM_LBUTTONDBLCLK = 0x0203;

        /// <summary>
        ///     Left mouse down event.
        /// </summary>
        public const int WM_LBUTTONDOWN = 0x0201;

        /// <summary>
        ///     Middle mouse double click event.
        /// </summary>
        public const int WM_MBUTTONDBLCLK = 0x0209;

        /// <summary>
        ///     Middle mouse down event.
        /// </summary>
        public const int WM_MBUTTONDOWN = 0x0207;

        /// <summary>
        ///     Width of a vertical scroll bar.
        /// </summary>
        public const int SM_CXVSCROLL = 2;

        /// <summary>
        ///     Non-Client area's left mouse down event.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;

        /// <summary>
        ///     Non-Client area's right mouse down event.
        /// </summary>
        public const int WM_NCRBUTTONDOWN = 0xA4;

        /// <summary>
        ///     Non-Client area's middle mouse down event.
        /// </summary>
        public const int WM_NCMBUTTONDOWN = 0xA7;

        /// <summary>
        ///     Window size change event.
        /// </summary>
        public const int WM_SIZE = 0x05;

        /// <summary>
        ///     Window position change event.
        /// </summary>
        public const int WM_MOVE = 0x03;

        /// <summary>
        ///     Load tab common controls.
        /// </summary>
        public const int ICC_TAB_CLASSES = 8;

        /// <summary>
        ///     Retains the current size (ignores the cx and cy parameters).
        /// </summary>
        public const uint SWP_NOSIZE = 1;

        /// <summary>
        ///     Retains the current position (ignores the X and Y parameters).
        /// </summary>
        public const uint SWP_NOMOVE = 0x0002;

        /// <summary>
        ///     Retains the current Z order (ignores the hWndInsertAfter parameter).
        /// </summary>
        public const uint SWP_NOZORDER = 0x0004;

        /// <summary>
        ///     Does not activate the window.
        /// </summary>
        public const uint SWP_NOACTIVATE = 0x0010;

        /// <summary>
        ///     The window frame has been changed.
        /// </summary>
        public const uint SWP_FRAMECHANGED = 0x0020;

        /// <summary>
        ///     Does not change the owner window's position in the Z order.
        /// </summary>
        public const uint SWP_NOOWNERZORDER = 0x0200;

        /// <summary>
        ///     Tooltips class name.
        /// </summary>
        public const string TOOLTIPS_CLASS = @"tooltips_class32";

        /// <summary>
        ///     The uId parameter is the window handle to the tool.
        /// </summary>
        public const int TTF_IDISHWND = 0x0001;

        /// <summary>
        ///     The tooltip control receives all the mouse messages relayed to the specified window.
        /// </summary>
        public const int TTF_SUBCLASS = 0x0010;

        /// <summary>
        ///     Indicates that the tooltip control should display a tracking tooltip.
        /// </summary>
        public const int TTF_TRACK = 0x0020;

        /// <summary>
        ///     Positions the tooltip window at the specified screen coordinates instead of at an offset from the coordinates of the cursor.
        /// </summary>
        public const int TTF_ABSOLUTE = 0x0080;

        /// <summary>
        ///     Allows strings from the Platform SDK HTML Help to be parsed and displayed.
        /// </summary>
        public const int TTF_PARSELINKS = 0x1000;

        /// <summary>
        ///     Retains the length of time for which the tooltip remains visible.
        /// </summary>
        public const int TTDT_AUTOPOP = 2;

        /// <summary>
        ///     Retains the length of time that the pointer must remain stationary before a tooltip window appears.
        /// </summary>
        public const int TTDT_INITIAL = 3;

        /// <summary>
        ///     Tooltip window message's starting index.
        /// </summary>
        public const int WM_USER = 0x0400;

        /// <summary>
        ///     Activates and deactivates the tooltip control.
        /// </summary>
        public const int TTM_ACTIVATE = WM_USER + 1;

        /// <summary>
        ///     Specifies the initial display delay time.
        /// </summary>
        public const int TTM_SETDELAYTIME = WM_USER + 3;

        /// <summary>
        ///     Displays or hides a tracking tooltip window.
        /// </summary>
        public const int TTM_TRACKACTIVATE = WM_USER + 17;

        /// <summary>
        ///     Positions a tracking tooltip window at a specified location on the screen.
        /// </summary>
        public const int TTM_TRACKPOSITION = WM_USER + 18;

        /// <summary>
        ///     Sets the background color of the tooltip window.
        /// </summary>
        public const int TTM_SETTIPBKCOLOR = WM_USER + 19;

        /// <summary>
        ///     Sets the tooltip window's text color.
        /// </summary>
        public const int TTM_SETTIPTEXTCOLOR = WM_USER + 20;

        /// <summary>
        ///     Explicitly sets the maximum width of the tooltip window.
        /// </summary>
        public const int TTM_SETMAXTIPWIDTH = WM_USER + 24;

        /// <summary>
        ///     The tooltip window appears even if the control's window is not active.
        /// </summary>
        public const int TTS_ALWAYSTIP = 0x01;

        /// <summary>
        ///     The tooltip control does not strip the ampersands from the tooltip text.
        /// </summary>
        public const int TTS_NOPREFIX = 0x02;

        /// <summary>
        ///     Sets the font that a control is to use when drawing text.
        /// </summary>
        public const int WM_SETFONT = 0x30;

        /// <summary>
        ///     Retrieves or sets the style of the specified window.
        /// </summary>
        public const int GWL_STYLE = -16;

        /// <summary>
        ///     The window is a pop-up window.
        /// </summary>
        public const int WS_POPUP = unchecked((int)0x80000000);

        /// <summary>
        ///     Ensures that the tooltip window appears in the topmost position.
        /// </summary>
        public const int WS_EX_TOPMOST = 0x00000008;

        /// <summary>
        ///     The window is a tool window that does not appear in the taskbar.
        /// </summary>
        public const int WS_EX_TOOLWINDOW = 0x00000080;

        /// <summary>
        ///     Registers the specified tooltip control tool with a tooltip control.
        /// </summary>
        public const int TTM_ADDTOOL = WM_USER + 50;

        /// <summary>
        ///     Removes a tool from a tooltip control.
        /// </summary>
        public const int TTM_DELTOOL = WM_USER + 51;

        /// <summary>
        ///     Updates the text to be displayed for the identified tool.
        /// </summary>
        public const int TTM_UPDATETIPTEXT = WM_USER + 57;

        /// <summary>
        ///     Retrieves the information about what tooltip control has stored.
        /// </summary>
        public const int TTM_GETTOOLINFO = WM_USER + 53;

        /// <summary>
        ///     Sets the information that a tooltip control maintains about a tool.
        /// </summary>
        public const int TTM_SETTOOLINFO = WM_USER + 54;

        /// <summary>
        ///     Inside of the client area.
        /// </summary>
        public const int HTCLIENT = 1;

        /// <summary>
        ///     Inside of the border of window without resizing edge.
        /// </summary>
        public const int HTCAPTION = 2;

        /// <summary>
        ///     Left-edge of the window for resizing.
        /// </summary>
        public const int HTLEFT = 10;

        /// <summary>
        ///     Right-edge of the window for resizing.
        /// </summary>
        public const int HTRIGHT = 11;

        /// <summary>
        ///     Upper-edge of the window for resizing.
        /// </summary>
        public const int HTTOP = 12;

        /// <summary>
        ///     Upper-left corner of the window for resizing.
        /// </summary>
        public const int HTTOPLEFT = 13;

        /// <summary>
        ///     Upper-right corner of the window for resizing.
        /// </summary>
        public const int HTTOPRIGHT = 14;

        /// <summary>
        ///     Lower-edge of the window for resizing.
        /// </summary>
        public const int HTBOTTOM = 15;

        /// <summary>
        ///     Lower-left corner of the window for resizing.
        /// </summary>
        public const int HTBOTTOMLEFT = 16;

        /// <summary>
        ///     Lower-right corner of the border of the window for resizing.
        /// </summary>
        public const int HTBOTTOMRIGHT = 17;

        /// <summary>
        ///     The My Documents folder, also referred to as the Personal folder.
        /// </summary>
        public const int CSIDL_PERSONAL = 5;

        /// <summary>
        ///     The Favorites folder.
        /// </summary>
        public const int CSIDL_FAVORITES = 6;

        /// <summary>
        ///     The file system directory that corresponds to the user's Start menu item folder.
        /// </summary>
        public const int CSIDL_STARTMENU = 11;

        /// <summary>
        ///     The file system directory that serves as a common repository for documents.
        /// </summary>
        public const int CSIDL_MYDOCUMENTS = 5;

        /// <summary>
        ///     The file system directory that serves as a common repository for music files.
        /// </summary>
        public const int CSIDL_MYMUSIC = 13;

        /// <summary>
        ///     The file system directory that serves as a common repository for video files.
        /// </summary>
        public const int CSIDL_MYVIDEO = 14;

        /// <summary>
        ///     The file system directory used to physically store file objects on the desktop.
        /// </summary>
        public const int CSIDL_DESKTOPDIRECTORY = 16;

        /// <summary>
        ///     The file system directory that contains the programs and folders that appear on the Start menu for all users.
        /// </summary>
        public const int CSIDL_COMMON_STARTMENU = 22;

        /// <summary>
        ///     The file system directory that contains files and folders that appear on the desktop for all users.
        /// </summary>
        public const int CSIDL_COMMON_DESKTOPDIRECTORY = 25;

        /// <summary>
        ///     The virtual folder representing the My Pictures, for the current user.
        /// </summary>
        public const int CSIDL_MYPICTURES = 39;

        /// <summary>
        ///     The file system directory that contains documents that are common to all users.
        /// </summary>
        public const int CSIDL_COMMON_DOCUMENTS = 46;

        /// <summary>
        ///     The file system directory that serves as a repository for music files common to all users.
        /// </summary>
        public const int CSIDL_COMMON_MUSIC = 53;

        /// <summary>
        ///     The file system directory that serves as a repository for image files common to all users.
        /// </summary>
        public const int CSIDL_COMMON_PICTURES = 54;

        /// <summary>
        ///     The file system directory that serves as a repository for video files common to all users.
        /// </summary>
        public const int CSIDL_COMMON_VIDEO = 55;

        /// <summary>
        ///     The creation time of the object is to be provided.
        /// </summary>
        public const uint FD_CREATETIME = 0x00000008;

        /// <summary>
        ///     The last write time of the object is to be provided.
        /// </summary>
        public const uint FD_WRITESTIME = 0x00000020;

        /// <summary>
        ///     The virtual object's contents.
        /// </summary>
        public const string CFSTR_FILECONTENTS = @"FileContents";

        /// <summary>
        ///     The descriptor for a virtual object in a Unicode string format.
        /// </summary>
        public const string CFSTR_FILEDESCRIPTORW = @"FileGroupDescriptorW";
    }
}
