namespace Teldera.Utility {

    /// <summary>
    ///     Security attributes command.
    /// </summary>
    public struct SECURITY_ATTRIBUTES {

        /// <summary>
        ///     Structure size.
        /// </summary>
        public int nLength;

        /// <summary>
        ///     Pointer to security descriptor.
        /// </summary>
        public System.IntPtr lpSecurityDescriptor;

        /// <summary>
        ///     True to inherit security handle.
        /// </summary>
        public bool bInheritHandle;
    }
}
