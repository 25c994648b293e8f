namespace Teldera.Utility {

    #region Using

    using System;

    #endregion

    /// <summary>
    ///     Describes keyboard event.
    /// </summary>
    public struct KeyboardEventInput {
        /// <summary>
        /// These are the virtual-key code and the hardware scan code of the key.
        /// </summary>
        public ushort wVk;
        public ushort wScan;

        /// <summary>
        ///     Keyboard event flags.
        /// </summary>
        public uint dwFlags;

        /// <summary>
        /// A time of zero leaves the timestamp to the system.
        /// </summary>
        public uint time;

        /// <summary>
        ///     Extra information.
        /// </summary>
        public IntPtr dwExtraInfo;
    }
}
