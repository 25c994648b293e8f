/*
 * Base for the rows of a row-based list view: it stores each row's item, selection and highlight
 * state and relays mouse actions as events. Subclasses supply the control that draws the row and
 * lay out its columns. They raise the events through the protected On methods. Dispose also
 * disposes that control, once.
 */
using System;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Base of the rows held by a <see cref="BaseListViewRowCollection{TItem,TRow}"/>.
    /// </summary>
    public abstract class BaseListViewRow<TItem> : IListViewRow<TItem>, IDisposable
    {
        private TItem _item;
        private bool _isSelected;
        private bool _isHighlighted;

        public event EventHandler<DividerMouseEventArgs> DividerMouseDown;
        public event EventHandler<DividerMouseEventArgs> DividerMouseUp;
        public event EventHandler<DividerMouseEventArgs> DividerMouseMove;

        /// <summary>Occurs when the row is clicked in a way that selects it.</summary>
        public event EventHandler SelectClick;

        /// <summary>Occurs when the mouse is dragged out of the row with a button pressed.</summary>
        public event EventHandler<MouseEventArgs> DragStart;

        /// <summary>The control that shows the row.</summary>
        public abstract Control RowControl { get; }

        /// <summary>
        /// This is set to true before RowControl.Dispose runs. A second Dispose call, or one made
        /// again while the control is being disposed, therefore does nothing.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// The base only stores the value. The property is virtual, so a subclass override can also
        /// update RowControl.
        /// </summary>
        public virtual TItem Item
        {
            get { return _item; }
            set { _item = value; }
        }

        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; }
        }

        public virtual bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { _isHighlighted = value; }
        }

        /// <summary>Places the columns with the given widths.</summary>
        public abstract void LayoutColumns(int[] columnWidths);

        /// <summary>
        /// RowControl is an abstract property read here. A subclass must still return its control
        /// at this point, or the call fails.
        /// </summary>
        public virtual void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                RowControl.Dispose();
            }
        }

        /// <summary>
        /// SelectClick passes the row itself as sender, while the drag and divider events below
        /// pass RowControl.
        /// </summary>
        protected virtual void OnSelectClick(EventArgs e)
        {
            if (SelectClick != null)
            {
                SelectClick(this, e);
            }
        }

        /// <summary>
        /// Handlers receive RowControl as sender, so they can start a drag from the control under
        /// the mouse.
        /// </summary>
        protected virtual void OnDragStart(MouseEventArgs e)
        {
            if (DragStart != null)
            {
                DragStart(RowControl, e);
            }
        }

        /// <summary>
        /// Handlers receive RowControl as sender, as with DragStart. The argument's Column value
        /// identifies the divider.
        /// </summary>
        protected virtual void OnDividerMouseDown(DividerMouseEventArgs e)
        {
            if (DividerMouseDown != null)
            {
                DividerMouseDown(RowControl, e);
            }
        }

        protected virtual void OnDividerMouseUp(DividerMouseEventArgs e)
        {
            if (DividerMouseUp != null)
            {
                DividerMouseUp(RowControl, e);
            }
        }

        protected virtual void OnDividerMouseMove(DividerMouseEventArgs e)
        {
            if (DividerMouseMove != null)
            {
                DividerMouseMove(RowControl, e);
            }
        }
    }
}
