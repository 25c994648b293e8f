using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>The loading indicator animation (a blank single-frame placeholder).</summary>
    public static class LoadingIndicatorResources
    {
        public static Image LoadingIndicator { get { return Placeholder.Image(16, 16); } }
    }
}
