namespace Teldera.UI.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
  
    /// <summary>
    /// A drop-in extension to <see cref="System.Windows.Forms.CheckBox"/> that supports
    /// a customized color for the check mark.
    /// </summary>
    [ToolboxBitmap(typeof(CheckBox))]
    public class ColoredCheckBox : CheckBox
    {
        private IContainer components;
        /// <summary>
        /// The style the caller asked for. For System the base control stays at Standard, because
        /// with System Windows draws the box and OnPaint could not paint the mark.
        /// </summary>
        private FlatStyle _flatStyle = FlatStyle.System;
        private Color _checkMarkColor = Color.Green;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColoredCheckBox"/> class.
        /// </summary>
        public ColoredCheckBox()
        {
            InitializeComponent();
            // Must come before BackColor = Transparent; without SupportsTransparentBackColor that
            // assignment throws.
            SetCustomStyles();

            // The base style is left at its default Standard, so the custom mark is drawn from the
            // start.
            _flatStyle = FlatStyle.System;
            BackColor = Color.Transparent;
        }

       /// <summary>
        /// Gets or sets the color of the check mark.
        /// </summary>
        /// <value>The color of the check mark.</value>
        [Category("Teldera")]
        [Description("The color of the check mark.")]
        public Color CheckMarkColor
        {
            get
            {
                return _checkMarkColor;
            }

            set
            {
                _checkMarkColor = value;
                // Redraws at once so the new color shows without waiting for another paint.
                Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the flat style of the check box.
        /// </summary>
        /// <value>The flat style.</value>
        [DefaultValue(typeof(FlatStyle), "System")]
        public new FlatStyle FlatStyle
        {
            // This hides the base property: code holding the control as a CheckBox sets the base
            // style directly and bypasses this mapping.
            get
            {
                return _flatStyle;
            }

            set
            {
                // Setting the current value does nothing, leaving the base style as it is.
                if (this._flatStyle.Equals(value))
                {
                    return;
                }

                _flatStyle = value;
                
                if (this._flatStyle.Equals(FlatStyle.System))
                {
                    // this is to make sure check mark will be painted in OnPaint
                    base.FlatStyle = FlatStyle.Standard;
                }
                else
                {
                    // Any other style is drawn by the base control alone, without the custom mark.
                    base.FlatStyle = value;
                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Overrides onPaint to paint custom check box.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Drawn after the base paint so the mark covers the box the base control drew.
            if (_flatStyle.Equals(System.Windows.Forms.FlatStyle.System))
            {
                // paint check mark
                CheckBoxPainter.PaintCheckBox(e.Graphics, GetCheckBoxRectangle(), false, CheckState, _checkMarkColor);
            }
        }

        /// <summary>
        /// Called when mouse leaves check box. Overriden to paint check box.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (_flatStyle.Equals(FlatStyle.System))
            {
                // Drawn straight onto the control outside a paint cycle; the next OnPaint draws
                // over it with false. The Graphics must be disposed, hence using.
                using (Graphics controlGraphics = CreateGraphics())
                {
                    CheckBoxPainter.PaintCheckBox(controlGraphics, GetCheckBoxRectangle(), false, CheckState, _checkMarkColor);
                }
            }
        }

        /// <summary>
        /// Called when mouse hovers check box. Overriden to paint check box.
        /// </summary>
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);

            if (_flatStyle.Equals(FlatStyle.System))
            {
                using (Graphics controlGraphics = CreateGraphics())
                {
                    CheckBoxPainter.PaintCheckBox(controlGraphics, GetCheckBoxRectangle(), true, CheckState, _checkMarkColor);
                }
            }
        }

        /// <summary>
        /// Called when mouse enters check box. Overriden to paint check box.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            if (_flatStyle.Equals(FlatStyle.System))
            {
                using (Graphics controlGraphics = CreateGraphics())
                {
                    CheckBoxPainter.PaintCheckBox(controlGraphics, GetCheckBoxRectangle(), true, CheckState, _checkMarkColor);
                }
            }
        }

        /// <summary>
        /// Called when mouse goes up over check box. Overriden to paint check box.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (_flatStyle.Equals(FlatStyle.System))
            {
                using (Graphics controlGraphics = CreateGraphics())
                {
                    CheckBoxPainter.PaintCheckBox(controlGraphics, GetCheckBoxRectangle(), true, CheckState, _checkMarkColor);
                }
            }
        }

        /// <summary>
        /// Returns the rectangle where the check box is painted.
        /// </summary>
        /// <returns>Rectangle where the check box is painted.</returns>
        protected Rectangle GetCheckBoxRectangle()
        {
            // Positions assume a 12-pixel box; the default, TopLeft, is (0, 2). Example: Height 17
            // with MiddleLeft gives top (17 - 12) / 2 - 1 = 1, and Width 100 with MiddleRight
            // gives left 100 - 12 - 2 = 86.
            int left = 0;
            int top = 2;

            // find CheckBoxRectangle origin
            if (CheckAlign == ContentAlignment.BottomCenter)
            {
                left = ((Width - 12) / 2) - 1;
                top = Height - 12 - 2;
            }
            else if (CheckAlign == ContentAlignment.BottomLeft)
            {
                top = Height - 12 - 2;
            }
            else if (CheckAlign == ContentAlignment.BottomRight)
            {
                left = Width - 12 - 2;
                top = Height - 12 - 2;
            }
            else if (CheckAlign == ContentAlignment.MiddleCenter)
            {
                left = ((Width - 12) / 2) - 1;
                top = ((Height - 12) / 2) - 1;
            }
            else if (CheckAlign == ContentAlignment.MiddleLeft)
            {
                top = ((Height - 12) / 2) - 1;
            }
            else if (CheckAlign == ContentAlignment.MiddleRight)
            {
                left = Width - 12 - 2;
                top = ((Height - 12) / 2) - 1;
            }
            else if (CheckAlign == ContentAlignment.TopCenter)
            {
                left = ((Width - 12) / 2) - 1;
            }
            else if (CheckAlign == ContentAlignment.TopRight)
            {
                left = Width - 12 - 2;
            }

            return new Rectangle(left, top, 12, 12);
        }

        private void SetCustomStyles()
        {
            // UserPaint makes the control call OnPaint. Double buffering with AllPaintingInWmPaint
            // cuts flicker, and ResizeRedraw repaints on resize because the box position depends
            // on Width and Height.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
