using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>Images of the items tab (blank placeholders).</summary>
    public static class ItemsTabResources
    {
        public static Image Search { get { return Placeholder.Image(16, 16); } }

        public static Image Contact { get { return Placeholder.Image(16, 16); } }
    }
}
