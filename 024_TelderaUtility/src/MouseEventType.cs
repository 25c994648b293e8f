namespace Teldera.Utility {
    /// <summary>
    ///     Enumeration of mouse event types. These values are used to simulate mouse input.
    /// </summary>
    public enum MouseEventType : uint {
        /// <summary>
        /// These are bit flags and can be combined with OR, for example a move with absolute
        /// coordinates.
        /// </summary>
        MOUSEEVENTF_MOVE = 0x0001,
        MOUSEEVENTF_LEFTDOWN = 0x0002,
        MOUSEEVENTF_LEFTUP = 0x0004,
        MOUSEEVENTF_RIGHTDOWN = 0x0008,
        MOUSEEVENTF_RIGHTUP = 0x0010,
        MOUSEEVENTF_MIDDLEDOWN = 0x0020,
        MOUSEEVENTF_MIDDLEUP = 0x0040,
        MOUSEEVENTF_XDOWN = 0x0080,
        MOUSEEVENTF_XUP = 0x0100,
        MOUSEEVENTF_WHEEL = 0x0800,
        /// <summary>
        /// This only has an effect together with the absolute flag, mapping coordinates onto the
        /// whole virtual desktop.
        /// </summary>
        MOUSEEVENTF_VIRTUALDESK = 0x4000,
        MOUSEEVENTF_ABSOLUTE = 0x8000,
    }
}
