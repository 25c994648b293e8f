namespace Teldera.Utility.FrameworkEnvironment {

    /// <summary>
    ///     Windows® Foundation Libraries are an integral and inseparable part of the Windows
    ///     operating system, combining the proven capabilities of the Microsoft .NET Framework
    ///     with the major features of the Windows platform
    /// </summary>
    public enum WindowsFoundationLibrary {

        /// <summary>
        ///     A unified programming model for building service-oriented applications.
        ///     It enables developers to build secure, reliable, transacted solutions that
        ///     integrate across platforms and interoperate with existing investments.
        /// </summary>
        WCF,

        /// <summary>
        ///     A resolution-independent and vector-based rendering engine, WPF takes
        ///     advantage of modern graphics hardware. WPF extends the core of the .NET
        ///     Framework 3.0 with a broad set of graphics, media, and UI-centric features
        ///     that includes an extensive set of controls, a graphics-rich drawing model
        ///     with 2-D and 3-D support, typography, animation, data-binding, and documents.
        /// </summary>
        WPF,

        /// <summary>
        ///     A development toolset for building workflow enabled applications on Windows.
        ///     With WF, developers can now incorporate workflows into their applications
        ///     in a manner that is consistent with the rest of the .NET Framework. WF
        ///     provides designers, a rehostable designer, a runtime engine, a programming
        ///     model, and an extensible platform to build workflow-enabled applications.
        /// </summary>
        WF,

        /// <summary>
        ///     An identity framework that provides a consistent user experience across
        ///     multiple identity systems and a unified identity model for accessing
        ///     resources and sets new standards for user-centric digital identity that
        ///     incorporates support for multiple personae.
        /// </summary>
        CardSpace,
    }
}
