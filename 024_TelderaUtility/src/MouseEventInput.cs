namespace Teldera.Utility {

    /// <summary>
    ///     Describes mouse event.
    /// </summary>
    public struct MouseEventInput {

        /// <summary>
        ///     X coordinates.
        /// </summary>
        public int dx;

        /// <summary>
        ///     Y coordinates.
        /// </summary>
        public int dy;

        /// <summary>
        /// This carries wheel movement or X-button data, depending on the flags.
        /// </summary>
        public uint mouseData;

        /// <summary>
        ///     Mouse event flags.
        /// </summary>
        public MouseEventType dwFlags;

        /// <summary>
        /// A time of zero leaves the timestamp to the system.
        /// </summary>
        public uint time;

        /// <summary>
        ///     Extra information
        /// </summary>
        public System.IntPtr dwExtraInfo;
    }
}
