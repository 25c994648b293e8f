/*
 * Gathers P/Invoke declarations of kernel32 and user32 functions for files, named pipes,
 * libraries, INI files and windows, with the numeric constants passed to them; handles from
 * CreateFile and CreateNamedPipe are released through CloseHandle.
 */
namespace Teldera.Utility {
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    ///     Windows API functions and constants the program calls.
    /// </summary>
    public static class NativeFunctions {

        public const uint GENERIC_WRITE = 0x40000000;
        public const int OPEN_EXISTING = 3;
        public const uint PIPE_ACCESS_INBOUND = 0x00000001;
        public const uint PIPE_UNLIMITED_INSTANCES = 255;
        /// <summary>
        /// ConnectNamedPipe reports this error when a client connected between pipe creation and
        /// the connect call, which counts as a connection.
        /// </summary>
        public const int ERROR_PIPE_CONNECTED = 535;
        public const int LBS_OWNERDRAWFIXED = WindowsConstants.LBS_OWNERDRAWFIXED;

        public enum SystemMetric {
            SM_CXVSCROLL = WindowsConstants.SM_CXVSCROLL,
        }

        /// <summary>
        /// Sequential layout keeps X before Y as two 32-bit ints, matching the native POINT that
        /// WindowFromPoint takes by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT {
            public int X;
            public int Y;

            public POINT(int x, int y) {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE on failure; SetLastError lets callers read the cause
        /// through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        /// <summary>
        /// The buffer is an unmanaged pointer; the count actually written comes back through the
        /// ref argument, and a nonzero result means success.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int WriteFile(IntPtr file, IntPtr buffer, int bytesToWrite, ref int bytesWritten, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ReadFile(IntPtr file, IntPtr buffer, int bytesToRead, ref int bytesRead, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int CloseHandle(IntPtr handle);

        /// <summary>
        /// The securityAttributes pointer can be the one NamedPipeHelper.GetSecurityDescriptor
        /// builds, or IntPtr.Zero for default security.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateNamedPipe(string pipeName, uint openMode, uint pipeMode, uint maxInstances, uint outBufferSize, uint inBufferSize, uint defaultTimeOut, IntPtr securityAttributes);

        /// <summary>
        /// Returns 0 both on failure and when a client is already connected; the last error tells
        /// them apart.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int ConnectNamedPipe(IntPtr namedPipe, IntPtr overlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DisconnectNamedPipe(IntPtr namedPipe);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr module);

        /// <summary>
        /// The builder needs a capacity of at least size characters; the default value is copied
        /// when the key is missing.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string fileName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hwnd, IntPtr processId);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetric metric);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int RegisterWindowMessage(string message);
    }
}
