using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// A control without a window of its own, drawn by and on its parent control.
    /// </summary>
    public interface ILightweightControl
    {
        Control Parent { get; set; }

        /// <summary>Bounds in the parent's coordinates.</summary>
        Rectangle Bounds { get; }

        Cursor Cursor { get; }

        string ToolTipText { get; }

        Color BackColor { get; set; }
    }
}
