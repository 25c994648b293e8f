using System;
using System.ComponentModel;
using System.Drawing;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Icon text box that shows a grey ghost text while it is empty and has no focus.
    /// </summary>
    public class GhostIconTextBox : IconTextBox
    {
        private string _ghostText = string.Empty;
        private bool _ghostShown;
        private Color _textColor;

        public GhostIconTextBox()
        {
            // The colour is taken once, at construction; hiding the ghost text always restores
            // this colour.
            _textColor = TextBox.ForeColor;
            TextBox.GotFocus += delegate { HideGhost(); };
            TextBox.LostFocus += delegate { ShowGhostIfEmpty(); };
        }

        [Category("Teldera"), DefaultValue(""), Description("The ghost text that's shown when the text box has no focus and no text.")]
        public string GhostText
        {
            get { return _ghostText; }
            set
            {
                _ghostText = value ?? string.Empty;
                if (_ghostShown)
                {
                    // While the ghost is shown, a new ghost text replaces it at once.
                    TextBox.SetTextSilent(_ghostText);
                }
                else
                {
                    ShowGhostIfEmpty();
                }
            }
        }

        /// <summary>The text typed by the user; empty while the ghost text is shown.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string RealText
        {
            // The ghost text is never returned as typed text.
            get { return _ghostShown ? string.Empty : TextBox.Text; }
            set
            {
                // The ghost is hidden first, so the new value is not mixed up with it. The ghost
                // comes back only if the value is empty and the box has no focus.
                HideGhost();
                TextBox.Text = value ?? string.Empty;
                ShowGhostIfEmpty();
            }
        }

        private void HideGhost()
        {
            if (_ghostShown)
            {
                _ghostShown = false;
                TextBox.ForeColor = _textColor;
                TextBox.SetTextSilent(string.Empty);
            }
        }

        private void ShowGhostIfEmpty()
        {
            // An empty ghost text is never shown, and a focused box never shows the ghost.
            if (!_ghostShown && !TextBox.Focused && TextBox.Text.Length == 0 && _ghostText.Length > 0)
            {
                _ghostShown = true;
                TextBox.ForeColor = SystemColors.GrayText;
                TextBox.SetTextSilent(_ghostText);
            }
        }
    }
}
