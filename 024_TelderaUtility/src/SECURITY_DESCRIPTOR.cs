/*
 * Lays out a native security descriptor sequentially, so field order matches the declaration;
 * since every field is private, callers can handle it only as a whole value.
 */
namespace Teldera.Utility {

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;

    /// <summary>
    ///     Describes security for object.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [SuppressMessage(@"Microsoft.Usage", @"CA1801:ReviewUnusedParameters")]
    public struct SECURITY_DESCRIPTOR {
        private byte revision;
        private byte size;
        private ushort control;
        private IntPtr owner;
        private IntPtr group;
        private IntPtr sacl;
        private IntPtr dacl;
    }
}
