/*
 * Combines a GhostIconTextBox with a small label that clears the input, drawing a light gray
 * border around both. The label is shown only while the box's RealText is non-empty, checked on
 * every text change and after auto-completion. Clicking the label empties the text box, and
 * hovering swaps its image between the active and inactive close icons.
 */
namespace Teldera.UI.Controls {
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Teldera.UI.Resources;
    using System.ComponentModel;

    /// <summary>Provides a container control for a Teldera.UI.Controls.GhostIconTextBox and a shortcut label to clear the inputs.</summary>
    public class SearchTextBox : UserControl {
        private IContainer components;
        private GhostIconTextBox ghostIconTextBox;
        private System.Windows.Forms.Label closeIconLabel;

        /// <summary>Initializes a new instance of the SearchTextBox class.</summary>
        public SearchTextBox() {
            // Handlers are attached only after InitializeComponents, because the child controls
            // are created there.
            InitializeComponents();
            this.ghostIconTextBox.IconBox.Image = SearchTextBoxImages.Search;
            this.closeIconLabel.Image = SearchTextBoxImages.CloseInactive;
            this.ghostIconTextBox.TextBox.TextChanged += new EventHandler( TextBox_TextChanged );
            // Visibility is checked again after auto-completion, not only on text changes.
            this.ghostIconTextBox.TextBox.AutoCompletionDone += delegate( Object sender, EventArgs e ) { this.closeIconLabel.Visible = this.ghostIconTextBox.RealText.Length > 0; };
            // Emptying the text raises TextChanged, whose handler then recomputes whether the
            // label stays visible.
            this.closeIconLabel.Click += delegate( Object sender, EventArgs e ) { this.ghostIconTextBox.TextBox.Text = String.Empty; };
            this.closeIconLabel.MouseEnter += new EventHandler( closeIconLabel_MouseEnter );
            this.closeIconLabel.MouseLeave += new EventHandler( closeIconLabel_MouseLeave );
        }

        [Browsable( false ),
        DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public GhostIconTextBox GhostIconTextBox {
            get { return this.ghostIconTextBox; }
        }

        [Browsable( false ),
        DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public Label ClearSearchIconLabel {
            get { return this.closeIconLabel; }
        }

        /// <summary>
        /// The default matches the Window colour set in InitializeComponents, so the designer does
        /// not serialize an unchanged value.
        /// </summary>
        [DefaultValue( typeof( Color ), "Window" )]
        public override Color BackColor {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        [Category( "Teldera" ),
        DefaultValue( "" ),
        Description( "The ghost text that's shown when the text box has no focus and no text." )]
        public String GhostText {
            get { return this.ghostIconTextBox.GhostText; }
            set { this.ghostIconTextBox.GhostText = value; }
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.Paint event.</summary>
        /// <param name="e">A System.Windows.Forms.PaintEventArgs that contains the event data.</param>
        protected override void OnPaint( PaintEventArgs e ) {
            base.OnPaint( e );
            // Width - 1 and Height - 1 are needed because DrawRectangle covers its right and
            // bottom edge pixels, so full size would draw those lines outside the control.
            e.Graphics.DrawRectangle( Pens.LightGray, new Rectangle( 0, 0, Width - 1, Height - 1 ) );
        }

        /// <summary>[C#] : Raises the System.Windows.Forms.Control.Resize event.</summary>
        /// <param name="e">An System.EventArgs that contains the event data.</param>
        protected override void OnResize( EventArgs e ) {
            base.OnResize( e );
            // Invalidating on resize repaints the border at the new size instead of leaving the
            // old lines behind.
            this.Invalidate();
        }

        private void TextBox_TextChanged( object sender, EventArgs e ) {
            // Visibility follows the length of RealText, not the inner TextBox's Text.
            this.closeIconLabel.Visible = this.ghostIconTextBox.RealText.Length > 0;
        }

        private void closeIconLabel_MouseLeave( object sender, EventArgs e ) {
            this.closeIconLabel.Image = SearchTextBoxImages.CloseInactive;
        }

        private void closeIconLabel_MouseEnter( object sender, EventArgs e ) {
            this.closeIconLabel.Image = SearchTextBoxImages.CloseActive;
        }

        /// <summary>[C#] : Releases the manages and unmanaged resources used by SearchTextBox</summary>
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
            this.closeIconLabel = new System.Windows.Forms.Label();
            this.ghostIconTextBox = new Teldera.UI.Controls.GhostIconTextBox();
            this.SuspendLayout();
            // 
            // closeIconLabel
            // 
            this.closeIconLabel.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Right)));
            this.closeIconLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.closeIconLabel.Location = new System.Drawing.Point( 188, 3 );
            this.closeIconLabel.Name = "closeIconLabel";
            this.closeIconLabel.Size = new System.Drawing.Size( 16, 16 );
            this.closeIconLabel.TabIndex = 1;
            // 
            // ghostIconTextBox
            // 
            this.ghostIconTextBox.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            this.ghostIconTextBox.Location = new System.Drawing.Point( 1, 1 );
            this.ghostIconTextBox.Name = "ghostIconTextBox";
            this.ghostIconTextBox.Size = new System.Drawing.Size( 180, 20 );
            this.ghostIconTextBox.TabIndex = 2;
            // 
            // SearchTextBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            // Window is the same colour that the BackColor DefaultValue declares.
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add( this.closeIconLabel );
            this.Controls.Add( this.ghostIconTextBox );
            this.Name = "SearchTextBox";
            this.Size = new System.Drawing.Size( 210, 22 );
            this.ResumeLayout( false );
        }
    }
}
