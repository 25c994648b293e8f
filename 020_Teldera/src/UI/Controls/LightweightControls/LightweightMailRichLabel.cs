using System;
using System.Drawing;
using System.Windows.Forms;



namespace Teldera.UI.Controls.LightweightControls
{
    /// <summary>Represents a label that contains mail detail info.</summary>
    public class LightweightMailRichLabel : BaseLightweightControl
    {
        private bool _caseSensitive;
        private bool _setToolTipManually;
        private bool _selected;
        private bool _keyWordBackHighlighted;
        private bool _textBackHighlighted;
        private string _dateText;
        private bool _underline;

        /// <summary>
        /// Starts empty, though the setter also accepts null.
        /// </summary>
        private string _keyWord = string.Empty;
        private Color _keyWordColor = Color.Red;
        private Color _personTextColor = Color.Blue;
        private Color _keyWordBackColor = Color.Yellow;
        private Color _textBackColor = Color.Yellow;
        private Color _selectionColor = Color.LightBlue;
        /// <summary>
        /// Starts non-null, and the setter ignores null, so RenderText and the tooltip always have
        /// a value.
        /// </summary>
        private string _personText = string.Empty;
        /// <summary>
        /// Set by OnPaint around each RenderText call so that only the third line, Text, receives
        /// the keyword; the date and person lines get an empty one.
        /// </summary>
        private bool _renderIfWideEnough;


        /// <summary>Creates a new UI::Controls::LightweightMailRichLabel object.</summary>
        public LightweightMailRichLabel()
        {
        }


        /// <summary>Gets or sets the person text color of the label.</summary>
        public Color PersonTextColor
        {
            get
            {
                return _personTextColor;
            }
            set
            {
                if (_personTextColor != value)
                {
                    _personTextColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets the background color in the keyword section of the label.</summary>
        public Color KeyWordBackColor
        {
            get
            {
                return _keyWordBackColor;
            }
            set
            {
                if (_keyWordBackColor != value)
                {
                    _keyWordBackColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets the color of the text section of label.</summary>
        public Color TextBackColor
        {
            get
            {
                return _textBackColor;
            }
            set
            {
                if (_textBackColor != value)
                {
                    _textBackColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets the color of the label when it's selected.</summary>
        public Color SelectionColor
        {
            get
            {
                return _selectionColor;
            }
            set
            {
                if (_selectionColor != value)
                {
                    _selectionColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether the KeyWordBackcolor should be used to highlight the keyword section of this label.</summary>
        public bool KeyWordBackHighlighted
        {
            get
            {
                return _keyWordBackHighlighted;
            }
            set
            {
                if (_keyWordBackHighlighted != value)
                {
                    _keyWordBackHighlighted = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether the TextBackColor should be used highlight the text section of this label.</summary>
        public bool TextBackHighlighted
        {
            get
            {
                return _textBackHighlighted;
            }
            set
            {
                if (_textBackHighlighted != value)
                {
                    _textBackHighlighted = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether this label has been selected.</summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (_selected != value)
                {
                    _selected = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets the key word.</summary>
        public string KeyWord
        {
            get
            {
                return _keyWord;
            }
            set
            {
                if (_keyWord != value)
                {
                    _keyWord = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether the key word should be case sensitive when highlighted.</summary>
        public bool CaseSensitive
        {
            get
            {
                return _caseSensitive;
            }
            set
            {
                if (_caseSensitive != value)
                {
                    _caseSensitive = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets the key word color of the label.</summary>
        public Color KeyWordColor
        {
            get
            {
                return _keyWordColor;
            }
            set
            {
                if (_keyWordColor != value)
                {
                    _keyWordColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether the text should be underlined.</summary>
        public bool Underline
        {
            get
            {
                return _underline;
            }
            set
            {
                if (_underline != value)
                {
                    _underline = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets whether the tool tip should be set manually or not.</summary>
        public bool SetToolTipManually
        {
            get
            {
                return _setToolTipManually;
            }
            set
            {
                // No repaint; the setting applies from the next paint.
                _setToolTipManually = value;
            }
        }


        /// <summary>Get or sets the person text value of this label.</summary>
        public string PersonText
        {
            get
            {
                return _personText;
            }
            set
            {
                // Null is ignored, keeping the previous value without a repaint.
                if (value != null)
                {
                    _personText = value;

                    Refresh();
                }
            }
        }


        /// <summary>Gets or sets the date text value of this label.</summary>
        public string DateText
        {
            get
            {
                // The first read fixes the current time as text, formatted with the current
                // culture; later reads return the same string.
                if (_dateText == null)
                    _dateText = DateTime.Now.ToString();

                return _dateText;
            }
            set
            {
                if (value != null)
                {
                    _dateText = value;

                    Refresh();
                }
            }
        }


        /// <summary>Sets the text associated with this label.</summary>
        public override string Text
        {
            set
            {
                // Only the setter is overridden; the getter comes from the base. An equal value
                // causes no repaint.
                if (Text != value)
                {
                    base.Text = value;

                    Refresh();
                }
            }
        }


        /// <summary>Sets the font of the text displayed by the label.</summary>
        public override Font Font
        {
            set
            {
                if (Font != value)
                {
                    base.Font = value;

                    Refresh();
                }
            }
        }


        /// <summary>Sets the foreground color of the label.</summary>
        public override Color ForeColor
        {
            set
            {
                if (ForeColor != value)
                {
                    base.ForeColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>Sets the background color for the control.</summary>
        public override Color BackColor
        {
            set
            {
                if (BackColor != value)
                {
                    base.BackColor = value;

                    Refresh();
                }
            }
        }


        /// <summary>This method renders the specified text.</summary>
        /// <param name="e">A PaintEventArgs that contains the event data.</param>
        /// <param name="textToRender">The text to render.</param>
        /// <param name="x">The x co-oridnate of the drawing.</param>
        /// <param name="y">The y co-oridnate of the drawing.</param>
        /// <param name="foreColor">The foreground color to use.</param>
        /// <param name="width">How wide to draw it.</param>
        protected virtual void RenderText(PaintEventArgs e, string textToRender, int x, int y, Color foreColor, int width)
        {
            IndexAndLengthCollection highlighetedTextIndices =
                LightweightControlHelper.FindIndiciesOfHighlightedText(e.Graphics, textToRender, KeyWord, Font, width, CaseSensitive);

            // A tooltip is only considered when the highlighted segments' total length differs
            // from the length of the rendered text.
            string tooltipText = (highlighetedTextIndices.GetTotalLength() != textToRender.Length ? textToRender : string.Empty);

            if (!SetToolTipManually && !string.IsNullOrEmpty(tooltipText))
            {
                // Whichever line triggers it, the tooltip holds all three lines: date, person and
                // text.
                ToolTipText = DateText + Environment.NewLine + PersonText + Environment.NewLine + Text;
            }

            // Selection replaces the normal background for every line.
            Color backColor   = (_selected ? _selectionColor : BackColor);
            Color keyWordBack = (_keyWordBackHighlighted ? _keyWordBackColor : backColor);

            if (_keyWordBackHighlighted && _selected)
            {
                // Blends 70% selection color with 30% highlight; LightBlue (173,216,230) with
                // Yellow (255,255,0) gives (197,227,161), as the casts truncate. The result is
                // fully opaque.
                keyWordBack = Color.FromArgb((int)(0.7 * backColor.R + 0.3 * keyWordBack.R),
                                             (int)(0.7 * backColor.G + 0.3 * keyWordBack.G),
                                             (int)(0.7 * backColor.B + 0.3 * keyWordBack.B));

            }

            Color textBack = (_textBackHighlighted ? _textBackColor : backColor);

            if (_textBackHighlighted && _selected)
            {
                textBack = Color.FromArgb((int)(0.7 * backColor.R + 0.3 * textBack.R),
                                          (int)(0.7 * backColor.G + 0.3 * textBack.G),
                                          (int)(0.7 * backColor.B + 0.3 * textBack.B));
            }

            // The highlighted indices are still found with KeyWord for every line; only the
            // keyword passed for drawing differs.
            string keyWord = (_renderIfWideEnough ? _keyWord : string.Empty);

            LightweightControlHelper.DrawHighlightedText(e.Graphics, keyWord, highlighetedTextIndices, _caseSensitive,
                                                         Font, new Point(x, y), _underline, foreColor, textBack,
                                                         _keyWordColor, keyWordBack);
        }


        /// <summary>Raises the UI::Controls::BaseLightweightControl::Paint event.</summary>
        /// <param name="e">A UI::Controls::PaintEventArgs that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Eight PAGE_ELLIPSIS widths, as in RichLabel: 12.3 pixels gives 13 * 8 = 104. Narrower
            // labels draw nothing and keep their previous ToolTipText.
            int minimumWidth = (int)Math.Ceiling(e.Graphics.MeasureString(Teldera.UI.Resources.Strings.PAGE_ELLIPSIS, Font).Width)*8;

            if (Width >= minimumWidth)
            {
                // Cleared on each paint so RenderText can set it again from this pass, unless the
                // caller sets it.
                if (!SetToolTipManually)
                    ToolTipText = string.Empty;

                _renderIfWideEnough = false;
                // Three lines stacked with one pixel between them, offset by a third of the spare
                // height: Height 60 and Font.Height 15 put the lines at Top+5, Top+21 and Top+37.
                RenderText(e, DateText, Left, Top + (Height - (3 * Font.Height)) / 3, Color.Gray, Width);
                RenderText(e, _personText, Left, Top + (Height - (3 * Font.Height)) / 3 + Font.Height + 1, _personTextColor, Width);

                _renderIfWideEnough = true;
                RenderText(e, Text, Left, Top + (Height - (3 * Font.Height)) / 3 + (2 * (Font.Height+1)), ForeColor, Width);

                using (Pen pen = new Pen(Color.LightGray))
                    e.Graphics.DrawLine(pen, Left + 1, Top + Height - 1, Left + Width - 2, Top + Height - 1);
            }
        }
    }
}
