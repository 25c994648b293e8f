namespace Teldera.Utility.FrameworkEnvironment {
    using System;

    /// <summary>
    ///     Tells whether a .NET Framework version is installed.
    /// </summary>
    public static class FrameworkVersionDetection {

        /// <summary>
        ///     The program runs on the version 4 runtime, which also runs code built for 2.0 to 3.5,
        ///     so a version counts as installed when the running runtime covers it.
        /// </summary>
        public static bool IsInstalled(FrameworkVersion version) {
            return Environment.Version.Major >= (version == FrameworkVersion.Fx40 ? 4 : 2);
        }
    }
}
