using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>
    /// Images of the item list. The art is not in the tree: blank placeholders.
    /// </summary>
    public static class ItemsTabResources
    {
        private static readonly Image search = new Bitmap(32, 32);
        private static readonly Image contact = new Bitmap(16, 16);

        /// <summary>The header image while searching.</summary>
        public static Image Search
        {
            get { return search; }
        }

        /// <summary>The image of a contact row.</summary>
        public static Image Contact
        {
            get { return contact; }
        }
    }
}
