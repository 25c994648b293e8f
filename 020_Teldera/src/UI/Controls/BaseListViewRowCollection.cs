namespace Teldera.UI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Collections;

    using Teldera.Utility;

    using Wintellect.PowerCollections;

    /// <summary>
    /// Defines a base class for row based list views.
    /// </summary>
    /// <typeparam name="TItem">The type of items associated with the rows.</typeparam>
    /// <typeparam name="TRow">The type of rows a specific generated collection can hold.</typeparam>
    public abstract class BaseListViewRowCollection<TItem, TRow> : IListViewRowCollection<TItem>, IEnumerable<TRow>
        where TRow : BaseListViewRow<TItem>
    {
        /// <summary>
        /// The width in pixels of a divider.
        /// </summary>
        public const int DIVIDER_WIDTH = 3;

        /// <summary>
        /// Rows are kept in index order. Each row was created with its position as index, and only
        /// the last row is ever removed.
        /// </summary>
        private readonly IList<TRow> _rows = new List<TRow>();

        private int _rowWidth;
        private int _rowHeight;

        private bool _columnsResizable;
        private IList<ListViewColumn> _columns;
        /// <summary>
        /// One entry per column, recreated with zeros whenever Columns is set. Rows and the
        /// registered header take their layout from it.
        /// </summary>
        private int[] _columnWidths;

        private IList<Control> _registeredColumnControls;
        private IList<Control> _registeredDividerControls;

        private ToolTip _toolTip = new ToolTip() {ShowAlways = true};
        /// <summary>
        /// Vertical line shown while a divider is dragged. The caller must add it to a parent
        /// before a drag starts, because the mouse-down handler sizes and positions it from Parent.
        /// </summary>
        private Control _dividerDragControl = new Label() {BackColor = Color.Black, Width = 1, Visible = false};

        // capture position of the initial mouse down event
        private int _dragStartX;
        /// <summary>
        /// Limits, in the dragged control's coordinates, that keep the dragged column and every
        /// column right of it at least 50 pixels wide.
        /// </summary>
        private int _minDraggableX;
        private int _maxDraggableX;

        /// <summary>
        /// Occurs after a new row has been created.
        /// </summary>
        public event EventHandler<ListViewRowEventArgs<TRow>> RowCreated;

        /// <summary>
        /// Occurs after a row was disposed
        /// </summary>
        public event EventHandler<ListViewRowEventArgs<TRow>> RowDisposed;

        /// <summary>
        /// Occurs after the columns were resized.
        /// </summary>
        public event EventHandler ColumnsResized;

        /// <summary>
        /// Gets or sets the columns of the list view.
        /// </summary>
        /// <value>The columns.</value>
        public IList<ListViewColumn> Columns
        {
            get
            {
                // The list is read-only but the column objects are shared, and ResizeColumn
                // overwrites their Width with pixel widths.
                return Algorithms.ReadOnly(_columns);
            }

            set
            {
                ArgumentValidator.ValidateList(value, "value");
                // Copies the list so later changes to the caller's list are not seen. The column
                // objects themselves are not copied.
                _columns = new List<ListViewColumn>(value);
                _columnWidths = new int[_columns.Count];

                // Only the widths are recomputed here. Set ColumnsResizable first, since it picks
                // the layout mode.
                LayoutColumns();
            }
        }

        /// <summary>
        /// Gets the column widths.
        /// </summary>
        /// <value>The column widths.</value>
        public int[] ColumnWidths
        {
            get
            {
                return _columnWidths.Clone() as int[];
            }
        }

        /// <summary>
        /// Gets or sets the number of rows.
        /// </summary>
        /// <value>The row count.</value>
        public int Count
        {
            get
            {
                return _rows.Count;
            }

            set
            {
                // Zero removes all rows; a negative count is rejected.
                ArgumentValidator.ValidateNonNegative(value, "value");

                // adding rows if necessary
                while (_rows.Count < value)
                {
                    // create row, store it and fire event
                    TRow row = CreateInternalRow(_rows.Count);
                    // The row is stored before RowCreated fires, so handlers already see it in
                    // Count and through the indexer.
                    _rows.Add(row);
                    OnRowCreated(new ListViewRowEventArgs<TRow>(row));
                }

                // removing rows if necessary
                while (_rows.Count > value)
                {
                    // trigger event, remove row and release memory
                    OnRowDisposed(new ListViewRowEventArgs<TRow>(_rows[_rows.Count - 1]));
                    // RowDisposed fires while the row is still in the list and not yet disposed.
                    // DropInternalRow reads the row by index, so it must run before RemoveAt.
                    DropInternalRow(_rows.Count - 1);
                    _rows.RemoveAt(_rows.Count - 1);
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the row width.
        /// </summary>
        /// <value>The width of the row.</value>
        public int RowWidth
        {
            get
            {
                return _rowWidth;
            }

            set
            {
                ArgumentValidator.ValidateNonNegative(value, "value");

                // An unchanged width skips relaying out every row and the header.
                if (_rowWidth != value)
                {
                    _rowWidth = value;

                    // update existing rows
                    for (int i = 0; i < _rows.Count; i++)
                    {
                        TRow listViewRow = _rows[i];
                        // Rows created later get the width in CreateInternalRow.
                        listViewRow.RowControl.Width = _rowWidth;
                    }

                    // Widths must be recomputed before they are pushed to the header and rows.
                    LayoutColumns();
                    RelayOutRegisteredHeader();
                }
            }
        }

        /// <summary>
        /// Gets or sets the height of the row.
        /// </summary>
        /// <value>The height of the row.</value>
        public int RowHeight
        {
            get
            {
                return _rowHeight;
            }

            set
            {
                ArgumentValidator.ValidateNonNegative(value, "value");

                // Only rows created afterwards get this height; existing rows keep theirs.
                _rowHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the columns are resizable.
        /// </summary>
        /// <value><c>true</c> if columns are resizable; otherwise, <c>false</c>.</value>
        public bool ColumnsResizable
        {
            get
            {
                return _columnsResizable;
            }

            set
            {
                // Read at the next column layout, by RegisterHeader when it wires the dividers,
                // and at each divider mouse-down. Dividers already registered keep their current
                // hooks.
                _columnsResizable = value;
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>The tool tip.</value>
        public ToolTip ToolTip
        {
            get
            {
                return _toolTip;
            }
        }

        /// <summary>
        /// Gets the divider drag control.
        /// </summary>
        /// <value>The divider drag control.</value>
        public Control DividerDragControl
        {
            get
            {
                return _dividerDragControl;
            }
        }

        /// <summary>
        /// Implements <see cref="IListViewRowCollection{TItem}"/>.
        /// </summary>
        IListViewRow<TItem> IListViewRowCollection<TItem>.this[int index]
        {
            get
            {
                return _rows[index];
            }
        }

        /// <summary>
        /// Gets the specified row.
        /// </summary>
        /// <value>The row.</value>
        public TRow this[int index]
        {
            get
            {
                return _rows[index];
            }
        }

        /// <summary>
        /// Registers a header.
        /// </summary>
        /// <param name="columnControls">The column controls.</param>
        /// <param name="dividers">The dividers.</param>
        public void RegisterHeader(IList<Control> columnControls, IList<Control> dividers)
        {
            // Columns must be set first. At least one control per column and one divider between
            // each pair of columns are needed; 4 columns need 4 controls and 3 dividers.
            if (ArgumentValidator.ValidateList(columnControls, "columnControls") < _columns.Count)
            {
                throw new ArgumentException(string.Format("The number of specified columns must be at least {0}.", _columns.Count), "columnControls");
            }

            if (ArgumentValidator.ValidateList(dividers, "dividers") + 1 < _columns.Count)
            {
                throw new ArgumentException(string.Format("The number of specified dividers must be at least {0}.", _columns.Count - 1), "dividers");
            }

            // revert any existing column registrations
            DeregisterHeader();

            for (int i = 0; i < dividers.Count; i++)
            {
                Control divider = dividers[i];

                divider.Width = DIVIDER_WIDTH;

                if (_columnsResizable)
                {
                    divider.Cursor = Cursors.VSplit;
                    // The divider's index is the column to its left. The MouseEventArgs handlers
                    // read it back as an int to know which column is resized.
                    divider.Tag = i;
                    divider.MouseDown += new MouseEventHandler(HandleDividerMouseDown);
                    divider.MouseUp += new MouseEventHandler(HandleDividerMouseUp);
                    divider.MouseMove += new MouseEventHandler(HandleDividerMouseMove);
                }
            }

            // store column controls and dividers
            _registeredColumnControls = new List<Control>(columnControls).AsReadOnly();
            _registeredDividerControls = new List<Control>(dividers).AsReadOnly();

            LayoutRegisteredHeader();
        }

        /// <summary>
        /// Deregisters a previously registered header.
        /// </summary>
        public void DeregisterHeader()
        {
            if (_registeredColumnControls != null)
            {
                foreach (Control divider in _registeredDividerControls)
                {
                    // A new delegate for the same method and target removes the one added earlier,
                    // and removing one never added, as when columns weren't resizable, does
                    // nothing. Width, cursor and tag stay as set.
                    divider.MouseDown -= new MouseEventHandler(HandleDividerMouseDown);
                    divider.MouseUp -= new MouseEventHandler(HandleDividerMouseUp);
                    divider.MouseMove -= new MouseEventHandler(HandleDividerMouseMove);
                }

                _registeredDividerControls = null;
                _registeredColumnControls = null;
            }
        }

        /// <summary>
        /// Called when a new row was created. Fires <see cref="RowCreated"/>.
        /// </summary>
        /// <param name="e">The <see cref="ListViewRowEventArgs"/> instance containing the event data.</param>
        protected virtual void OnRowCreated(ListViewRowEventArgs<TRow> e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (RowCreated != null)
            {
                RowCreated(this, e);
            }
        }

        /// <summary>
        /// Called when a row was disposed. Fires <see cref="RowDisposed"/>.
        /// </summary>
        /// <param name="e">The <see cref="ListViewRowEventArgs"/> instance containing the event data.</param>
        protected virtual void OnRowDisposed(ListViewRowEventArgs<TRow> e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (RowDisposed != null)
            {
                RowDisposed(this, e);
            }
        }

        /// <summary>
        /// Called when the columns were resized. Fires <see cref="ColumnsResized"/>.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnColumnsResized(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (ColumnsResized != null)
            {
                ColumnsResized(this, e);
            }
        }

        /// <summary>
        /// Fills _columnWidths. Resizable columns share the row width in proportion to their Width
        /// values; otherwise Width is in pixels and -1 marks the column that takes what is left.
        /// </summary>
        private void LayoutColumns()
        {
            if (_columnsResizable)
            {
                // calculate available width
                int availableWidth = _rowWidth;

                if (_columns.Count > 0)
                {
                    // Dividers sit only between columns: a 400-pixel row with 3 columns leaves 400
                    // - 2 * 3 = 394 pixels.
                    availableWidth -= (_columns.Count - 1) * DIVIDER_WIDTH;
                }

                // layout columns on available width relative to width proportions
                LayoutColumns(availableWidth, 0);
            }
            else
            {
                int availableWidth = _rowWidth;
                int auxIndex = -1;

                // layout columns using specified widths
                for (int i = 0; i < _columns.Count && availableWidth > 0; i++)
                {
                    // save the index of an auxiliary column
                    if (_columns[i].Width == -1)
                    {
                        auxIndex = i;
                    }
                    else
                    {
                        _columnWidths[i] = Math.Min(_columns[i].Width, availableWidth);
                        availableWidth -= _columnWidths[i];
                        // The divider takes at most what is left, so the remaining width never
                        // drops below zero.
                        availableWidth -= Math.Min(DIVIDER_WIDTH, availableWidth);
                    }
                }

                // size aux column to the remaining width
                if (auxIndex != -1)
                {
                    _columnWidths[auxIndex] = availableWidth;
                }
            }
        }

        /// <summary>
        /// Shares availableWidth among the columns from startColumnIndex on, in proportion to their
        /// Width values. If those values sum to zero, the division throws.
        /// </summary>
        private void LayoutColumns(int availableWidth, int startColumnIndex)
        {
            int relativeWidthSum = 0;

            // sum up all the column widths
            for (int i = startColumnIndex; i < _columns.Count; i++)
            {
                relativeWidthSum += _columns[i].Width;
            }

            int prevColumnSum = 0;
            int columnSum = 0;

            for (int i = startColumnIndex; i < _columns.Count; i++)
            {
                columnSum += _columns[i].Width;

                // calculate the width of the current column relative to the widths of the entire grid
                _columnWidths[i] = Math.Max(50, (int) columnSum*availableWidth/relativeWidthSum - prevColumnSum);

                prevColumnSum += _columnWidths[i];

                // make sure we have at least 50px for each column
                int remainingSpace = (_columns.Count - i - 1)*50;

                // Shrinks this column so every later column can still get 50 pixels. In a row
                // narrower than 50 per column this takes earlier columns below 50.
                if (prevColumnSum + remainingSpace > availableWidth)
                {
                    int diff = prevColumnSum + remainingSpace - availableWidth;

                    _columnWidths[i] -= diff;
                    prevColumnSum -= diff;
                }
            }
        }

        private TRow CreateInternalRow(int index)
        {
            // add hooks for divider mouse events
            TRow listViewRow = CreateRow(index, Columns);
            listViewRow.DividerMouseDown += HandleDividerMouseDown;
            listViewRow.DividerMouseUp += HandleDividerMouseUp;
            listViewRow.DividerMouseMove += HandleDividerMouseMove;

            listViewRow.RowControl.Size = new Size(_rowWidth, _rowHeight);

            // New rows take the current widths; later changes reach them through
            // RelayOutRegisteredHeader.
            listViewRow.LayoutColumns(_columnWidths);
            return listViewRow;
        }

        private void DropInternalRow(int index)
        {
            // remove mouse event hooks
            _rows[index].DividerMouseDown -= HandleDividerMouseDown;
            _rows[index].DividerMouseUp -= HandleDividerMouseUp;
            _rows[index].DividerMouseMove -= HandleDividerMouseMove;

            DisposeRow(_rows[index]);
        }

        /// <summary>
        /// Creates a row with the specified index and columns.
        /// </summary>
        /// <param name="index">The index of the row.</param>
        /// <param name="columns">The list of columns.</param>
        /// <returns>The created row.</returns>
        protected abstract TRow CreateRow(int index, IList<ListViewColumn> columns);

        /// <summary>
        /// Disposes the specified row.
        /// </summary>
        /// <param name="row">The row.</param>
        protected abstract void DisposeRow(TRow row);

        /// <summary>
        /// This also lays out every row, whether or not a header is registered.
        /// </summary>
        private void RelayOutRegisteredHeader()
        {
            if (_registeredColumnControls != null)
            {
                LayoutRegisteredHeader();
            }

            foreach (TRow row in _rows)
            {
                row.LayoutColumns(_columnWidths);
            }
        }

        private void LayoutRegisteredHeader()
        {
            // Places column, divider, column and so on from left to right: widths 98, 99, 197 put
            // columns at 0, 101 and 203 and dividers at 98 and 200. Only Left and Width are set.
            int curLeft = 0;

            for (int i = 0; i < _columns.Count; i++)
            {
                _registeredColumnControls[i].Left = curLeft;
                _registeredColumnControls[i].Width = _columnWidths[i];
                curLeft += _columnWidths[i];

                if (i + 1 < _columns.Count)
                {
                    _registeredDividerControls[i].Left = curLeft;
                    curLeft += DIVIDER_WIDTH;
                }
            }
        }

        private void ResizeColumn(int column, int change)
        {
            // Space left for the columns right of the divider once the dragged column grows by
            // change. It is re-shared by their Width values, then all widths are written back so
            // later proportional layouts keep the user's sizes. Example: weights 1, 1, 2, widths
            // 98, 99, 197, change 20 on column 0: 296 - 20 = 276 splits into 92 and 184, and
            // column 0 becomes 118.
            int sum = -change;

            for (int i = column + 1; i < _columns.Count; i++)
            {
                sum += _columnWidths[i];
            }

            LayoutColumns(sum, column + 1);

            _columnWidths[column] += change;

            for (int i = 0; i < _columns.Count; i++)
            {
                _columns[i].Width = _columnWidths[i];
            }
        }

        private void HandleDividerMouseDown(object sender, DividerMouseEventArgs e)
        {
            if (_columnsResizable && e.Button == MouseButtons.Left)
            {
                // The drag is measured in the divider's own coordinates; the line is placed in its
                // parent's coordinates, converted through screen coordinates.
                _dragStartX = e.X;

                // position the right border on the current cursor position
                Control control = (Control) sender;
                _dividerDragControl.Left = _dividerDragControl.Parent.PointToClient(control.PointToScreen(new Point(e.X, 0))).X;
                _dividerDragControl.Height = _dividerDragControl.Parent.Height;
                _dividerDragControl.Visible = true;
                _dividerDragControl.BringToFront();

                int right = 0;

                // calculate border resize region
                for (int i = e.Column + 1; i < _columns.Count; i++)
                {
                    // Each column right of the divider can give up its width above 50; the dragged
                    // column can give up its own width above 50 on the left.
                    right += _columnWidths[i] - 50;
                }

                _minDraggableX = e.X - (_columnWidths[e.Column] - 50);
                _maxDraggableX = e.X + right;
            }
            else
            {
                // -1 marks that no drag is in progress, so MouseUp and MouseMove do nothing.
                _dragStartX = -1;
            }
        }

        private void HandleDividerMouseUp(object sender, DividerMouseEventArgs e)
        {
            if (_dragStartX != -1)
            {
                // The end point is clamped by the same limits as the drag line.
                int change = GetDraggableMouseX(e.X) - _dragStartX;

                // hide drag control
                _dividerDragControl.Visible = false;

                _dragStartX = -1;

                // A click without movement changes nothing and raises no event.
                if (change != 0)
                {
                    ResizeColumn(e.Column, change);

                    RelayOutRegisteredHeader();

                    // fire event
                    OnColumnsResized(EventArgs.Empty);
                }
            }
        }

        private void HandleDividerMouseMove(object sender, DividerMouseEventArgs e)
        {
            // only draw "drag cursor" if we are resizing a column
            if (_dragStartX != -1)
            {
                Control control = (Control)sender;
                _dividerDragControl.Left = _dividerDragControl.Parent.PointToClient(control.PointToScreen(new Point(GetDraggableMouseX(e.X), 0))).X;
            }
        }

        private void HandleDividerMouseDown(object sender, MouseEventArgs e)
        {
            // Header dividers only. These handlers are attached only together with the int Tag set
            // in RegisterHeader.
            HandleDividerMouseDown(sender, new DividerMouseEventArgs(e, (int)((Control)sender).Tag));
        }

        private void HandleDividerMouseUp(object sender, MouseEventArgs e)
        {
            HandleDividerMouseUp(sender, new DividerMouseEventArgs(e, (int)((Control)sender).Tag));
        }

        private void HandleDividerMouseMove(object sender, MouseEventArgs e)
        {
            HandleDividerMouseMove(sender, new DividerMouseEventArgs(e, (int)((Control) sender).Tag));
        }

        private int GetDraggableMouseX(int x)
        {
            // When the minimum exceeds the maximum, the maximum wins.
            x = Math.Max(x, _minDraggableX);
            x = Math.Min(x, _maxDraggableX);

            return x;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the rows.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.Generic.IEnumerator`1" /> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<TRow> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
