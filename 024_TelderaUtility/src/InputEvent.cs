namespace Teldera.Utility {

    /// <summary>
    ///     Describes a simulated input event.
    /// </summary>
    public struct InputEvent {

        /// <summary>
        ///     Input event type.
        /// </summary>
        public InputEventType type;

        /// <summary>
        ///     Mouse, keyboard or hardware event data.
        /// </summary>
        public InputEventUnion mkhi;
    }
}
