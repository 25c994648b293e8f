using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Lightweight one-line label that highlights a key word and cuts the text to its width.
    /// </summary>
    public class LightweightRichLabel : BaseLightweightControl
    {
        private string _keyWord = string.Empty;
        private bool _selected;
        private Color _selectionColor = SystemColors.Highlight;
        private Color _keyWordColor = Color.Red;

        public string KeyWord
        {
            get { return _keyWord; }
            set { _keyWord = value ?? string.Empty; Refresh(); }
        }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; Refresh(); }
        }

        public Color SelectionColor
        {
            get { return _selectionColor; }
            set { _selectionColor = value; Refresh(); }
        }

        public Color KeyWordColor
        {
            get { return _keyWordColor; }
            set { _keyWordColor = value; Refresh(); }
        }

        public bool CaseSensitive { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Color back = _selected ? _selectionColor : BackColor;
            IndexAndLengthCollection parts = LightweightControlHelper.FindIndiciesOfHighlightedText(e.Graphics, Text, _keyWord, Font, Width, CaseSensitive);
            ToolTipText = parts.GetTotalLength() != Text.Length ? Text : string.Empty;
            LightweightControlHelper.DrawHighlightedText(e.Graphics, _keyWord, parts, CaseSensitive, Font,
                new Point(Left, Top + (Height - Font.Height) / 2), false, ForeColor, back, _keyWordColor, back);
        }
    }
}
