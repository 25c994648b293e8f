using System.Collections.Generic;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// The parts of a text that fit a given width, as (index, length) pieces in order, each
    /// marked as key word or not; Cut tells whether the text was shortened.
    /// </summary>
    public class IndexAndLengthCollection : List<IndexAndLengthCollection.IndexAndLength>
    {
        public IndexAndLengthCollection(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; private set; }

        public bool Cut { get; set; }

        /// <summary>Number of characters of Text covered by the pieces.</summary>
        public int GetTotalLength()
        {
            int total = 0;
            foreach (IndexAndLength part in this)
            {
                total += part.Length;
            }
            return total;
        }

        public struct IndexAndLength
        {
            public IndexAndLength(int index, int length, bool isKeyWord)
                : this()
            {
                Index = index;
                Length = length;
                IsKeyWord = isKeyWord;
            }

            public int Index { get; private set; }

            public int Length { get; private set; }

            public bool IsKeyWord { get; private set; }
        }
    }
}
