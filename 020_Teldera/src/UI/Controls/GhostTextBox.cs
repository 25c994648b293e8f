using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Text box that shows a grey ghost text while it is empty and has no focus.
    /// </summary>
    public class GhostTextBox : TextBox
    {
        private string _ghostText = string.Empty;
        private bool _ghostShown;
        /// <summary>
        /// This colour is replaced by the current ForeColor each time the ghost starts to show.
        /// </summary>
        private Color _textColor = SystemColors.WindowText;

        [Category("Teldera"), DefaultValue(""), Description("The ghost text that's shown when the text box has no focus and no text.")]
        public string GhostText
        {
            get { return _ghostText; }
            set
            {
                _ghostText = value ?? string.Empty;
                if (_ghostShown)
                {
                    base.Text = _ghostText;
                }
                else if (!Focused && Text.Length == 0)
                {
                    ForceToShowGhostText();
                }
            }
        }

        /// <summary>The text typed by the user; empty while the ghost text is shown.</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string RealText
        {
            get { return _ghostShown ? string.Empty : Text; }
            set
            {
                HideGhost();
                Text = value ?? string.Empty;
                // The ghost returns only when the box has no focus.
                if (!Focused && Text.Length == 0)
                {
                    ForceToShowGhostText();
                }
            }
        }

        /// <summary>Clears the text and shows the ghost text.</summary>
        public void ForceToShowGhostText()
        {
            // With no ghost text this only clears the box; _ghostShown stays false.
            if (_ghostText.Length == 0)
            {
                Text = string.Empty;
                return;
            }

            // The colour is saved only when the ghost is not already shown, so a repeated call
            // does not save the grey as the text colour.
            if (!_ghostShown)
            {
                _textColor = ForeColor;
            }
            _ghostShown = true;
            ForeColor = SystemColors.GrayText;
            Text = _ghostText;
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // The ghost is hidden before the base call, so GotFocus handlers see an empty box
            // instead of the ghost text.
            HideGhost();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (Text.Length == 0)
            {
                ForceToShowGhostText();
            }
        }

        private void HideGhost()
        {
            if (_ghostShown)
            {
                _ghostShown = false;
                ForeColor = _textColor;
                Text = string.Empty;
            }
        }
    }
}
