using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>General icons and images (blank placeholders, see <see cref="Placeholder"/>).</summary>
    public static class GeneralResources
    {
        private static readonly Icon _teldera = Placeholder.Icon(32);
        private static readonly Icon _telderaUploading = Placeholder.Icon(32);
        private static readonly Icon _telderaUploadingShrinked = Placeholder.Icon(16);
        private static readonly Icon _tag = Placeholder.Icon(48);

        public static Icon Teldera { get { return _teldera; } }

        public static Icon TelderaUploading { get { return _telderaUploading; } }

        public static Icon TelderaUploadingShrinked { get { return _telderaUploadingShrinked; } }

        public static Icon Tag { get { return _tag; } }

        public static Image Accept { get { return Placeholder.Image(16, 16); } }

        public static Image Copy { get { return Placeholder.Image(16, 16); } }

        public static Image Cut { get { return Placeholder.Image(16, 16); } }

        public static Image Search { get { return Placeholder.Image(16, 16); } }

        public static Image Warning16 { get { return Placeholder.Image(16, 16); } }

        public static Image Warning32 { get { return Placeholder.Image(32, 32); } }
    }
}
