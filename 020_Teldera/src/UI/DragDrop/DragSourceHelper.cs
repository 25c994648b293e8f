using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.DragDrop
{
    /// <summary>
    /// Starts a drag out of a control. The drag image and its cursor offset are accepted for the
    /// callers' sake; the drag itself is the control's own DoDragDrop.
    /// </summary>
    public static class DragSourceHelper
    {
        public static DragDropEffects DoDragDrop(Control source, Image dragImage, Point cursorOffset, DragDropEffects allowedEffects, IDataObject data)
        {
            return source.DoDragDrop(data, allowedEffects);
        }
    }
}
