namespace Teldera.Utility {

    /// <summary>
    ///     Input event type.
    /// </summary>
    public enum InputEventType {

        /// <summary>
        ///     Mouse event.
        /// </summary>
        InputMouse = 0,

        /// <summary>
        ///     Keyboard event.
        /// </summary>
        InputKeyboard = 1,

        /// <summary>
        ///     Hardware event.
        /// </summary>
        InputHardware = 2
    }
}
