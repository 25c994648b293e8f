using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>The fonts of the user interface.</summary>
    public static class Fonts
    {
        public static readonly Font Primary = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Regular);

        public static readonly Font PrimaryBold = new Font(FontFamily.GenericSansSerif, 8.25f, FontStyle.Bold);
    }
}
