/*
 * Holds mouse, keyboard or hardware input data, overlaid in the same block of memory.
 */
namespace Teldera.Utility {

    #region Using

    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    ///     Input event union.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct InputEventUnion {
        /// <summary>
        /// All three members start at offset 0, so writing one overwrites the others.
        /// </summary>
        [FieldOffset(0)]
        public MouseEventInput mi;

        [FieldOffset(0)]
        public KeyboardEventInput ki;

        [FieldOffset(0)]
        public HardwareEventInput hi;
    }
}
