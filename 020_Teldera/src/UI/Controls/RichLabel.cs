namespace Teldera.UI.Controls {
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Drawing;
    using Teldera.UI.Resources;

    /// <summary>Displays text and images that the user can't edit.</summary>
    public class RichLabel : Control {
        /// <summary>
        /// These fields only feed the GraphicsExtensionMethods calls in OnPaint, which draw the
        /// keyword and text highlighting.
        /// </summary>
        private Boolean caseSensitive = false;
        private string keyWord = String.Empty;
        private Color keyWordBackColor = Color.Yellow;
        private Color keyWordColor = Color.Red;
        private Boolean keyWordBackHighlighted = false;
        private Boolean selected = false;
        private Color selectionBackColor = Color.LightBlue;
        private Color textBackColor = Color.Yellow;
        private Boolean textBackHighlighted = false;
        private Boolean hasUnderline = false;

        private IContainer components;
        private ToolTip toolTip;

        /// <summary>Initializes a new instance of the RichLabel class.</summary>
        public RichLabel() {
            InitializeComponents();
            // The whole text is redrawn on each paint; double buffering together with
            // AllPaintingInWmPaint keeps that from flickering.
            SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
            SetStyle( ControlStyles.AllPaintingInWmPaint, true );
        }

        /// <summary>[C#] : Gets or sets color of the key word backgroud, apply if KeyWordBackHighlighted is set to true.</summary>
        [Category( "Teldera" ),
        Description( "The background color of the keyword." )]
        public Color KeyWordBackColor {
            get { return this.keyWordBackColor; }
            // Each setter calls Refresh so the change repaints at once; the same holds for the
            // other properties below.
            set { this.keyWordBackColor = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets color of the text backgroud, apply if TextBackHighlighted is set to true.</summary>
        [Category( "Teldera" ),
        Description( "The background color of the text." )]
        public Color TextBackColor {
            get { return this.textBackColor; }
            set { this.textBackColor = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets the background color of the label when it's selected.</summary>
        [Category( "Teldera" ),
        Description( "The background color of the label when it's selected." )]
        public Color SelectionColor {
            get { return this.selectionBackColor; }
            set { this.selectionBackColor = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets a value indicating whether the back color of the keyword should be highlighted or not.</summary>
        [Category( "Teldera" ),
        Description( "Indicates whether the backgroud color of the keyword should be shown." )]
        public Boolean KeyWordBackHighlighted {
            get { return this.keyWordBackHighlighted; }
            set { this.keyWordBackHighlighted = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets a value indicating whether the text back color should be highlighted or not.</summary>
        [Category( "Teldera" ),
        Description( "Indicates whether the text backgroud color should be shown." )]
        public Boolean TextBackHighlighted {
            get { return this.textBackHighlighted; }
            set { this.textBackHighlighted = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets a value indicating whether the label is selected.</summary>
        [Category( "Teldera" ),
        Description( "Indicates whether the label is selected." )]
        public Boolean Selected {
            get { return this.selected; }
            set { this.selected = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets words to be highlighted in this label.</summary>
        [Category( "Teldera" ),
        Description( "The word to be highlighted in this label." )]
        public string KeyWord {
            get { return this.keyWord; }
            set { this.keyWord = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets a value indicating whether the key word match is case sensitive or not.</summary>
        [Category( "Teldera" ),
        Description( "Indicates the match of key word is case sensitive or not." )]
        public Boolean CaseSensitive {
            get { return this.caseSensitive; }
            set { this.caseSensitive = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets key word color.</summary>
        [Category( "Teldera" ),
        Description( "The color of the key word." )]
        public Color KeyWordColor {
            get { return this.keyWordColor; }
            set { this.keyWordColor = value; Refresh(); }
        }

        /// <summary>[C#] : Gets or sets a value indicating whether the key word should be underlined.</summary>
        [Category( "Teldera" ),
        Description( "Indicates the key word should be underlined." )]
        public Boolean Underline {
            get { return this.hasUnderline; }
            set { this.hasUnderline = value; Refresh(); }
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.Paint event.</summary>
        /// <param name="e">A System.Windows.Forms.PaintEventArgs that contains the event data</param>
        protected override void OnPaint( PaintEventArgs e ) {
            base.OnPaint( e );
            // A negative font height falls back to the default font before any measuring.
            if( Font.Height < 0 )
                Font = Control.DefaultFont;
            // CutString fits Text into Width; Item3 is compared with Text.Length below to tell
            // whether anything was cut.
            Tuple<String, String[], Int32, Boolean> strResults =
                GraphicsExtensionMethods.CutString( e.Graphics, Text, KeyWord, Font, Width, CaseSensitive );
            // The full text goes into the tooltip only when the label is cut; an empty string
            // removes the tooltip.
            toolTip.SetToolTip( this, strResults.Item3 == Text.Length ? string.Empty : Text );
            Color selBackColor = Selected ? SelectionColor : BackColor;
            Color keyBackColor = KeyWordBackHighlighted ? KeyWordBackColor : selBackColor;
            // When both apply, 70% of the selection colour is mixed with 30% of the keyword colour
            // so the selection still shows. Example: LightBlue (173,216,230) and Yellow
            // (255,255,0) give (197,227,161), with fractions truncated and alpha 255.
            if( KeyWordBackHighlighted && Selected )
                keyBackColor = Color.FromArgb(
                    (Int32) (0.7 * selBackColor.R + 0.3 * keyBackColor.R),
                    (Int32) (0.7 * selBackColor.G + 0.3 * keyBackColor.G),
                    (Int32) (0.7 * selBackColor.B + 0.3 * keyBackColor.B)
                    );
            // This local shadows the textBackColor field; the same 70/30 blend applies to the text
            // background when selected.
            Color textBackColor = TextBackHighlighted ? TextBackColor : selBackColor;
            if( TextBackHighlighted && Selected )
                textBackColor = Color.FromArgb(
                    (Int32) (0.7 * selBackColor.R + 0.3 * textBackColor.R),
                    (Int32) (0.7 * selBackColor.G + 0.3 * textBackColor.G),
                    (Int32) (0.7 * selBackColor.B + 0.3 * textBackColor.B)
                    );
            // Text is drawn from the top-left corner with no padding.
            GraphicsExtensionMethods.DrawStringWithKeyWord( e.Graphics, KeyWord, strResults, CaseSensitive, Font, new Point( 0, 0 ), Underline, ForeColor, textBackColor, KeyWordColor, keyBackColor );
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.Resize event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnResize( EventArgs e ) {
            base.OnResize( e );
            // The minimum width is eight widths of PAGE_ELLIPSIS, rounded up before multiplying:
            // 12.3 pixels becomes 13 * 8 = 104.
            Int32 minWidth;
            using( Graphics g = this.CreateGraphics() )
                minWidth = (Int32) Math.Ceiling( g.MeasureString( Teldera.UI.Resources.Strings.PAGE_ELLIPSIS, this.Font ).Width ) * 8;
            // Setting Width re-enters OnResize, which then finds Width equal to minWidth and
            // stops.
            if( Width < minWidth )
                Width = minWidth;
            Refresh();
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.TextChanged event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnTextChanged( EventArgs e ) {
            base.OnTextChanged( e );
            Refresh();
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.FontChanged event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnFontChanged( EventArgs e ) {
            base.OnFontChanged( e );
            // Height always matches Font.Height, one line of text.
            Height = Font.Height;
            Refresh();
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.ForeColorChanged event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnForeColorChanged( EventArgs e ) {
            base.OnForeColorChanged( e );
            Refresh();
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.BackColorChanged event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnBackColorChanged( EventArgs e ) {
            base.OnBackColorChanged( e );
            Refresh();
        }

        /// <summary>[C#] : Releases the manages and unmanaged resources used by RichLabel</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources</param>
        protected override void Dispose( Boolean disposing ) {
            if( disposing ) {
                if( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponents() {
            this.components = new Container();
            this.toolTip = new ToolTip( this.components );
            // This initial height lasts until a font change sets it to Font.Height.
            this.Height = 13;
            this.SuspendLayout();
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 300;
            this.toolTip.ReshowDelay = 100;
            this.ResumeLayout( false );
        }
    }
}
