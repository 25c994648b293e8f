using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>
    /// Images of the drag-in tips. The art is not in the tree: a blank placeholder.
    /// </summary>
    public static class DragInTipsImages
    {
        private static readonly Image dragDocument = new Bitmap(64, 64);

        /// <summary>A document being dragged in.</summary>
        public static Image DragDocument
        {
            get { return dragDocument; }
        }
    }
}
