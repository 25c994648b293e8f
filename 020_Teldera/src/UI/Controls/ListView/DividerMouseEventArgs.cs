using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Mouse event on a column divider; Column is the index of the column left of it.
    /// </summary>
    public class DividerMouseEventArgs : MouseEventArgs
    {
        public DividerMouseEventArgs(MouseEventArgs e, int column)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            Column = column;
        }

        public int Column { get; private set; }
    }
}
