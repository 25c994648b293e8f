using System;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Base of the lightweight controls. A control hooks its parent's paint and mouse events
    /// and paints itself in the parent's coordinates at <see cref="Bounds"/>.
    /// </summary>
    public abstract class BaseLightweightControl : ILightweightControl
    {
        private Control _parent;
        private Rectangle _bounds;
        private string _text = string.Empty;
        private Font _font;
        private Color _foreColor = SystemColors.ControlText;
        private Color _backColor = SystemColors.Window;
        private bool _mouseInside;

        public Control Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                {
                    return;
                }

                if (_parent != null)
                {
                    _parent.Paint -= ParentPaint;
                    _parent.MouseMove -= ParentMouseMove;
                    _parent.MouseLeave -= ParentMouseLeave;
                    _parent.MouseClick -= ParentMouseClick;
                    _parent.Invalidate(_bounds);
                }

                _parent = value;
                _mouseInside = false;

                if (_parent != null)
                {
                    _parent.Paint += ParentPaint;
                    _parent.MouseMove += ParentMouseMove;
                    _parent.MouseLeave += ParentMouseLeave;
                    _parent.MouseClick += ParentMouseClick;
                    Refresh();
                }
            }
        }

        public Rectangle Bounds
        {
            get { return _bounds; }
            set
            {
                if (_bounds != value)
                {
                    if (_parent != null)
                    {
                        _parent.Invalidate(_bounds);
                    }
                    _bounds = value;
                    Refresh();
                }
            }
        }

        public int Left
        {
            get { return _bounds.Left; }
            set { Bounds = new Rectangle(value, _bounds.Top, _bounds.Width, _bounds.Height); }
        }

        public int Top
        {
            get { return _bounds.Top; }
            set { Bounds = new Rectangle(_bounds.Left, value, _bounds.Width, _bounds.Height); }
        }

        public int Width
        {
            get { return _bounds.Width; }
            set { Bounds = new Rectangle(_bounds.Left, _bounds.Top, value, _bounds.Height); }
        }

        public int Height
        {
            get { return _bounds.Height; }
            set { Bounds = new Rectangle(_bounds.Left, _bounds.Top, _bounds.Width, value); }
        }

        public Cursor Cursor { get; set; }

        public string ToolTipText { get; set; }

        public virtual string Text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; Refresh(); }
        }

        public virtual Font Font
        {
            get { return _font ?? (_parent != null ? _parent.Font : Control.DefaultFont); }
            set { _font = value; Refresh(); }
        }

        public virtual Color ForeColor
        {
            get { return _foreColor; }
            set { _foreColor = value; Refresh(); }
        }

        public virtual Color BackColor
        {
            get { return _backColor; }
            set { _backColor = value; Refresh(); }
        }

        /// <summary>Repaints the control's area of its parent.</summary>
        public void Refresh()
        {
            if (_parent != null && !_parent.IsDisposed)
            {
                _parent.Invalidate(_bounds);
            }
        }

        /// <summary>Paints the background; subclasses draw on top in parent coordinates.</summary>
        protected virtual void OnPaint(PaintEventArgs e)
        {
            using (Brush brush = new SolidBrush(BackColor))
            {
                e.Graphics.FillRectangle(brush, _bounds);
            }
        }

        protected virtual void OnMouseEnter(EventArgs e)
        {
        }

        protected virtual void OnMouseLeave(EventArgs e)
        {
        }

        protected virtual void OnMouseClick(MouseEventArgs e)
        {
        }

        private void ParentPaint(object sender, PaintEventArgs e)
        {
            if (_bounds.Width > 0 && _bounds.Height > 0 && e.ClipRectangle.IntersectsWith(_bounds))
            {
                OnPaint(e);
            }
        }

        private void ParentMouseMove(object sender, MouseEventArgs e)
        {
            bool inside = _bounds.Contains(e.Location);
            if (inside != _mouseInside)
            {
                _mouseInside = inside;
                if (inside)
                {
                    OnMouseEnter(EventArgs.Empty);
                }
                else
                {
                    OnMouseLeave(EventArgs.Empty);
                }
            }
        }

        private void ParentMouseLeave(object sender, EventArgs e)
        {
            if (_mouseInside)
            {
                _mouseInside = false;
                OnMouseLeave(EventArgs.Empty);
            }
        }

        private void ParentMouseClick(object sender, MouseEventArgs e)
        {
            if (_bounds.Contains(e.Location))
            {
                OnMouseClick(e);
            }
        }
    }
}
