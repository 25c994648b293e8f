// Stands in for the Windows shell's drop-target helper (IDropTargetHelper, a shell COM object that
// draws the dragged items' image and a description over the drop target). The shell object exists
// only on Windows: this helper keeps track of the drag over a target and draws nothing.
namespace Teldera.UI.DragDrop
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Tells the shell about a drag over a drop target: entering, moving, leaving and dropping.
    /// </summary>
    public static class DropTargetHelper
    {
        private static Control currentTarget;

        /// <summary>
        /// The control the drag is over, or null when no drag is over a target.
        /// </summary>
        public static Control CurrentTarget
        {
            get { return currentTarget; }
        }

        public static void DragEnter(Control target, IDataObject data, Point cursorOffset, DragDropEffects effect)
        {
            currentTarget = target;
        }

        public static void DragEnter(Control target, IDataObject data, Point cursorOffset, DragDropEffects effect, string message, string subMessage)
        {
            currentTarget = target;
        }

        public static void DragOver(Point cursorOffset, DragDropEffects effect)
        {
        }

        public static void DragLeave(Control target)
        {
            currentTarget = null;
        }

        public static void Drop(IDataObject data, Point cursorOffset, DragDropEffects effect)
        {
            currentTarget = null;
        }
    }
}
