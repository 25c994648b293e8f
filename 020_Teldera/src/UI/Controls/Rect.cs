namespace Teldera.UI.Controls {
    using System;
    using System.Drawing;

    /// <summary>Represents a rectangle in the Cartesian (coordinate) plane.</summary>
    public struct Rect {
        /// <summary>
        /// Stores edges rather than a size, and Width and Height are derived from them. Setting
        /// Left or Top therefore changes the size while Right and Bottom stay put.
        /// </summary>
        private Int32 left;
        private Int32 top;
        private Int32 right;
        private Int32 bottom;

        /// <summary>[C#] : Initializes a new instance of the Rect structure.</summary>
        /// <param name="rectangle">Represents a rectangle that is defined by a System.Drawing.Rectangle</param>
        public Rect( Rectangle rectangle )
            : this( rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom ) { }

        /// <summary>[C#] : Initializes a new instance of the Rect structure.</summary>
        /// <param name="left">Contains the x-coordinate of the upper-left corner</param>
        /// <param name="top">Contains the y-coordinate of the upper-left corner</param>
        /// <param name="right">Specifies the x-coordinate of the lower-right corner</param>
        /// <param name="bottom">Specifies the y-coordinate of the lower-right corner</param>
        public Rect( Int32 left, Int32 top, Int32 right, Int32 bottom ) {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>[C#] : Gets or sets the x-coordinate of the upper-left corner of this rectangle.</summary>
        public Int32 Left {
            get { return this.left; }
            set { this.left = value; }
        }

        /// <summary>[C#] : Gets or sets the y-coordinate of the upper-left corner of this rectangle.</summary>
        public Int32 Top {
            get { return this.top; }
            set { this.top = value; }
        }

        /// <summary>[C#] : Gets or sets the x-coordinate of the lower-right corner of this rectangle.</summary>
        public Int32 Right {
            get { return this.right; }
            set { this.right = value; }
        }

        /// <summary>[C#] : Gets or sets the y-coordinate of the lower-right corner of this rectangle.</summary>
        public Int32 Bottom {
            get { return this.bottom; }
            set { this.bottom = value; }
        }

        /// <summary>[C#] : Gets the width of this rectangle.</summary>
        public Int32 Width {
            // Example: Left 10 and Right 110 give 100. No normalisation is done, so a Right below
            // Left gives a negative width.
            get { return this.right - this.left; }
        }

        /// <summary>[C#] : Gets the height of this rectangle.</summary>
        public Int32 Height {
            get { return this.bottom - this.top; }
        }

        /// <summary>[C#] : Converts this structure to a Rectangle structure.</summary>
        /// <returns>the created Rectangle structure</returns>
        public System.Drawing.Rectangle ToRectangle() {
            // FromLTRB rebuilds X, Y, Width and Height from the four edges, the inverse of the
            // Rectangle constructor above.
            return Rectangle.FromLTRB( this.left, this.top, this.right, this.bottom );
        }
    }
}
