using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Controls
{
    /// <summary>
    /// Shows a shared link with its description, to copy or to send by e-mail.
    /// </summary>
    public class LinkShareForm : Form
    {
        private readonly Label _descriptionLabel = new Label { Left = 12, Top = 12, Width = 376, Height = 32 };
        private readonly TextBox _linkTextBox = new TextBox { Left = 12, Top = 48, Width = 376, ReadOnly = true };

        public LinkShareForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 116);
            var copy = new Button { Text = "Copy", Left = 12, Top = 82 };
            copy.Click += (sender, e) => Clipboard.SetText(Link ?? string.Empty);
            var mail = new Button { Text = "E-mail", Left = 93, Top = 82 };
            mail.Click += (sender, e) => Process.Start(string.Format("mailto:?subject={0}&body={1}",
                Uri.EscapeDataString(MailSubject ?? string.Empty), Uri.EscapeDataString(Link ?? string.Empty)));
            var close = new Button { Text = "Close", Left = 313, Top = 82, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { _descriptionLabel, _linkTextBox, copy, mail, close });
            CancelButton = close;
        }

        public string Link
        {
            get { return _linkTextBox.Text; }
            set { _linkTextBox.Text = value; }
        }

        public string LinkDescription
        {
            get { return _descriptionLabel.Text; }
            set { _descriptionLabel.Text = value; }
        }

        public string MailSubject { get; set; }
    }
}
