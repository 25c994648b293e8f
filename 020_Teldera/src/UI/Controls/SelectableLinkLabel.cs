namespace Teldera.UI.Controls {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>[2.0] : Provides a Windows link label control that can be marked as selected programmatically.</summary>
    public class SelectableLinkLabel : LinkLabel {
        private bool m_selected;
        private Color oldBackColor;
        private Color oldLinkColor;

        /// <summary>[C#] : Initializes a new instance of the SelectableLinkLabel class.</summary>
        public SelectableLinkLabel()
            : base() {
        }

        /// <summary>
        /// [C#] : Gets or sets a value indicating whether this link label is marked as selected.
        /// False by default.
        /// </summary>
        [DefaultValue( false )]
        public Boolean Selected {
            get { return this.m_selected; }
            set {
                // Colours are saved or restored only on a real change; selecting twice would
                // otherwise save the highlight colours as the originals.
                if( this.m_selected != value ) {
                    this.m_selected = value;
                    if( this.m_selected ) {
                        // The colours in effect at selection are restored on deselect, so
                        // BackColor or LinkColor changes made while selected are lost.
                        this.oldBackColor = this.BackColor;
                        this.oldLinkColor = this.LinkColor;
                        this.BackColor = SystemColors.Highlight;
                        this.LinkColor = SystemColors.HighlightText;
                    } else {
                        this.BackColor = this.oldBackColor;
                        this.LinkColor = this.oldLinkColor;
                    }
                }
            }
        }
    }
}
