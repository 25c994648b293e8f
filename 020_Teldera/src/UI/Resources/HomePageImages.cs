using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>Images of the home page (blank placeholders).</summary>
    public static class HomePageImages
    {
        public static Image Icon { get { return Placeholder.Image(48, 48); } }

        public static Image TabTitle { get { return Placeholder.Image(16, 16); } }
    }
}
