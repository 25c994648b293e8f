using System;
using System.Drawing;
using System.Windows.Forms;

using Teldera.Utility;


/// <summary>This namespace contains controls.</summary>
namespace Teldera.UI.Controls
{
    /// <summary>Represents a check box.</summary>
    public class LightweightColoredCheckBox : BaseLightweightControl
    {
        private CheckState _checkState;
        private bool _threeState;
        private bool _autoCheck;
        private Color _checkMarkColor;


        /// <summary>Creates a new UI::Controls::LightweightColoredCheckBox object.</summary>
        public LightweightColoredCheckBox()
        {
            // Starts as a two-state, unchecked box that toggles on click and draws its mark in
            // green.
            _checkMarkColor = Color.Green;
            _threeState = false;
            _checkState = CheckState.Unchecked;
            _autoCheck = true;
        }


        /// <summary>Gets or sets the color used to draw the checkmarkbox.</summary>
        public Color CheckMarkColor
        {
            get
            {
                return _checkMarkColor;
            }
            set
            {
                if (_checkMarkColor != value)
                {
                    _checkMarkColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether the check box is reffered as a three state buttom.</summary>
        public bool ThreeState
        {
            get
            {
                return _threeState;
            }
            set
            {
                // Changing the mode neither alters the current state nor repaints; an
                // Indeterminate state remains until it is set again.
                _threeState = value;
            }
        }


        /// <summary>Gets or sets the System.Windows.Forms.CheckState of the check box.</summary>
        public CheckState CheckState
        {
            get
            {
                return _checkState;
            }
            set
            {
                if (_checkState != value)
                {
                    // Undefined enum values are rejected before being stored; an unchanged value
                    // is not checked at all.
                    ArgumentValidator.ValidateEnumConstant<CheckState>(value, "checkState");

                    _checkState = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether the check box is checked.</summary>
        public bool Checked
        {
            get
            {
                // Indeterminate reads as not checked.
                return _checkState == CheckState.Checked;
            }
            set
            {
                // Setting false while Indeterminate changes nothing, because Checked already reads
                // false.
                if (Checked != value)
                {
                    _checkState = (value ? CheckState.Checked : CheckState.Unchecked);

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether to check the the check box on mouse click.</summary>
        public bool AutoCheck
        {
            get
            {
                return _autoCheck;
            }
            set
            {
                _autoCheck = value;
            }
        }


        /// <summary>Raises the UI::Controls::BaseLightweightControl::Paint event.</summary>
        /// <param name="e">A UI::Controls::PaintEventArgs that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // The third argument is false here and on mouse leave and true on mouse enter, so the
            // box looks hot only while the pointer is over it.
            CheckBoxPainter.PaintCheckBox(e.Graphics, GetCheckBoxRectangle(), false, CheckState, _checkMarkColor);
        }


        /// <summary>Raises the System.Windows.Forms.Control.MouseLeave event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (Parent != null)
            {
                // Draws straight onto the parent's surface outside a paint pass; this drawing
                // lasts until the parent next repaints.
                using(Graphics g = Parent.CreateGraphics())
                {
                    CheckBoxPainter.PaintCheckBox(g, GetCheckBoxRectangle(), false, CheckState, _checkMarkColor);
                }
            }
        }


        /// <summary>Raises the System.Windows.Forms.Control.MouseEnter event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            if (Parent != null)
            {
                using(Graphics g = Parent.CreateGraphics())
                {
                    CheckBoxPainter.PaintCheckBox(g, GetCheckBoxRectangle(), true, CheckState, _checkMarkColor);
                }
            }
        }


        /// <summary>Raise's the System.Windows.Forms.Control.MouseClick event.</summary>
        /// <param name="e">An System.Windows.Forms.MouseEventArgs that contains the event data.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
			
            if (_autoCheck)
            {
                // Three-state clicks cycle Unchecked, Indeterminate, Checked, then back to
                // Unchecked.
                if (_threeState)
                    CheckState = ((_checkState == CheckState.Unchecked) ? CheckState.Indeterminate : ((_checkState == CheckState.Indeterminate) ? CheckState.Checked : CheckState.Unchecked));
                else
                    Checked = !Checked;
            }
        }


        /// <summary>Returns the rectangle that surrounds the check mark.</summary>
        protected Rectangle GetCheckBoxRectangle()
        {
            // A 12-pixel box centered and nudged one pixel up and left: a 20x16 control gives an
            // offset of (20-12)/2-1 = 3 and (16-12)/2-1 = 1.
            int   checkBoxSize = 12;
            int   checkBoxLeft = (Width  - checkBoxSize) / 2 - 1;
            int   checkBoxTop  = (Height - checkBoxSize) / 2 - 1;

            // Offset by Left and Top so the rectangle is in the parent's coordinates, matching the
            // parent Graphics used in the mouse handlers.
            return new Rectangle(checkBoxLeft + Left, checkBoxTop + Top, checkBoxSize, checkBoxSize);
        }
    }
}
