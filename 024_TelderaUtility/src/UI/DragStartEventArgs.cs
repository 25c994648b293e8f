namespace Teldera.Utility.UI {
    using System.Windows.Forms;

    /// <summary>
    ///     Tells that the user started dragging out of a list, with the mouse state at the start in
    ///     the list's coordinates.
    /// </summary>
    public class DragStartEventArgs : MouseEventArgs {

        public DragStartEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
            : base(button, clicks, x, y, delta) {
        }
    }
}
