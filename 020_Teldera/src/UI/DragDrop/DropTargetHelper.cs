/*
 * Shows a drag message as a tooltip beside the pointer while a drag is over one control. DragEnter
 * stores that control and the joined text in static fields shared by all callers, then places the
 * tip through DragOver. DragLeave and Drop clear both through Hide, and a new DragEnter hides any
 * earlier tip first.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.DragDrop
{
    /// <summary>
    /// Feedback while something is dragged over the sidebar: the message (and sub-message)
    /// given on entering a control is shown beside the pointer until the drag leaves or drops.
    /// </summary>
    public static class DropTargetHelper
    {
        private static readonly ToolTip toolTip = new ToolTip();
        private static Control target;
        private static string text;

        public static void DragEnter(Control control, IDataObject data, Point cursorPosition, DragDropEffects effect)
        {
            // Passing no message leaves the text null, so DragOver shows nothing.
            DragEnter(control, data, cursorPosition, effect, null, null);
        }

        /// <summary>cursorPosition is in screen coordinates, as in DragEventArgs.</summary>
        public static void DragEnter(Control control, IDataObject data, Point cursorPosition, DragDropEffects effect, string message, string subMessage)
        {
            Hide();
            target = control;
            text = string.IsNullOrEmpty(subMessage) ? message : message + "\n" + subMessage;
            DragOver(cursorPosition, effect);
        }

        public static void DragOver(Point cursorPosition, DragDropEffects effect)
        {
            if (target == null || target.IsDisposed || string.IsNullOrEmpty(text))
            {
                return;
            }

            // A None effect hides the tip but keeps the target and text, so a later allowed effect
            // shows it again.
            if (effect == DragDropEffects.None)
            {
                toolTip.Hide(target);
                return;
            }

            // The screen point becomes client coordinates; the tip sits 16 pixels right of and
            // below the pointer.
            Point client = target.PointToClient(cursorPosition);
            toolTip.Show(text, target, client.X + 16, client.Y + 16);
        }

        public static void DragLeave(Control control)
        {
            Hide();
        }

        public static void Drop(IDataObject data, Point cursorPosition, DragDropEffects effect)
        {
            Hide();
        }

        private static void Hide()
        {
            if (target != null && !target.IsDisposed)
            {
                toolTip.Hide(target);
            }
            target = null;
            text = null;
        }
    }
}
