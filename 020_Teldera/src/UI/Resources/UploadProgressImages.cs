using System.Drawing;

namespace Teldera.UI.Resources
{
    /// <summary>Upload status images (blank placeholders).</summary>
    public static class UploadProgressImages
    {
        public static Image Waiting { get { return Placeholder.Image(16, 16); } }

        public static Image Success { get { return Placeholder.Image(16, 16); } }

        public static Image Cancelled { get { return Placeholder.Image(16, 16); } }

        public static Image Failure { get { return Placeholder.Image(16, 16); } }

        public static Image PartialSuccess { get { return Placeholder.Image(16, 16); } }
    }
}
