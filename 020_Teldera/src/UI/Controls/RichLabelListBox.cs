/*
 * Owner-draws each item, either a string or a row of RichLabelCell objects, through
 * GraphicsExtensionMethods.CutString and DrawStringWithKeyWord, so a keyword is coloured and text
 * too wide for its space is cut. While drawing, it records in rows whether any text of a row index
 * was cut. Selection changes and focus read that record to show the item's full text in a tooltip.
 * Every styling property setter calls Refresh, so a change is drawn at once. ClearItems empties
 * the items and the record together.
 */
namespace Teldera.UI.Controls {
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using Teldera.UI.Resources;
    using System.Security.Permissions;
    using System.ComponentModel;
    using Teldera.Utility;
    using System.Collections.Generic;

    /// <summary>Presents a control that displays a list of rich lables that the user can select.</summary>
    public class RichLabelListBox : ListBox {
        /// <summary>The width in pixel of vertical scroll bar</summary>
        public static readonly Int32 VERTICAL_SCROLL_BAR_WIDTH = SystemInformation.VerticalScrollBarWidth;

        private Boolean caseSensitive = false;
        private string keyWord = string.Empty;
        private Color keyWordBackColor = Color.Yellow;
        private Color keyWordColor = Color.Orange;
        private Color selectionBackColor = Color.LightBlue;
        private Color textBackColor = Color.Yellow;
        private Boolean keyWordBackHighlighted = false;
        private Boolean hasUnderline = false;
        private Boolean textBackHighlighted = false;
        /// <summary>
        /// Maps an item index to true once any text in that row has been cut while drawing. Drawing
        /// only ever adds entries or turns them true, and only ClearItems removes them, so a flag
        /// sticks to its index until then.
        /// </summary>
        private readonly IDictionary<Int32, Boolean> rows = new Dictionary<Int32, Boolean>();

        private IContainer components;
        private ToolTip toolTip;

        /// <summary>Initializes a new instance of the RichLabelListBox class.</summary>
        public RichLabelListBox() {
            InitializeComponents();
            // Owner drawing as the LBS_OWNERDRAWFIXED style below asks, also where window styles
            // are not honoured (Mono).
            this.DrawMode = DrawMode.OwnerDrawFixed;
            // A full redraw on resize is needed because the width of a row's first cell is
            // computed from the control's current width.
            this.SetStyle( ControlStyles.ResizeRedraw, true );
        }

        [Category( "Teldera" ),
        Description( "The background color of the keyword." )]
        public Color KeyWordBackColor {
            get { return this.keyWordBackColor; }
            set { this.keyWordBackColor = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "The background color of the text." )]
        public Color TextBackColor {
            get { return this.textBackColor; }
            set { this.textBackColor = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "The background color of the label when it's selected." )]
        public Color SelectionColor {
            get { return this.selectionBackColor; }
            set { this.selectionBackColor = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "Indicates whether the backgroud color of the keyword should be shown." )]
        public Boolean KeyWordBackHighlighted {
            get { return this.keyWordBackHighlighted; }
            set { this.keyWordBackHighlighted = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "Indicates whether the text backgroud color should be shown." )]
        public Boolean TextBackHighlighted {
            get { return this.textBackHighlighted; }
            set { this.textBackHighlighted = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "The word to be highlighted in this label." )]
        public string KeyWord {
            get { return this.keyWord; }
            set { this.keyWord = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "Indicates the match of key word is case sensitive or not." )]
        public Boolean CaseSensitive {
            get { return this.caseSensitive; }
            set { this.caseSensitive = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "The color of the key word." )]
        public Color KeyWordColor {
            get { return this.keyWordColor; }
            set { this.keyWordColor = value; Refresh(); }
        }

        [Category( "Teldera" ),
        Description( "Indicates the key word should be underlined." )]
        public Boolean Underline {
            get { return this.hasUnderline; }
            set { this.hasUnderline = value; Refresh(); }
        }

        /// <summary>
        /// Use this rather than Items.Clear so cut flags recorded for old indices do not carry over
        /// to new items at the same index.
        /// </summary>
        public void ClearItems() {
            Items.Clear();
            rows.Clear();
        }

        /// <summary>
        /// Answers for the given row, from the flags recorded while drawing; rows not drawn yet
        /// were not cut.
        /// </summary>
        public Boolean ShouldShowToolTip( Int32 index ) {
            // The range check turns away SelectedIndex -1, which it gets when nothing is selected;
            // a row never drawn has no entry and yields false.
            return index >= 0 && index < Items.Count && rows.ContainsKey( index ) && rows[index];
        }

        protected override CreateParams CreateParams {
            [SecurityPermission( SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode )]
            get {
                CreateParams cp = base.CreateParams;
                // The owner-draw fixed style at window creation makes every item share ItemHeight,
                // which the width test in OnDrawItem relies on.
                cp.Style |= NativeFunctions.LBS_OWNERDRAWFIXED;
                return cp;
            }
        }

        protected override void OnDrawItem( DrawItemEventArgs e ) {
            // A font with a negative Height is replaced with the default control font before any
            // text is measured.
            if( Font.Height < 0 )
                Font = Control.DefaultFont;
            if( e.Index >= 0 && e.Index < Items.Count ) {
                Object item = Items[e.Index];
                if( item is String && ((String) item).Trim().Length >= 0 ) {
                    // A plain string item is drawn across the whole item bounds as content, not as
                    // a descriptor.
                    DrawRichLabelListBoxItem( e, item as String, e.Bounds, false );
                } else if( item is RichLabelCell[] ) {
                    RichLabelCell[] cells = item as RichLabelCell[];
                    // Cells after the first keep their own widths, and cells[0] takes what is
                    // left. The available width drops by the scroll bar width when all rows
                    // together are taller than the control. Example: Width 300, 10 items at
                    // ItemHeight 16 give 160, not above Height 200, so 300 remains; cells of 80
                    // and 70 leave 150 for cells[0]. A remainder of 0 or less becomes 50. The
                    // array must hold at least one cell, and any width the caller set on cells[0]
                    // is overwritten on every draw.
                    Int32 desWidth = ItemHeight * Items.Count > Height ? Width - RichLabelListBox.VERTICAL_SCROLL_BAR_WIDTH : Width;
                    for( Int32 i = 1; i < cells.Length; i++ ) {
                        RichLabelCell cell = cells[i];
                        desWidth -= cell.Width;
                    }
                    desWidth = desWidth > 0 ? desWidth : 50;
                    cells[0].Width = desWidth;
                    // Cells are laid out left to right from x = 0, and x advances by each cell's
                    // width.
                    Int32 x = 0;
                    foreach( RichLabelCell cell in cells ) {
                        Rectangle rec = new Rectangle( x, e.Bounds.Y, cell.Width, e.Bounds.Height );
                        DrawRichLabelListBoxItem( e, cell.Text, rec, cell.IsDescriptor );
                        x += cell.Width;
                    }
                }
            }
        }

        private void DrawRichLabelListBoxItem( DrawItemEventArgs e, String str, Rectangle rect, Boolean descriptor ) {
            // With SelectionMode.None the control's own colours are used instead of the event's,
            // and the selection highlight is never applied.
            Color backColor = SelectionMode != SelectionMode.None ? e.BackColor : this.BackColor;
            Color foreColor = SelectionMode != SelectionMode.None ? e.ForeColor : this.ForeColor;
            Boolean selected = false;
            if( SelectionMode != SelectionMode.None && (e.State & DrawItemState.Selected) == DrawItemState.Selected ) {
                backColor = SystemColors.Highlight;
                foreColor = SystemColors.HighlightText;
                selected = true;
            }
            //if descriptor,draw his content's text in another color(gray)
            if( descriptor ) {
                foreColor = SystemColors.GrayText;
            }
            // Descriptor cells get an empty keyword, so no keyword colouring appears in them.
            String keyWord = descriptor ? string.Empty : KeyWord;
            using( Brush brush = new SolidBrush( backColor ) )
                e.Graphics.FillRectangle( brush, rect );
            Tuple<String, String[], Int32, Boolean> strResults
                = GraphicsExtensionMethods.CutString( e.Graphics, str, keyWord, Font, rect.Width - 2, CaseSensitive );
            // An index is recorded as not cut the first time it is drawn. Any later draw where
            // CutString's third result differs from the string length marks it true, so in a row
            // of cells one cut cell flags the whole row.
            if( !rows.ContainsKey( e.Index ) )
                rows[e.Index] = false;
            if( strResults.Item3 != str.Length )
                rows[e.Index] = true;
            Color realKeyWordBackColor = KeyWordBackHighlighted ? KeyWordBackColor : backColor;
            // When the row is selected, the highlight background is blended 70% selection and 30%
            // keyword colour. Example: selection (0,0,200) with yellow (255,255,0) gives
            // (76,76,140), since 0.3*255 = 76.5 truncates to 76 and 0.7*200 = 140.
            if( KeyWordBackHighlighted ) {
                if( selected )
                    realKeyWordBackColor = Color.FromArgb(
                        (Int32) (0.7 * backColor.R + 0.3 * realKeyWordBackColor.R),
                        (Int32) (0.7 * backColor.G + 0.3 * realKeyWordBackColor.G),
                        (Int32) (0.7 * backColor.B + 0.3 * realKeyWordBackColor.B)
                        );
            }
            Color realTextBackColor = TextBackHighlighted ? TextBackColor : backColor;
            // The same 70/30 blend is applied to the text background of a selected row.
            if( TextBackHighlighted ) {
                if( selected )
                    realTextBackColor = Color.FromArgb(
                        (Int32) (0.7 * backColor.R + 0.3 * realTextBackColor.R),
                        (Int32) (0.7 * backColor.G + 0.3 * realTextBackColor.G),
                        (Int32) (0.7 * backColor.B + 0.3 * realTextBackColor.B)
                        );
            }
            Point pos = new Point( rect.X + 1, rect.Y );
            e.Graphics.DrawStringWithKeyWord( keyWord, strResults, CaseSensitive, Font, pos, Underline, foreColor, realTextBackColor, KeyWordColor, realKeyWordBackColor );
        }

        protected override void OnSelectedIndexChanged( EventArgs e ) {
            base.OnSelectedIndexChanged( e );
            // Shows the selected item's full text when that row was recorded as cut, and hides the
            // tooltip otherwise.
            if( ShouldShowToolTip( SelectedIndex ) )
                this.toolTip.Show( ItemText( SelectedItem ), this );
            else
                this.toolTip.Hide( this );
        }

        protected override void OnGotFocus( EventArgs e ) {
            base.OnGotFocus( e );
            // Re-evaluated on focus, so returning to the list shows the tooltip again for a cut
            // selected row.
            if( ShouldShowToolTip( SelectedIndex ) )
                this.toolTip.Show( ItemText( SelectedItem ), this );
            else
                this.toolTip.Hide( this );
        }

        /// <summary>The text of an item: a row of cells gives the texts of its cells.</summary>
        private static String ItemText( Object item ) {
            // A row of cells joins its cells' texts with single spaces; any other item uses
            // ToString.
            RichLabelCell[] cells = item as RichLabelCell[];
            return cells == null ? item.ToString() : String.Join( " ", Array.ConvertAll( cells, cell => cell.Text ) );
        }

        protected override void OnLostFocus( EventArgs e ) {
            base.OnLostFocus( e );
            // The tooltip is hidden whenever focus leaves, and OnGotFocus decides again on return.
            toolTip.Hide( this );
        }

        protected override void OnResize( EventArgs e ) {
            base.OnResize( e );
            Int32 minWidth;
            using( Graphics g = this.CreateGraphics() )
                minWidth = (Int32) Math.Ceiling( g.MeasureString( Strings.PAGE_ELLIPSIS, this.Font ).Width ) * 8;
            if( Width < minWidth )
                Width = minWidth;
        }

        protected override void OnVisibleChanged( EventArgs e ) {
            base.OnVisibleChanged( e );
            // Hiding the control also hides any tooltip it is showing.
            if( !Visible )
                toolTip.Hide( this );
        }

        /// <summary>[C#] : Releases the manages and unmanaged resources used by RichLabelListBox</summary>
        /// <param name="disposing">true to release both managed and unmanaged resources</param>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if( this.components != null ) {
                    // Disposing the container also disposes the tooltip, which was created inside
                    // it.
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponents() {
            this.components = new Container();
            this.toolTip = new ToolTip( this.components );
            this.SuspendLayout();
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 5000;
            // Tooltip delays are in milliseconds: 300 before it first appears, 100 between tips,
            // 5000 before it closes.
            this.toolTip.InitialDelay = 300;
            this.toolTip.ReshowDelay = 100;
            this.ResumeLayout( false );
        }
    }
}
