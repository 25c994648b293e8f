/*
 * Builds one row of a row-based list view as a single container of lightweight controls: one
 * control per column, picked by column type, with a divider strip between neighbouring columns.
 * LayoutColumns places them left to right from pixel widths and keeps a copy, so the container's
 * Resize can redo the layout at the new height. On mouse down, a press on a divider starts divider
 * handling; a press anywhere else starts drag detection for the row. That choice decides where the
 * following moves and the release go.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// A list view row drawn with lightweight controls on one container: a control per column
    /// (image columns get a <see cref="LightweightImageControl"/>, rich label columns a
    /// <see cref="LightweightRichLabel"/>, divider columns an empty strip) and a divider
    /// between each pair of columns.
    /// </summary>
    public abstract class BaseLightweightListViewRow<TItem> : BaseListViewRow<TItem>
    {
        private readonly LightweightControlContainer _rowControl;
        /// <summary>
        /// Columns and dividers are also added to the container alternately (column 0, divider 0,
        /// column 1, ...). These lists keep them apart so layout and hit testing can index them by
        /// column.
        /// </summary>
        private readonly List<BaseLightweightControl> _columnControls = new List<BaseLightweightControl>();
        private readonly List<BaseLightweightControl> _dividers = new List<BaseLightweightControl>();
        /// <summary>
        /// Starts empty, so every column is laid out at width 0 until LayoutColumns is first
        /// called.
        /// </summary>
        private int[] _columnWidths = new int[0];

        // divider being dragged (-1: none) and the mouse-down point used to detect a drag start
        private int _dividerColumn = -1;
        private Point _mouseDownPoint;
        /// <summary>
        /// True only from a press away from any divider with a button held until a drag starts or
        /// the button is released.
        /// </summary>
        private bool _dragPossible;

        protected BaseLightweightListViewRow(int index, ToolTip toolTip, IList<ListViewColumn> columns)
        {
            Index = index;
            _rowControl = new LightweightControlContainer(toolTip);

            for (int i = 0; i < columns.Count; i++)
            {
                BaseLightweightControl control;
                switch (columns[i].Type)
                {
                    case ListViewColumnType.Image:
                        control = new LightweightImageControl();
                        break;
                    case ListViewColumnType.RichLabel:
                        control = new LightweightRichLabel();
                        break;
                    default:
                        control = new Strip();
                        break;
                }
                _columnControls.Add(control);
                _rowControl.LightweightControls.Add(control);

                // A row with n columns gets n-1 dividers, so divider i sits right of column i.
                if (i + 1 < columns.Count)
                {
                    Strip divider = new Strip { Cursor = Cursors.VSplit };
                    _dividers.Add(divider);
                    _rowControl.LightweightControls.Add(divider);
                }
            }

            // Reuses the last widths, so a height change reshapes the cells without the owner
            // passing widths again.
            _rowControl.Resize += delegate { LayoutColumns(_columnWidths); };
            _rowControl.MouseDown += RowControlMouseDown;
            _rowControl.MouseMove += RowControlMouseMove;
            _rowControl.MouseUp += RowControlMouseUp;
        }

        /// <summary>Position of the row in its collection.</summary>
        public int Index { get; private set; }

        public override Control RowControl
        {
            get { return _rowControl; }
        }

        public IList<BaseLightweightControl> ColumnControls
        {
            get { return _columnControls.AsReadOnly(); }
        }

        public IList<BaseLightweightControl> Dividers
        {
            get { return _dividers.AsReadOnly(); }
        }

        public override void LayoutColumns(int[] columnWidths)
        {
            // Copied so that later changes to the caller's array don't reach the Resize relayout.
            // Columns beyond the array get width 0. Example: widths {100, 50} put column 0 at x 0,
            // divider 0 at x 100, and column 1 at 100 + DIVIDER_WIDTH.
            _columnWidths = (int[])columnWidths.Clone();
            int left = 0;
            int height = _rowControl.Height;

            for (int i = 0; i < _columnControls.Count; i++)
            {
                int width = i < _columnWidths.Length ? _columnWidths[i] : 0;
                _columnControls[i].Bounds = new Rectangle(left, 0, width, height);
                left += width;

                if (i < _dividers.Count)
                {
                    _dividers[i].Bounds = new Rectangle(left, 0, BaseListViewRowCollection<TItem, BaseListViewRow<TItem>>.DIVIDER_WIDTH, height);
                    left += BaseListViewRowCollection<TItem, BaseListViewRow<TItem>>.DIVIDER_WIDTH;
                }
            }
            _rowControl.Invalidate();
        }

        /// <summary>
        /// Returns the index of the first divider whose bounds contain the point, or -1. A divider
        /// whose Cursor was set to null through Dividers is not hit.
        /// </summary>
        private int FindDivider(Point point)
        {
            for (int i = 0; i < _dividers.Count; i++)
            {
                if (_dividers[i].Cursor != null && _dividers[i].Bounds.Contains(point))
                {
                    return i;
                }
            }
            return -1;
        }

        private void RowControlMouseDown(object sender, MouseEventArgs e)
        {
            _dividerColumn = FindDivider(e.Location);
            if (_dividerColumn != -1)
            {
                OnDividerMouseDown(new DividerMouseEventArgs(e, _dividerColumn));
            }
            else
            {
                _mouseDownPoint = e.Location;
                _dragPossible = e.Button != MouseButtons.None;
            }
        }

        private void RowControlMouseMove(object sender, MouseEventArgs e)
        {
            if (_dividerColumn != -1)
            {
                OnDividerMouseMove(new DividerMouseEventArgs(e, _dividerColumn));
            }
            else if (_dragPossible && e.Button != MouseButtons.None)
            {
                // A drag starts when the pointer moves more than half the system drag size from
                // the press point on either axis. With a 4x4 drag size, a 3-pixel move starts it
                // and a 2-pixel move does not.
                Size dragSize = SystemInformation.DragSize;
                if (Math.Abs(e.X - _mouseDownPoint.X) > dragSize.Width / 2 || Math.Abs(e.Y - _mouseDownPoint.Y) > dragSize.Height / 2)
                {
                    // Cleared first, so a drag starts once per press.
                    _dragPossible = false;
                    OnDragStart(e);
                }
            }
        }

        private void RowControlMouseUp(object sender, MouseEventArgs e)
        {
            _dragPossible = false;
            if (_dividerColumn != -1)
            {
                // Reset before the event is raised, so the handler already sees no divider in
                // progress.
                int column = _dividerColumn;
                _dividerColumn = -1;
                OnDividerMouseUp(new DividerMouseEventArgs(e, column));
            }
        }

        /// <summary>An empty strip in the row's colour (divider columns and dividers).</summary>
        private class Strip : BaseLightweightControl
        {
        }
    }
}
