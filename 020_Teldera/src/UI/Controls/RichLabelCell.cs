namespace Teldera.UI.Controls {
    using System;

    /// <summary>[C#] : Represents a cell in a rich label list box.</summary>
    public class RichLabelCell {
        /// <summary>
        /// One column of a RichLabelListBox row. A descriptor cell is drawn gray with no keyword
        /// highlight, and the first cell's Width is overwritten at draw time.
        /// </summary>
        private String text;
        private Int32 width;
        private Boolean descriptor;

        /// <summary>[C#] : Initializes a new instance of the RichLabelCell class.</summary>
        public RichLabelCell() {
        }

        /// <summary>[C#] : Gets or sets the text of this cell</summary>
        public String Text {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>[C#] : Gets or sets the width of this cell.</summary>
        public Int32 Width {
            get { return this.width; }
            set { this.width = value; }
        }

        /// <summary>[C#] : Gets or sets a value indicating whether this cell is descriptor or content.</summary>
        public Boolean IsDescriptor {
            get { return this.descriptor; }
            set { this.descriptor = value; }
        }
    }
}
