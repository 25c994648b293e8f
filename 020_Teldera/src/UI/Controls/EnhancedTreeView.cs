using System;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Tree view that raises <see cref="DragStart"/> when a node is dragged and can save and
    /// restore its scroll position (Y: index of the top visible node, X: unused).
    /// </summary>
    public class EnhancedTreeView : TreeView
    {
        /// <summary>Raised with the mouse position (client coordinates) when a node is dragged.</summary>
        public event EventHandler<MouseEventArgs> DragStart;

        public Point GetCurrentScrollPos()
        {
            int index = 0;
            for (TreeNode node = Nodes.Count > 0 ? Nodes[0] : null; node != null; node = node.NextVisibleNode)
            {
                if (node == TopNode)
                {
                    return new Point(0, index);
                }
                index++;
            }
            return Point.Empty;
        }

        public void SetScrollPos(Point position)
        {
            int index = 0;
            for (TreeNode node = Nodes.Count > 0 ? Nodes[0] : null; node != null; node = node.NextVisibleNode)
            {
                if (index++ == position.Y)
                {
                    TopNode = node;
                    return;
                }
            }
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);

            if (DragStart != null)
            {
                Point location = PointToClient(Control.MousePosition);
                DragStart(this, new MouseEventArgs(e.Button, 1, location.X, location.Y, 0));
            }
        }
    }
}
