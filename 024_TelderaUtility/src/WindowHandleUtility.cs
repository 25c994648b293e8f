namespace Teldera.Utility {

    #region Using

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Text;

    #endregion

    /// <summary>
    ///     Utility class to handle windows by their window handles.
    /// </summary>
    public class WindowHandleUtility {

        /// <summary>
        ///     Finds desktop list view handle.
        /// </summary>
        /// <returns>Desktop list view handle.</returns>
        public static IntPtr GetDesktopListViewHandle() {
            // Program Manager is the top-level shell window, and the desktop view is looked for as
            // its child first.
            IntPtr desktopWindowHandle = FindWindow(@"Progman", @"Program Manager");
            desktopWindowHandle = FindWindowEx(desktopWindowHandle, IntPtr.Zero, @"SHELLDLL_DefView", null);

            // When the view is not a child of Program Manager, the loop below scans every
            // top-level window for one that has it. If none does, the static field keeps the
            // handle from an earlier search, or zero.
            if (desktopWindowHandle == IntPtr.Zero) {
                EnumenateWindowDelegate enumDelegate = IdentifyShellDefViewHandle;
                EnumWindows(enumDelegate, IntPtr.Zero);
                desktopWindowHandle = s_shellDefViewHandle;
            }

            // A zero parent makes FindWindowEx search top-level windows, so a failed lookup does
            // not simply carry zero through.
            desktopWindowHandle = FindWindowEx(desktopWindowHandle, IntPtr.Zero, @"SysListView32", @"FolderView");

            return desktopWindowHandle;
        }

        /// <summary>
        ///     Finds desktop window handle.
        /// </summary>
        /// <returns>Desktop window handle.</returns>
        public static IntPtr GetDesktopWindowHandle() {
            // A zero parent searches top-level windows, so this finds the first one whose class is
            // Progman.
            IntPtr desktopWindowHandle = FindWindowEx(IntPtr.Zero, IntPtr.Zero, @"Progman", null);
            IntPtr shellDefViewHandle = FindWindowEx(desktopWindowHandle, IntPtr.Zero, @"SHELLDLL_DefView", null);

            if (shellDefViewHandle == IntPtr.Zero) {
                EnumenateWindowDelegate enumDelegate = IdentifyShellDefViewHandle;
                // The handle passed here is always zero at this point, and the callback ignores
                // the parameter.
                EnumWindows(enumDelegate, shellDefViewHandle);
                shellDefViewHandle = s_shellDefViewHandle;
            }

            // The parent of the view is returned, so the result is either Program Manager or the
            // window found by the scan.
            IntPtr parentWindow = GetParent(shellDefViewHandle);
            return parentWindow;
        }

        /// <summary>
        ///     Gets window class name.
        /// </summary>
        /// <param name="hwnd">Windows handle.</param>
        /// <returns>Window class name.</returns>
        public static string GetWindowClassName(IntPtr hwnd) {
            if (hwnd == IntPtr.Zero) {
                return string.Empty;
            }
            // The buffer holds 1024 characters, and the same capacity is passed to GetClassName,
            // so a longer class name is cut off rather than overrunning the buffer.
            StringBuilder cname = new StringBuilder(1024);
            NativeFunctions.GetClassName(hwnd, cname, 1024);
            return cname.ToString().Trim();
        }

        /// <summary>
        ///     Focuses on window specified by window handle.
        /// </summary>
        /// <param name="windowHandle">Window handle.</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public static bool Focus(IntPtr windowHandle) {
            if (windowHandle == IntPtr.Zero) {
                throw new ArgumentException(@"Window handle is dead", @"windowHandle");
            }

            bool result = false;
            // GetWindowThreadProcessId returns thread ids, not process ids. Here it gets the
            // thread that owns the current foreground window.
            uint thisPid = NativeFunctions.GetWindowThreadProcessId(NativeFunctions.GetForegroundWindow(), IntPtr.Zero);
            uint targetPid = NativeFunctions.GetWindowThreadProcessId(windowHandle, IntPtr.Zero);
            // Joining the input state of the two threads lets SetForegroundWindow take effect
            // across threads. Windows in the same thread need no joining.
            if (thisPid != targetPid) {
                NativeFunctions.AttachThreadInput(targetPid, thisPid, true);
            }
            result = NativeFunctions.SetForegroundWindow(windowHandle);
            // The threads are detached only when they were attached above, so their input state
            // stays separate afterwards.
            if (thisPid != targetPid) {
                NativeFunctions.AttachThreadInput(targetPid, thisPid, false);
            }
            return result;
        }

        #region Enumerator

        /// <summary>
        ///     Enumerates window list and identify shell def view handle.
        /// </summary>
        /// <param name="windowHandle">Windows handle.</param>
        /// <param name="param">Callback parameter.</param>
        /// <returns>True to continue enumeration.</returns>
        private static bool IdentifyShellDefViewHandle(IntPtr windowHandle, IntPtr param) {
            IntPtr shellDefViewHandle = FindWindowEx(windowHandle, IntPtr.Zero, @"SHELLDLL_DefView", null);
            if (shellDefViewHandle != IntPtr.Zero) {
                // The handle is kept in a static field because the callback has no other way to
                // return it. Returning false stops EnumWindows at the first match.
                s_shellDefViewHandle = shellDefViewHandle;
                return false;
            }
            return true;
        }

        #endregion

        #region Delegates

        /// <summary>
        ///     Callback to enumerate window list.
        /// </summary>
        /// <param name="windowHandle">Window handle.</param>
        /// <param name="param">Callback parameter.</param>
        /// <returns>True to continue enumeration.</returns>
        private delegate bool EnumenateWindowDelegate(IntPtr windowHandle, IntPtr param);

        #endregion

        #region Native Imports

        /// <summary>
        /// These imports use default marshalling, so SetLastError is not captured for them.
        /// </summary>
        [DllImport("user32.DLL")]
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.DLL")]
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        private static extern IntPtr FindWindowEx(
            IntPtr hwndParent,
            IntPtr hwndChildAfter,
            string lpszClass,
            string lpszWindow);

        [DllImport("user32.Dll")]
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        private static extern int EnumWindows(EnumenateWindowDelegate hwnd, IntPtr param);

        [DllImport("user32.dll")]
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        private static extern IntPtr GetParent(IntPtr hwnd);

        #endregion

        /// <summary>
        ///     Window handle that has SHELLDLL_DefView instance as a child instance.
        /// </summary>
        private static IntPtr s_shellDefViewHandle = IntPtr.Zero;
    }
}
