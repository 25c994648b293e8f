namespace Teldera.Utility {

    /// <summary>
    ///     Constants for assembly metadata.
    /// </summary>
    public static class AssemblyInfoConsts {

        /// <summary>
        ///     Company.
        /// </summary>
        public const string COMPANY = "NORVIREN Incorporated";

        /// <summary>
        ///     Copyright notice.
        /// </summary>
        public const string COPYRIGHT = "Copyright ?2008-2009 NORVIREN Incorporated. All rights reserved.";

        /// <summary>
        ///     Product name.
        /// </summary>
        public const string PRODUCT = @"Teldera";
    }
}
