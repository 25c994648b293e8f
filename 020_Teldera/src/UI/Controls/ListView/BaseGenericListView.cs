using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Teldera.Utility;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Scrollable list view over <see cref="DataSource"/>: only the rows that fit the view are
    /// created (by the row collection) and they show the items from the scroll position on.
    /// A click selects a row's item (Ctrl adds or removes it); the selection is
    /// <see cref="SelectedItems"/>. A data source that is an <see cref="IBindingList"/> is
    /// followed as it changes.
    /// </summary>
    public abstract class BaseGenericListView<TItem, TRow> : UserControl
        where TRow : BaseListViewRow<TItem>
    {
        private readonly BaseListViewRowCollection<TItem, TRow> _rowCollection;
        private readonly ObservableCollection<TItem> _selectedItems = new ObservableCollection<TItem>();
        private readonly VScrollBar _scrollBar = new VScrollBar();
        private readonly Panel _rowPanel = new Panel();
        private IList<TItem> _dataSource = new List<TItem>();

        protected BaseGenericListView(BaseListViewRowCollection<TItem, TRow> rowCollection)
        {
            if (rowCollection == null)
            {
                throw new ArgumentNullException("rowCollection");
            }
            _rowCollection = rowCollection;

            _scrollBar.Dock = DockStyle.Right;
            _scrollBar.Visible = false;
            _scrollBar.ValueChanged += delegate { BindRows(); };
            _rowPanel.Dock = DockStyle.Fill;
            _rowPanel.Controls.Add(_rowCollection.DividerDragControl);
            Controls.Add(_rowPanel);
            Controls.Add(_scrollBar);
            BackColor = System.Drawing.SystemColors.Window;

            _rowCollection.RowCreated += HandleRowCreated;
            _rowCollection.RowDisposed += HandleRowDisposed;
            _selectedItems.CollectionChanged += delegate { BindRows(); };
        }

        public BaseListViewRowCollection<TItem, TRow> RowCollection
        {
            get { return _rowCollection; }
        }

        public ObservableCollection<TItem> SelectedItems
        {
            get { return _selectedItems; }
        }

        /// <summary>The items shown, in order.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IList<TItem> DataSource
        {
            get { return _dataSource; }
            set
            {
                IBindingList oldList = _dataSource as IBindingList;
                if (oldList != null)
                {
                    oldList.ListChanged -= HandleListChanged;
                }

                _dataSource = value ?? new List<TItem>();

                IBindingList newList = _dataSource as IBindingList;
                if (newList != null)
                {
                    newList.ListChanged += HandleListChanged;
                }

                _scrollBar.Value = 0;
                LayoutRows();
            }
        }

        /// <summary>Index of the first item shown.</summary>
        public int FirstVisibleIndex
        {
            get { return _scrollBar.Visible ? _scrollBar.Value : 0; }
        }

        /// <summary>Scrolls three rows per wheel notch; used for wheel events received elsewhere.</summary>
        public void HandleMouseWheelEvent(MouseEventArgs e)
        {
            if (!_scrollBar.Visible)
            {
                return;
            }

            int maxValue = Math.Max(0, _scrollBar.Maximum - _scrollBar.LargeChange + 1);
            int value = _scrollBar.Value - Math.Sign(e.Delta) * 3;
            _scrollBar.Value = Math.Max(0, Math.Min(maxValue, value));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            HandleMouseWheelEvent(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutRows();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IBindingList list = _dataSource as IBindingList;
                if (list != null)
                {
                    list.ListChanged -= HandleListChanged;
                }
                _rowCollection.Count = 0;
            }
            base.Dispose(disposing);
        }

        /// <summary>Sets the number of rows and the scroll range for the current size and items.</summary>
        private void LayoutRows()
        {
            int rowHeight = Math.Max(1, _rowCollection.RowHeight);
            int fitting = Math.Max(0, ClientSize.Height / rowHeight);
            bool scroll = _dataSource.Count > fitting;

            _scrollBar.Visible = scroll;
            if (scroll)
            {
                _scrollBar.Minimum = 0;
                _scrollBar.LargeChange = Math.Max(1, fitting);
                _scrollBar.SmallChange = 1;
                _scrollBar.Maximum = _dataSource.Count - 1;
                int maxValue = Math.Max(0, _dataSource.Count - fitting);
                if (_scrollBar.Value > maxValue)
                {
                    _scrollBar.Value = maxValue;
                }
            }

            _rowCollection.RowWidth = Math.Max(0, ClientSize.Width - (scroll ? _scrollBar.Width : 0));
            _rowCollection.Count = Math.Min(_dataSource.Count, fitting + (scroll ? 0 : 1));
            BindRows();
        }

        /// <summary>Gives each row its item and selection state.</summary>
        private void BindRows()
        {
            int first = FirstVisibleIndex;
            for (int i = 0; i < _rowCollection.Count; i++)
            {
                TRow row = _rowCollection[i];
                int index = first + i;
                if (index < _dataSource.Count)
                {
                    TItem item = _dataSource[index];
                    row.Item = item;
                    row.IsSelected = _selectedItems.Contains(item);
                    row.RowControl.Visible = true;
                }
                else
                {
                    row.RowControl.Visible = false;
                }
            }
        }

        private void HandleRowCreated(object sender, ListViewRowEventArgs<TRow> e)
        {
            TRow row = e.Row;
            int index = _rowCollection.Count - 1;
            row.RowControl.Top = index * _rowCollection.RowHeight;
            row.RowControl.Left = 0;
            row.RowControl.MouseWheel += delegate(object s, MouseEventArgs args) { HandleMouseWheelEvent(args); };
            row.SelectClick += HandleRowSelectClick;
            _rowPanel.Controls.Add(row.RowControl);
        }

        private void HandleRowDisposed(object sender, ListViewRowEventArgs<TRow> e)
        {
            e.Row.SelectClick -= HandleRowSelectClick;
            _rowPanel.Controls.Remove(e.Row.RowControl);
        }

        private void HandleRowSelectClick(object sender, EventArgs e)
        {
            TItem item = ((TRow)sender).Item;
            if ((ModifierKeys & Keys.Control) != 0)
            {
                if (!_selectedItems.Remove(item))
                {
                    _selectedItems.Add(item);
                }
            }
            else
            {
                // The item replaces the selection in one change.
                _selectedItems.Collection = new LinkedList<TItem>(new[] { item });
            }
        }

        private void HandleListChanged(object sender, ListChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)LayoutRows);
                return;
            }
            LayoutRows();
        }
    }
}
