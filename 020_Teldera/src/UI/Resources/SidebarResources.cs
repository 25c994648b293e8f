using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>Images of the sidebar (blank placeholders).</summary>
    public static class SidebarResources
    {
        /// <summary>The vertical product name on the sliver.</summary>
        public static Image SliverText { get { return Placeholder.Image(20, 111); } }
    }
}
