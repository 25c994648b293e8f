using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

using Teldera.Utility;


namespace Teldera.UI.Controls
{
    /// <summary>Represents a container of lightweight controls.</summary>
    public class LightweightControlContainer : Control
    {
        /// <summary>
        /// The observable collection is what callers edit; its CollectionChanged handler keeps the
        /// mirror list below and each child's Parent in step.
        /// </summary>
        private ObservableCollection<ILightweightControl> _lightweightControls = new ObservableCollection<ILightweightControl>();
        /// <summary>
        /// Mirror of the children used for hit-testing cursors and tooltips, and for detaching
        /// children on Clear.
        /// </summary>
        private ICollection<ILightweightControl> _listOfChildControls = new LinkedList<ILightweightControl>();


        private readonly ToolTip _toolTip;
        private Cursor _originalCursor;
        private bool   _settingCursor;


        /// <summary>Creates a new UI::Controls::LightweightControlContainer object.</summary>
        /// <param name="toolTip">The ToolTip that the child controls in this container will use.</param>
        public LightweightControlContainer(ToolTip toolTip)
        {
            _toolTip = toolTip;

            // A null ToolTip is allowed; no tooltips are then handled for the children.
            if (toolTip != null)
            {
                toolTip.Popup += new PopupEventHandler(toolTip_Popup);
                // A ToolTip only pops up for a control that has text registered, so this
                // placeholder must stay; the Popup handler then swaps in a child's text or
                // cancels.
                toolTip.SetToolTip(this, "Please do not remove this ToolTip!");
            }


            _lightweightControls.CollectionChanged += new EventHandler<CollectionChangedEventArgs<ILightweightControl>>
                (delegate(object sender, CollectionChangedEventArgs<ILightweightControl> e)
                {
                    switch (e.CollectionChangeType)
                    {
                        // Everything added to the collection is supposed to now be considered part of us.
                        case CollectionChangeType.ItemsAdded:

                            foreach (ILightweightControl control in e.ChangeItems)
                            {
                                control.Parent = this;

                                _listOfChildControls.Add(control);
                            }

                            break;


                        // If a control is removed from the collection, it can't be part of us anymore.
                        case CollectionChangeType.ItemsRemoved:

                            foreach (ILightweightControl control in e.ChangeItems)
                            {
                                control.Parent = null;

                                _listOfChildControls.Remove(control);
                            }

                            break;


                        case CollectionChangeType.CollectionCleared:

                            // Clear detaches every child listed in the mirror, not the items
                            // carried by the event.
                            foreach (ILightweightControl token in _listOfChildControls)
                                token.Parent = null;

                            _listOfChildControls.Clear();

                            break;
                    }
                });


            // Fallback cursor shown whenever no child under the pointer supplies one.
            _originalCursor = Cursor;


            // Setting the UserPaint flag causes the control to paint its own surface in the code, instead of by Windows. The 
            // AllPaintingInWmPaint causes the WM_ERASEBKGND message to be ignored and handles all the painting within the 
            // WM_PAINT message. This reduces flicker. The OptimizedDoubleBuffer is needed for performance when you do your 
            // own painting (which we do).

            SetStyle(ControlStyles.UserPaint,             true);
            SetStyle(ControlStyles.AllPaintingInWmPaint,  true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }


        /// <summary>Gets the collection of lightweight controls in this container.</summary>
        public ICollection<ILightweightControl> LightweightControls
        {
            get
            {
                return _lightweightControls;
            }
        }


        /// <summary>Raises the System.Windows.Forms.Control.CursorChanged event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnCursorChanged(EventArgs e)
        {
            base.OnCursorChanged(e);

            // Only cursor changes made from outside become the new fallback; changes made on
            // behalf of a child are flagged by _settingCursor.
            if (!_settingCursor)
                _originalCursor = Cursor;
        }


        /// <summary>Raises the System.Windows.Forms.Control.MouseMove event.</summary>
        /// <param name="e">A System.Windows.Forms.MouseEventArgs that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);


            bool haveSetACustomCursor = false;

            // The first child in insertion order that contains the point and has a cursor wins;
            // overlapping later children are ignored.
            foreach (ILightweightControl control in _listOfChildControls)
            {
                if (control.Bounds.Contains(e.X, e.Y) && (control.Cursor != null))
                    {
                    _settingCursor = true;
                        Cursor = control.Cursor;
                    _settingCursor = false;

                    haveSetACustomCursor = true;

                        break;
                    }
            }

            // This assignment runs with the flag clear, so OnCursorChanged just stores the same
            // fallback again.
            if (!haveSetACustomCursor)
                Cursor = _originalCursor;
        }


        // We can make the ToolTip display the proper ToolTip of our children
        // by cancelling the default ToolTip if we find a child to display it.
        private void toolTip_Popup(object sender, PopupEventArgs e)
        {
            // The popup fires for the container as a whole, so the pointer position decides which
            // child's text is shown.
            Point mousePosition = PointToClient(Control.MousePosition);

            // Outside the client area the popup is left as is; inside it is cancelled unless a
            // child with non-empty ToolTipText is under the pointer.
            if (((mousePosition.X >= 0) && (mousePosition.Y >= 0)) && ((mousePosition.X < Width) && (mousePosition.Y < Height)))
            {
                e.Cancel = true;
                foreach (ILightweightControl control in _listOfChildControls)
                {
                    if (control.Bounds.Contains(mousePosition) && !string.IsNullOrEmpty(control.ToolTipText))
                    {
                        // The ToolTip text is only reassigned when it differs from the current
                        // one.
                        if (_toolTip.GetToolTip(this) != control.ToolTipText)
                            _toolTip.SetToolTip(this, control.ToolTipText);

                        e.Cancel = false;
                        break;
                    }
                }
            }
        }


        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing"> true if managed resources should be disposed; otherwise, false.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected override void Dispose(bool disposing)
        {
            // The ToolTip is supplied by the caller and not disposed here; removing the handler
            // stops it from keeping this control referenced. Removal with a new delegate works
            // because delegates compare by target and method.
            if (!IsDisposed)
            {
                // We don't deal with the ToolTip so we should stop referencing it.
                if (_toolTip != null)
                    _toolTip.Popup -= new PopupEventHandler(toolTip_Popup);
            }

            base.Dispose(disposing);
        }
    }
}
