using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>
    /// Images of the home page. The art is not in the tree: blank placeholders.
    /// </summary>
    public static class HomePageImages
    {
        private static readonly Image icon = new Bitmap(48, 48);
        private static readonly Image tabTitle = new Bitmap(32, 32);

        /// <summary>The home page's icon.</summary>
        public static Image Icon
        {
            get { return icon; }
        }

        /// <summary>The header image of the item list while the home page shows.</summary>
        public static Image TabTitle
        {
            get { return tabTitle; }
        }
    }
}
