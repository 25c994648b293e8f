/*
 * Collects the three fields and hands them to ConfigurationController.SignIn. Only a successful
 * sign-in sets the dialog result, which closes the modal form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace Teldera.Plugin.DataSource.Roughneck.Configuration
{
	/// <summary>
	/// Sign-in form: account name, user name and password. OK signs in through the configuration
	/// controller; a failed sign-in shows its message and keeps the form open.
	/// </summary>
	public class ConfigurationForm : Form
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(ConfigurationForm));

		private readonly ConfigurationController controller;
		private readonly TextBox accountTextBox = new TextBox();
		private readonly TextBox userTextBox = new TextBox();
		private readonly TextBox passwordTextBox = new TextBox { UseSystemPasswordChar = true };
		/// <summary>
		/// The OK button has no DialogResult of its own, so clicking it does not by itself close
		/// the form.
		/// </summary>
		private readonly Button okButton = new Button { Text = "Sign in" };
		private readonly Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

		public ConfigurationForm(ConfigurationController controller, string accountName)
		{
			this.controller = controller;

			Text = "Roughneck Sign In";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 132);

			AddRow(0, "Account name:", accountTextBox);
			AddRow(1, "User name:", userTextBox);
			AddRow(2, "Password:", passwordTextBox);
			// Signing in again to a listed account keeps its name fixed, so the new token replaces
			// that account's stored entry.
			if (accountName != null)
			{
				accountTextBox.Text = accountName;
				accountTextBox.ReadOnly = true;
			}

			okButton.SetBounds(132, 100, 75, 23);
			cancelButton.SetBounds(213, 100, 75, 23);
			okButton.Click += OnOkClick;
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void AddRow(int row, string caption, TextBox textBox)
		{
			Controls.Add(new Label { Text = caption, Bounds = new Rectangle(12, 15 + row * 28, 90, 20) });
			// Rows are 28 pixels apart, with each label 3 pixels below its box: row 2 puts the box
			// at 68 and its label at 71.
			textBox.SetBounds(108, 12 + row * 28, 180, 20);
			Controls.Add(textBox);
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// The account and user names are checked and passed trimmed; the password is passed as
			// typed and may be empty.
			if (accountTextBox.Text.Trim().Length == 0 || userTextBox.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Please enter an account name and a user name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;
				controller.SignIn(accountTextBox.Text.Trim(), userTextBox.Text.Trim(), passwordTextBox.Text);
				// Setting DialogResult on a modal form closes it.
				DialogResult = DialogResult.OK;
			}
			catch (Exception exception)
			{
				// On failure the form stays open with the entered values for another try.
				logger.Error("Sign in failed", exception);
				MessageBox.Show(this, "Could not sign in to Roughneck." + Environment.NewLine + exception.Message, Text,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// The cursor is restored whether the sign-in succeeded or threw.
				Cursor = Cursors.Default;
			}
		}
	}
}
