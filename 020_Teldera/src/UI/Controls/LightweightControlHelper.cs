using System;
using System.Drawing;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Fits a text into a width (cutting it with an ellipsis) and draws it with its key word
    /// occurrences highlighted.
    /// </summary>
    public static class LightweightControlHelper
    {
        public const string ELLIPSIS = "...";

        private static readonly StringFormat Format = CreateFormat();

        private static StringFormat CreateFormat()
        {
            StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
            format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
            return format;
        }

        public static float MeasureWidth(Graphics g, string text, Font font)
        {
            return string.IsNullOrEmpty(text) ? 0 : g.MeasureString(text, font, int.MaxValue, Format).Width;
        }

        /// <summary>
        /// Splits the part of text that fits width into plain and key word pieces.
        /// </summary>
        public static IndexAndLengthCollection FindIndiciesOfHighlightedText(Graphics g, string text, string keyWord, Font font, int width, bool caseSensitive)
        {
            IndexAndLengthCollection result = new IndexAndLengthCollection(text);
            text = result.Text;

            int length = text.Length;
            if (MeasureWidth(g, text, font) > width)
            {
                result.Cut = true;
                float ellipsisWidth = MeasureWidth(g, ELLIPSIS, font);
                while (length > 0 && MeasureWidth(g, text.Substring(0, length), font) + ellipsisWidth > width)
                {
                    length--;
                }
            }

            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int start = 0;
            if (!string.IsNullOrEmpty(keyWord))
            {
                int found;
                while (start < length && (found = text.IndexOf(keyWord, start, comparison)) >= 0 && found < length)
                {
                    if (found > start)
                    {
                        result.Add(new IndexAndLengthCollection.IndexAndLength(start, found - start, false));
                    }
                    int keyLength = Math.Min(keyWord.Length, length - found);
                    result.Add(new IndexAndLengthCollection.IndexAndLength(found, keyLength, true));
                    start = found + keyLength;
                }
            }

            if (start < length)
            {
                result.Add(new IndexAndLengthCollection.IndexAndLength(start, length - start, false));
            }

            return result;
        }

        /// <summary>
        /// Draws the pieces found by <see cref="FindIndiciesOfHighlightedText"/> from location on.
        /// </summary>
        public static void DrawHighlightedText(Graphics g, string keyWord, IndexAndLengthCollection parts, bool caseSensitive, Font font, Point location,
            bool underline, Color foreColor, Color textBackColor, Color keyWordColor, Color keyWordBackColor)
        {
            float x = location.X;
            using (Font keyWordFont = underline ? new Font(font, font.Style | FontStyle.Underline) : null)
            {
                foreach (IndexAndLengthCollection.IndexAndLength part in parts)
                {
                    string piece = parts.Text.Substring(part.Index, part.Length);
                    Font pieceFont = part.IsKeyWord && keyWordFont != null ? keyWordFont : font;
                    x += DrawPiece(g, piece, pieceFont, x, location.Y,
                        part.IsKeyWord ? keyWordColor : foreColor, part.IsKeyWord ? keyWordBackColor : textBackColor);
                }
            }

            if (parts.Cut)
            {
                DrawPiece(g, ELLIPSIS, font, x, location.Y, foreColor, textBackColor);
            }
        }

        private static float DrawPiece(Graphics g, string piece, Font font, float x, float y, Color foreColor, Color backColor)
        {
            float width = MeasureWidth(g, piece, font);
            using (Brush back = new SolidBrush(backColor))
            {
                g.FillRectangle(back, x, y, width, font.Height);
            }
            using (Brush fore = new SolidBrush(foreColor))
            {
                g.DrawString(piece, font, fore, x, y, Format);
            }
            return width;
        }
    }
}
