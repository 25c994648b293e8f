/*
 * Watches a control's mouse events and raises MouseDragStart once per left-button press, when the
 * pointer leaves a box the size of the system drag size centred on the press point. Dispose
 * detaches the handlers and leaves the control itself alone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Raises <see cref="MouseDragStart"/> when the mouse moves past the system drag distance
    /// with the left button held down on the observed control.
    /// </summary>
    public class MouseDragObserver : IDisposable
    {
        private readonly Control _control;
        /// <summary>
        /// Rectangle.Empty means no press is being tracked.
        /// </summary>
        private Rectangle _dragBox = Rectangle.Empty;

        public MouseDragObserver(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            _control = control;
            _control.MouseDown += HandleMouseDown;
            _control.MouseMove += HandleMouseMove;
            _control.MouseUp += HandleMouseUp;
        }

        public event EventHandler<MouseEventArgs> MouseDragStart;

        public void Dispose()
        {
            _control.MouseDown -= HandleMouseDown;
            _control.MouseMove -= HandleMouseMove;
            _control.MouseUp -= HandleMouseUp;
        }

        private void HandleMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Size size = SystemInformation.DragSize;
                // Example: with a 4x4 drag size, a press at (10, 10) gives a 4x4 box at (8, 8), so
                // a move to (12, 10) leaves it.
                _dragBox = new Rectangle(e.X - size.Width / 2, e.Y - size.Height / 2, size.Width, size.Height);
            }
        }

        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != 0 && _dragBox != Rectangle.Empty && !_dragBox.Contains(e.Location))
            {
                // Cleared before the event is raised, so later moves in the same press don't raise
                // it again.
                _dragBox = Rectangle.Empty;
                if (MouseDragStart != null)
                {
                    MouseDragStart(_control, e);
                }
            }
        }

        private void HandleMouseUp(object sender, MouseEventArgs e)
        {
            _dragBox = Rectangle.Empty;
        }
    }
}
