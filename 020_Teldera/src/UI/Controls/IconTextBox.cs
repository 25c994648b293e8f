using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;


namespace Teldera.UI.Controls
{
    /// <summary>Represents an icon box next to a text box.</summary>
    public class IconTextBox : UserControl
    {
        /// <summary>
        /// Backing delegate for the explicit add/remove event; it is null while nobody subscribes.
        /// </summary>
        private EventHandler _textChangeCompleted;


        /// <summary>Creates a new UI::Controls::IconTextBox object.</summary>
        public IconTextBox()
        {
            InitializeComponent();

            // Repaint the whole control on resize, not only the newly exposed strip.
            SetStyle(ControlStyles.ResizeRedraw, true);


            // The inner box decides when typing has finished; this control only re-raises that
            // with itself as sender.
            textBox.TextChangeCompleted += new EventHandler(textBox_TextChangeCompleted);
            // Leaving the box selects all of its text, so typing after focus returns replaces the
            // whole entry.
            textBox.LostFocus += delegate { textBox.SelectAll(); };
            // Both children forward MouseEnter because the pointer can land directly on a child
            // without the UserControl receiving it.
            textBox.MouseEnter += new EventHandler(textBoxOrIconBox_MouseEnter);
            iconBox.MouseEnter += new EventHandler(textBoxOrIconBox_MouseEnter);

            // A size change in either child moves the other, so the layout is redone.
            textBox.SizeChanged += new EventHandler(textBoxOrIconBox_SizeChanged);
            iconBox.SizeChanged += new EventHandler(textBoxOrIconBox_SizeChanged);

            // Lay out the children once against the designer size before any resize occurs.
            SetTextBounds();

            // Matches the DefaultValue on the BackColor override, so the designer does not
            // serialize it.
            BackColor = SystemColors.Window;
        }


        /// <summary>Fired when text change (by the user or programmatic) is completed.</summary>
        [Category("Teldera"), Description("Fired when text change (by the user or programmatic) is completed.")]
        public event EventHandler TextChangeCompleted
        {
            add    { _textChangeCompleted += value; }
            remove { _textChangeCompleted -= value; }
        }


        /// <summary>Specifies the underlying text box that is shown when this control has focus.</summary>
        [Browsable(false), Description("The underlying text box that is shown when this control has focus.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public AutoCompleteTextBox TextBox
        {
            get
            {
                return textBox;
            }
        }


        /// <summary>Specifies the icon for the text box.</summary>
        [Browsable(false), Description("The icon for the text box.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Label IconBox
        {
            get
            {
                return iconBox;
            }
        }


        /// <summary>Gets or sets the delay, in milliseconds, that text changes are deemed completed.</summary>
        [Category("Teldera"), DefaultValue(250), Description("The delay (in milliseconds) after which text changes are deemed completed.")]
        public int TextChangeCompletionDelay
        {
            get
            {
                return textBox.TextChangeCompletionDelay;
            }
            set
            {
                textBox.TextChangeCompletionDelay = value;
            }
        }


        /// <summary>Gets or sets whether the focus should be grabbed on mouse-over.</summary>
        [Category("Teldera"), DefaultValue(true), Description("Whether the focus should be grabbed on mouse-over.")]
        public bool FocusOnMouseEnter
        {
            get
            {
                return textBox.FocusOnMouseEnter;
            }
            set
            {
                textBox.FocusOnMouseEnter = value;
            }
        }


        /// <summary>Gets or sets the image shown in the icon part of this control.</summary>
        [Category("Teldera"), DefaultValue(null), Description("The image shown in the icon part of this control.")]
        public Image IconImage
        {
            get
            {
                return iconBox.Image;
            }
            set
            {
                iconBox.Image = value;
            }
        }


        /// <summary>Gets or sets the background color for the control.</summary>
        [DefaultValue(typeof(Color), "Window")]
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }


        /// <summary>Sets the text to the specified value without raising the event normally fired by changing the text.
        /// This is useful if you need to change the text as a result of something other than user action. Calling this
        /// method takes care of setting the required flags so the event is not fired.</summary>
        /// <param name="text">The text to set.</param>
        public void SetTextSilent(string text)
        {
            textBox.SetTextSilent(text);
        }


        /// <summary>Raises the UI::Controls::IconTextBox::TextChangeCompleted event.</summary>
        /// <param name="e"> A EventArgs that contains the event data.</param>
        protected virtual void OnTextChangeCompleted(EventArgs e)
        {
            // Null when there are no subscribers.
            if (_textChangeCompleted != null)
                _textChangeCompleted(this, e);
        }


        /// <summary>Raises the UI::Controls::IconTextBox::Resize event.</summary>
        /// <param name="e"> A EventArgs that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Width is held at 20 pixels or more; assigning Width here raises another resize,
            // which then passes the check.
            if (Width < 20) Width = 20;

            SetTextBounds();
        }


        /// <summary>Raises the UI::Controls::IconTextBox::MouseEnter event.</summary>
        /// <param name="e"> A EventArgs that contains the event data.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            // Hovering over the margin around the children also focuses the text box.
            FocusTextBox();
        }

        #region Event handlers

        // Raises our event whenever a text change has been completed.
        private void textBox_TextChangeCompleted(object sender, EventArgs e)
        {
            OnTextChangeCompleted(EventArgs.Empty);
        }


        // Focuses the text box when the mouse enters the text box or the icon.
        private void textBoxOrIconBox_MouseEnter(object sender, EventArgs e)
        {
            FocusTextBox();
        }


        // Repositions the text box and the icon when either one is resized.
        private void textBoxOrIconBox_SizeChanged(object sender, EventArgs e)
        {
            SetTextBounds();
        }

        #endregion // Event handlers


        /// <summary>Gives focus to the text box but only if this control doesn't already contain it, and we're
        /// allowed to do this for some reason.</summary>
        private void FocusTextBox()
        {
            // Skips the call when focus is already inside this control, so hovering never moves
            // focus between its own parts; FocusOnMouseEnter lets callers turn this off.
            if (!ContainsFocus && FocusOnMouseEnter)
                textBox.Focus();
        }


        /// <summary>Positions the text box and the text icon box inside this UserControl.</summary>
        private void SetTextBounds()
        {
            // Both children are centered vertically; with Height 16 and a 13-pixel text box, Top
            // is 1 (integer division).
            iconBox.Top = (Height - iconBox.Height) / 2;
            textBox.Top = (Height - textBox.Height) / 2;

            iconBox.Left = 4;
            // Four-pixel gaps at the left, between icon and text, and at the right: a 16-pixel
            // icon puts the text box at 24, and at Width 138 its width is 138 - 24 - 4 = 110.
            textBox.Left = iconBox.Right + 4;

            textBox.Width = Width - textBox.Left - 4;
        }


        /// <summary>Clean up any resources being used.</summary>
        /// <param name="disposing"> true if managed resources should be disposed; otherwise, false.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected override void Dispose(bool disposing)
        {
            // The designer added no components, so the container may be null.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }


        #region Component Designer generated code

        /// <summary>Required designer variable</summary>
        private IContainer components = null;


        /// <summary>Required method for Designer support - do not modify the contents of this method with the code
        /// editor.</summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "Necessary for WinForms Designer")]
        private void InitializeComponent()
        {
            this.iconBox = new System.Windows.Forms.Label();
            this.textBox = new Teldera.UI.Controls.AutoCompleteTextBox();
            this.SuspendLayout();

            // iconBox
            this.iconBox.Location = new System.Drawing.Point(0, 0);
            this.iconBox.Name = "iconBox";
            this.iconBox.Size = new System.Drawing.Size(16, 16);
            this.iconBox.TabIndex = 1;
            this.iconBox.TabStop = false;

            // textBox
            this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox.Location = new System.Drawing.Point(18, 1);
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(120, 13);
            this.textBox.TabIndex = 0;

            // IconTextBox
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.iconBox);
            this.Controls.Add(this.textBox);
            this.Name = "IconTextBox";
            this.Size = new System.Drawing.Size(138, 16);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion // Component Designer generated code


        #region Component Designer generated fields

        /// <summary>Represents the label that contains an icon and is positioned on the left hand side of the text box.</summary>
        private System.Windows.Forms.Label iconBox;

        /// <summary>Represents the text box where text editing takes place.</summary>
        private AutoCompleteTextBox textBox;

        #endregion // Component Designer generated fields
    }
}
