using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>Images of the drag-in tips (blank placeholders).</summary>
    public static class DragInTipsImages
    {
        public static Image DragDocument { get { return Placeholder.Image(48, 48); } }
    }
}
