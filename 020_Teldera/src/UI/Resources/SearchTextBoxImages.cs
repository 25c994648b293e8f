/*
 * Hands out blank transparent 16x16 placeholder images for the search box's search and close
 * states, built anew on every property read.
 */
using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>Images of the search text box (blank placeholders).</summary>
    public static class SearchTextBoxImages
    {
        public static Image Search { get { return Placeholder.Image(16, 16); } }

        public static Image CloseActive { get { return Placeholder.Image(16, 16); } }

        public static Image CloseInactive { get { return Placeholder.Image(16, 16); } }
    }
}
