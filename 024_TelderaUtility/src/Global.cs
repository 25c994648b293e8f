namespace Teldera.Utility {
    /// <summary>
    ///     Values shared by the data-source plug-ins.
    /// </summary>
    public static class Global {
        /// <summary>HTTP method of form and file uploads.</summary>
        public const string PostMethod = "POST";

        public const string SharedLinkFailMsg = "The item was uploaded, but its shared link could not be created.";
    }
}
