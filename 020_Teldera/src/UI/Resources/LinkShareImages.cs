using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>Images of the link share buttons (blank placeholders).</summary>
    public static class LinkShareImages
    {
        public static Image CopytoClipboard { get { return Placeholder.Image(16, 16); } }

        public static Image SendMail { get { return Placeholder.Image(16, 16); } }
    }
}
