/*
 * Shows a 16x16 animated loading image at the left, with a message label starting 4 pixels to its
 * right. The label reads "Loading..." until Message changes it.
 */
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// The loading animation with a message beside it.
    /// </summary>
    public class LoadingIndicator : UserControl
    {
        private readonly AnimatedPictureBox _pictureBox = new AnimatedPictureBox();
        private readonly Label _messageLabel = new Label();

        public LoadingIndicator()
        {
            SuspendLayout();
            _pictureBox.Size = new Size(16, 16);
            _pictureBox.Location = new Point(0, 0);
            _pictureBox.Image = LoadingIndicatorResources.LoadingIndicator;

            _messageLabel.AutoSize = false;
            _messageLabel.Location = new Point(20, 0);
            // The width comes from the control's size before the 150x16 size is set below. The
            // right anchor then keeps the label's right edge tied to the control's right edge on
            // later resizes.
            _messageLabel.Size = new Size(Width - 20, 16);
            _messageLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _messageLabel.TextAlign = ContentAlignment.MiddleLeft;
            _messageLabel.Text = "Loading...";

            Controls.Add(_pictureBox);
            Controls.Add(_messageLabel);
            Size = new Size(150, 16);
            ResumeLayout(false);
        }

        public string Message
        {
            get { return _messageLabel.Text; }
            set { _messageLabel.Text = value; }
        }
    }
}
