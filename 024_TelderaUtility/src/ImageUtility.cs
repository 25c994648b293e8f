namespace Teldera.Utility {
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    ///     Image helpers.
    /// </summary>
    public static class ImageUtility {

        private const int SHELL_ICON_SIZE = 16;

        /// <summary>
        ///     A copy of the image with the overlay drawn over it, scaled to the image's size.
        /// </summary>
        public static Image GenerateOverlay(Image image, Image overlay) {
            ArgumentValidator.ValidateNotNull(image, "image");
            ArgumentValidator.ValidateNotNull(overlay, "overlay");
            Bitmap result = new Bitmap(image);
            using (Graphics graphics = Graphics.FromImage(result)) {
                graphics.DrawImage(overlay, new Rectangle(0, 0, result.Width, result.Height));
            }
            return result;
        }

        /// <summary>
        ///     The frames of an animated image (or its one frame).
        /// </summary>
        public static Bitmap[] GetFrames(Image image) {
            ArgumentValidator.ValidateNotNull(image, "image");
            FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);
            int count = image.GetFrameCount(dimension);
            Bitmap[] frames = new Bitmap[count];
            for (int i = 0; i < count; i++) {
                image.SelectActiveFrame(dimension, i);
                frames[i] = new Bitmap(image);
            }
            image.SelectActiveFrame(dimension, 0);
            return frames;
        }

        /// <summary>
        ///     The icon of a file type at the given size. The shell's icons can't be had here: a blank
        ///     placeholder of that size stands in for them.
        /// </summary>
        public static Image GetIconImage(string extension, int size) {
            return new Bitmap(size, size);
        }

        /// <summary>
        ///     The small shell icon of a file type (a blank placeholder, see <see cref="GetIconImage"/>).
        /// </summary>
        public static Image GetShellIconImage(string extension) {
            return GetIconImage(extension, SHELL_ICON_SIZE);
        }
    }
}
