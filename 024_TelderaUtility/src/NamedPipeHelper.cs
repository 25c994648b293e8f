namespace Teldera.Utility {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Security of the program's named pipes.
    /// </summary>
    public static class NamedPipeHelper {

        private const uint SECURITY_DESCRIPTOR_REVISION = 1;

        /// <summary>
        ///     A pointer to SECURITY_ATTRIBUTES whose descriptor has a null DACL, so that every user's
        ///     process may connect. Where the security API is missing (not Windows) it is
        ///     <see cref="IntPtr.Zero"/>, the default security. The memory is kept for the process's life.
        /// </summary>
        public static IntPtr GetSecurityDescriptor() {
            try {
                IntPtr descriptor = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SECURITY_DESCRIPTOR)));
                InitializeSecurityDescriptor(descriptor, SECURITY_DESCRIPTOR_REVISION);
                SetSecurityDescriptorDacl(descriptor, true, IntPtr.Zero, false);
                SECURITY_ATTRIBUTES attributes = new SECURITY_ATTRIBUTES();
                attributes.nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
                attributes.lpSecurityDescriptor = descriptor;
                IntPtr pointer = Marshal.AllocHGlobal(attributes.nLength);
                Marshal.StructureToPtr(attributes, pointer, false);
                return pointer;
            } catch (DllNotFoundException) {
                return IntPtr.Zero;
            } catch (EntryPointNotFoundException) {
                return IntPtr.Zero;
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool InitializeSecurityDescriptor(IntPtr descriptor, uint revision);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetSecurityDescriptorDacl(IntPtr descriptor, bool daclPresent, IntPtr dacl, bool daclDefaulted);
    }
}
