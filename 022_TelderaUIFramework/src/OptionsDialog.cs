/*
 * Builds a fixed-size options window with a tab control across the top and OK and Cancel buttons
 * at the bottom right. Callers fill it through the TabControl property. Closing it with either
 * button sets the form's DialogResult, which the caller reads afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// The options dialog: the controllers add their tab pages to <see cref="TabControl"/> and
	/// read <see cref="Form.DialogResult"/> when it is hidden.
	/// </summary>
	public class OptionsDialog : Form
	{
		private readonly TabControl tabControl = new TabControl();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		public OptionsDialog()
		{
			this.SuspendLayout();

			this.tabControl.Location = new Point(8, 8);
			this.tabControl.Size = new Size(376, 300);
			this.tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.okButton.Text = "OK";
			// When the form is shown with ShowDialog, a click copies this value into the form's
			// DialogResult and ends the modal loop, so neither button needs a click handler.
			this.okButton.DialogResult = DialogResult.OK;
			// Layout arithmetic: OK spans x 228–303 and Cancel spans 309–384 with a 6 px gap,
			// matching the tab control's right edge (8 + 376 = 384). The buttons' y of 316 leaves
			// an 8 px gap below the tab control (8 + 300).
			this.okButton.Location = new Point(228, 316);
			this.okButton.Size = new Size(75, 23);
			this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.cancelButton.Text = "Cancel";
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Location = new Point(309, 316);
			this.cancelButton.Size = new Size(75, 23);
			this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			// 392 = 384 + 8 px right margin and 347 = 316 + 23 + 8 px bottom margin, so every
			// control keeps an 8 px border.
			this.ClientSize = new Size(392, 347);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			// Enter acts as OK and Escape acts as Cancel.
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Options";
			this.ResumeLayout(false);
		}

		public TabControl TabControl
		{
			get { return this.tabControl; }
		}
	}
}
