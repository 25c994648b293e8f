using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>The colours of the user interface.</summary>
    public static class Colors
    {
        public static readonly Color White = Color.White;

        public static readonly Color Cream = Color.FromArgb(255, 253, 240);

        /// <summary>Gradient colours of the sidebar's top and bottom bars.</summary>
        public static class Sidebar
        {
            public static readonly Color Top = Color.FromArgb(70, 70, 70);
            public static readonly Color TopLight = Color.FromArgb(110, 110, 110);
            public static readonly Color TopDark = Color.FromArgb(35, 35, 35);
            public static readonly Color Bottom = Color.FromArgb(70, 70, 70);
            public static readonly Color BottomLight = Color.FromArgb(110, 110, 110);
            public static readonly Color BottomDark = Color.FromArgb(35, 35, 35);
        }

        /// <summary>Colours of the list views.</summary>
        public static class GenericListView
        {
            public static readonly Color RowSelection = Color.FromArgb(200, 221, 242);
            public static readonly Color RowHighlight = Color.FromArgb(232, 241, 250);
            public static readonly Color TextHightlight = Color.FromArgb(255, 140, 0);
        }
    }
}
