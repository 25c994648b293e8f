using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Teldera.UI.Resources
{
    /// <summary>
    /// The tree ships no art: every image and icon of the resource classes is a blank
    /// (transparent) placeholder of the size the callers expect, made here in code.
    /// </summary>
    internal static class Placeholder
    {
        public static Bitmap Image(int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);
            }
            return bitmap;
        }

        /// <summary>A blank icon, built as a one-image .ico stream (32 bpp, all transparent).</summary>
        public static Icon Icon(int size)
        {
            int pixelBytes = size * size * 4;
            int maskStride = ((size + 31) / 32) * 4;
            int maskBytes = maskStride * size;
            int imageBytes = 40 + pixelBytes + maskBytes;

            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            // ICONDIR
            w.Write((short)0);
            w.Write((short)1);
            w.Write((short)1);
            // ICONDIRENTRY
            w.Write((byte)(size >= 256 ? 0 : size));
            w.Write((byte)(size >= 256 ? 0 : size));
            w.Write((byte)0);
            w.Write((byte)0);
            w.Write((short)1);
            w.Write((short)32);
            w.Write(imageBytes);
            w.Write(6 + 16);
            // BITMAPINFOHEADER (height counts the XOR and AND bitmaps)
            w.Write(40);
            w.Write(size);
            w.Write(size * 2);
            w.Write((short)1);
            w.Write((short)32);
            w.Write(0);
            w.Write(pixelBytes + maskBytes);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(0);
            w.Write(new byte[pixelBytes]);
            byte[] mask = new byte[maskBytes];
            for (int i = 0; i < mask.Length; i++)
            {
                mask[i] = 0xFF;
            }
            w.Write(mask);
            w.Flush();
            stream.Position = 0;
            return new System.Drawing.Icon(stream);
        }
    }
}
