namespace Teldera.Utility.UI {
    using System.Windows.Forms;

    /// <summary>
    /// Raised by a list view when items are dragged out of it: the handlers fill in the data to
    /// drag and the effects allowed.
    /// </summary>
    public class DragStartEventArgs : MouseEventArgs {
        public DragStartEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
            : base(button, clicks, x, y, delta) {
            AllowedEffects = DragDropEffects.None;
        }

        public IDataObject DataObject { get; set; }

        public DragDropEffects AllowedEffects { get; set; }
    }
}
