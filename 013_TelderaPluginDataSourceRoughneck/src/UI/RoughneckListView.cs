/*
 * Shows rows in a list and turns each row's own events into list-level events. The constructor
 * hooks the row collection, so every row already in it and each row it creates later has its
 * double-click, drag-start and mouse enter/leave routed to the private handlers here. Disposed
 * rows are unhooked. Double-clicks surface as RowDoubleClick and drag starts as DragStart with a
 * translated position, while mouse enter/leave set a row's IsHighlighted as long as HighlightRow
 * is on.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.Utility;
using Teldera.Utility.UI;

namespace Teldera.Plugin.DataSource.Roughneck.UI
{
    /// <summary>
    /// The List View in RoughneckPageView
    /// </summary>
    public class RoughneckListView : BaseGenericListView<RoughneckViewItem, RoughneckViewRow>
    {
        public event EventHandler<DragStartEventArgs> DragStart;
        public event EventHandler RowDoubleClick;

        /// <summary>
        /// Backs HighlightRow. The mouse enter/leave handlers read it on every event, so a change
        /// takes effect at once without rehooking any row.
        /// </summary>
        bool _highlightRow = true;
        public RoughneckListView() : base(new RoughneckViewRowCollection())
        {
            // Hooks the collection passed to the base constructor, including any rows it already
            // holds; without this call no row event would reach this list.
            ManageHandlers(this.RowCollection, true);
        }

        #region Public

        /// <summary>
        /// Hides the base property behind the derived type; the cast yields the collection built in
        /// the constructor.
        /// </summary>
        public new RoughneckViewRowCollection RowCollection
        {
            get
            {
                return base.RowCollection as RoughneckViewRowCollection;
            }
        }

        /// <summary>
        /// Highlight row when mouse is over
        /// </summary>
        public bool HighlightRow
        {
            get 
            {
                return _highlightRow; 
            }

            set
            { 
                if(_highlightRow != value)
                {
                    _highlightRow = value;

                    // UnHighlight all rows
                    if (!_highlightRow)
                    {
                        // Clears rows left highlighted under the mouse. Turning the flag back on
                        // marks nothing until the next MouseEnter.
                        foreach (RoughneckViewRow row in RowCollection)
                        {
                            row.IsHighlighted = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region Protected

        /// <summary>
        /// Virtual so subclasses can act on drag starts before subscribers do; nothing is raised
        /// when no handler is attached.
        /// </summary>
        protected virtual void OnDragStart(DragStartEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (DragStart != null)
            {
                DragStart(this, e);
            }
        }

        protected virtual void OnRowDoubleClick(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (RowDoubleClick != null)
            {
                RowDoubleClick(this, e);
            }
        }
        #region Manage Event Handlers

        /// <summary>
        /// Adds or removes the collection-level handlers, then does the same for each row currently
        /// in it, so one call covers both existing rows and rows created later.
        /// </summary>
        protected virtual void ManageHandlers(RoughneckViewRowCollection rowCollection, bool attach)
        {
            if (attach)
            {
                rowCollection.RowCreated += new EventHandler<ListViewRowEventArgs<RoughneckViewRow>>(rowCollection_RowCreated);
                rowCollection.RowDisposed += new EventHandler<ListViewRowEventArgs<RoughneckViewRow>>(rowCollection_RowDisposed);
            }
            else
            {
                // Removing with a freshly built delegate works because delegates compare equal by
                // target and method.
                rowCollection.RowCreated -= new EventHandler<ListViewRowEventArgs<RoughneckViewRow>>(rowCollection_RowCreated);
                rowCollection.RowDisposed -= new EventHandler<ListViewRowEventArgs<RoughneckViewRow>>(rowCollection_RowDisposed);
            }

            for (int i = 0; i < rowCollection.Count; i++)
            {
                ManageHandlers(rowCollection[i], attach);
            }
        }

        protected virtual void ManageHandlers(RoughneckViewRow row, bool attach)
        {
            if (attach)
            {
                row.DoubleClick += new EventHandler(row_DoubleClick); ;
                row.DragStart += new EventHandler<MouseEventArgs>(row_DragStart);

                row.MouseEnter += new EventHandler(row_MouseEnter);
                row.MouseLeave +=new EventHandler(row_MouseLeave);
            }
            else
            {
                row.DoubleClick -= new EventHandler(row_DoubleClick); ;
                row.DragStart -= new EventHandler<MouseEventArgs>(row_DragStart);

                row.MouseEnter -= new EventHandler(row_MouseEnter);
                row.MouseLeave -= new EventHandler(row_MouseLeave);
            }
        }

        /// <summary>
        /// Wires rows created after construction, which the constructor's loop over existing rows
        /// never saw.
        /// </summary>
        void rowCollection_RowCreated(object sender, ListViewRowEventArgs<RoughneckViewRow> e)
        {
            this.ManageHandlers(e.Row, true);
        }

        void rowCollection_RowDisposed(object sender, ListViewRowEventArgs<RoughneckViewRow> e)
        {
            this.ManageHandlers(e.Row, false);
        }
        #endregion

        #endregion
        #region Private

        /// <summary>
        /// Fire OnDragStart event
        /// </summary>
        void row_DragStart(object sender, MouseEventArgs e)
        {
            // A drag start is reported only while at least one item is selected.
            if (this.SelectedItems.Count > 0)
            {
                Point point = e.Location;
                // Converts the row-relative mouse position to the row's parent coordinates: a
                // press at (5, 3) in a row located at (0, 40) yields (5, 43).
                point.Offset(((Control)sender).Location);

                DragStartEventArgs args = new DragStartEventArgs(e.Button, e.Clicks, point.X, point.Y, e.Delta);

                OnDragStart(args);
            }
        }

        void row_DoubleClick(object sender, EventArgs e)
        {
            OnRowDoubleClick(e);
        }

        void row_MouseEnter(object sender, EventArgs e)
        {
            RoughneckViewRow rwTarget = sender as RoughneckViewRow;
            if (_highlightRow)
            {
                rwTarget.IsHighlighted = true;
            }
        }

        void row_MouseLeave(object sender, EventArgs e)
        {
            RoughneckViewRow rwTarget = sender as RoughneckViewRow;

            if (_highlightRow)
            {
                rwTarget.IsHighlighted = false;
            }
        }
        #endregion
    }
}
