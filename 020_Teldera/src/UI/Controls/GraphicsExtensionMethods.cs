using System;
using System.Collections.Generic;
using System.Drawing;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Tuple form of <see cref="LightweightControlHelper"/>, used by RichLabel and
    /// RichLabelListBox: (text kept, pieces alternating plain/key word starting with plain,
    /// number of characters kept, whether the text was cut).
    /// </summary>
    public static class GraphicsExtensionMethods
    {
        public static Tuple<string, string[], int, bool> CutString(Graphics g, string text, string keyWord, Font font, int width, bool caseSensitive)
        {
            IndexAndLengthCollection parts = LightweightControlHelper.FindIndiciesOfHighlightedText(g, text, keyWord, font, width, caseSensitive);
            List<string> pieces = new List<string>();
            foreach (IndexAndLengthCollection.IndexAndLength part in parts)
            {
                // keep plain pieces at even and key word pieces at odd positions
                if (part.IsKeyWord == (pieces.Count % 2 == 0))
                {
                    pieces.Add(string.Empty);
                }
                pieces.Add(parts.Text.Substring(part.Index, part.Length));
            }
            int kept = parts.GetTotalLength();
            return Tuple.Create(parts.Text.Substring(0, kept), pieces.ToArray(), kept, parts.Cut);
        }

        public static void DrawStringWithKeyWord(this Graphics g, string keyWord, Tuple<string, string[], int, bool> cut, bool caseSensitive, Font font, Point location,
            bool underline, Color foreColor, Color textBackColor, Color keyWordColor, Color keyWordBackColor)
        {
            IndexAndLengthCollection parts = new IndexAndLengthCollection(cut.Item1) { Cut = cut.Item4 };
            int index = 0;
            for (int i = 0; i < cut.Item2.Length; i++)
            {
                if (cut.Item2[i].Length > 0)
                {
                    parts.Add(new IndexAndLengthCollection.IndexAndLength(index, cut.Item2[i].Length, i % 2 == 1));
                    index += cut.Item2[i].Length;
                }
            }
            LightweightControlHelper.DrawHighlightedText(g, keyWord, parts, caseSensitive, font, location, underline, foreColor, textBackColor, keyWordColor, keyWordBackColor);
        }
    }
}
