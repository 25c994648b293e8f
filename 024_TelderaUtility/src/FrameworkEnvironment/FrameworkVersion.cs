namespace Teldera.Utility.FrameworkEnvironment {

    /// <summary>
    ///     .Net Framework version.
    /// </summary>
    public enum FrameworkVersion {

        /// <summary>
        ///     Framework version 1.0
        /// </summary>
        Fx10,

        /// <summary>
        ///     Framework version 1.1
        /// </summary>
        Fx11,

        /// <summary>
        ///     Framework version 2.0, unified version of .Net 2.0, 3.0 and 3.5 (and sp1)
        /// </summary>
        Fx20,

        /// <summary>
        ///     Framework version 3.0, augmented version of .Net 2.0 (with different servicing).
        /// </summary>
        Fx30,

        /// <summary>
        ///     Framework version 3.5(including sp1).
        /// </summary>
        Fx35,

        /// <summary>
        ///     .NET Framework 4.0.
        /// </summary>
        Fx40,
    }
}
