namespace Teldera.Utility {

    #region Using

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    ///     Contains windows structs.
    /// </summary>
    public static class WindowsStructs {

        #region Structs

        /// <summary>
        ///     Contains information about tooltip window.
        /// </summary>
        public struct ToolTipWindowInfo {

            /// <summary>
            ///     Structure size.
            /// </summary>
            public int Size;

            /// <summary>
            ///     Flags.
            /// </summary>
            public int Flag;

            /// <summary>
            ///     Parent window handle.
            /// </summary>
            public IntPtr Parent;

            /// <summary>
            ///     Tooltip identifier
            /// </summary>
            public IntPtr Id;

            /// <summary>
            ///     Area where the tooltip is being hovered on.
            /// </summary>
            public Rectangle ClientRectangle;

            /// <summary>
            ///     Unused.
            /// </summary>
            public IntPtr NullValue;

            /// <summary>
            ///     Tooltip text.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Text;

            /// <summary>
            ///     Custom parameter.
            /// </summary>
            public int Parameter;
        }

        /// <summary>
        ///     Contains information about an icon or a cursor.
        /// </summary>
        public struct IconInfo {

            /// <summary>
            ///     Controls whether or not it is an icon.
            /// </summary>
            public bool fIcon;

            /// <summary>
            ///     Horizontal hot spot coordinate
            /// </summary>
            public int xHotspot;

            /// <summary>
            ///     Vertical hot spot coordinate.
            /// </summary>
            public int yHotspot;

            /// <summary>
            ///     Bitmap for mask.
            /// </summary>
            public IntPtr hbmMask;

            /// <summary>
            ///     Bitmap for color.
            /// </summary>
            public IntPtr hbmColor;
        }

        /// <summary>
        ///     Contains information about a file contents.
        /// </summary>
        public struct SHFILEINFO {

            /// <summary>
            ///     Handle to file icon.
            /// </summary>
            public IntPtr hIcon;

            /// <summary>
            ///     Icon index.
            /// </summary>
            public int iIcon;

            /// <summary>
            ///     File attribute.
            /// </summary>
            public uint dwAttributes;

            /// <summary>
            ///     Display name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;

            /// <summary>
            ///     Type name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        ///     Describes how to initialize common controls.
        /// </summary>
        public struct TagInitCommonControlsEx {

            /// <summary>
            ///     Structure size.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
            public int DwSize;

            /// <summary>
            ///     Control flags.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
            public int DwICC;

            /// <summary>
            ///     Initializes a new instance of the TagInitCommonControlsEx structure.
            /// </summary>
            /// <param name="flags">Control flags.</param>
            public TagInitCommonControlsEx(int flags) {
                // The size is taken from the marshalled layout of this struct, so adding a field
                // updates it on its own.
                this.DwSize = Marshal.SizeOf(typeof(TagInitCommonControlsEx));
                this.DwICC = flags;
            }
        }

        #endregion
    }
}
