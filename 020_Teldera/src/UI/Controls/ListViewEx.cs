/*
 * Keeps a list of controls laid over details-view cells and moves each one onto its cell, using
 * the item's bounds and the widths of the columns before it. Placement reruns on resize, on a
 * column width change, on each paint and on each addition. A control whose row or column index is
 * out of range is hidden.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Details list view that can show a control inside a cell; the embedded controls follow
    /// the cells when the view is resized, scrolled or its columns change width.
    /// </summary>
    public class ListViewEx : ListView
    {
        private readonly List<EmbeddedControl> _embeddedControls = new List<EmbeddedControl>();

        public void AddEmbeddedControl(Control control, int column, int row)
        {
            _embeddedControls.Add(new EmbeddedControl { Control = control, Column = column, Row = row });
            // Clicking the embedded control selects the row it sits in, if that row still exists.
            control.Click += delegate
            {
                if (row < Items.Count)
                {
                    Items[row].Selected = true;
                }
            };
            Controls.Add(control);
            PlaceEmbeddedControls();
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            PlaceEmbeddedControls();
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            PlaceEmbeddedControls();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs before painting, so scrolled items carry their controls along in the same
            // paint.
            PlaceEmbeddedControls();
            base.OnPaint(e);
        }

        private void PlaceEmbeddedControls()
        {
            foreach (EmbeddedControl embedded in _embeddedControls)
            {
                if (embedded.Row >= Items.Count || embedded.Column >= Columns.Count)
                {
                    embedded.Control.Visible = false;
                    continue;
                }

                Rectangle bounds = Items[embedded.Row].Bounds;
                int left = bounds.Left;
                // Example: column widths {80, 60, 100} with Column 2 give a cell starting 140
                // pixels right of the item's left edge.
                for (int i = 0; i < embedded.Column; i++)
                {
                    left += Columns[i].Width;
                }
                Rectangle cell = new Rectangle(left, bounds.Top, Columns[embedded.Column].Width, bounds.Height);
                // Bounds is set only when it differs, so the call from OnPaint doesn't move the
                // control on every paint.
                if (embedded.Control.Bounds != cell)
                {
                    embedded.Control.Bounds = cell;
                }
                embedded.Control.Visible = true;
            }
        }

        private class EmbeddedControl
        {
            public Control Control;
            public int Column;
            public int Row;
        }
    }
}
