/*
 * Dialog over the configuration controller's account list. After every button action the list is
 * reloaded, so it shows the controller's state after each change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Teldera.Plugin.DataSource.Roughneck.Configuration
{
	/// <summary>
	/// Lists the accounts: switch to one, sign in again, add or delete one.
	/// </summary>
	public class AccountManagementForm : Form
	{
		private readonly ConfigurationController controller;
		private readonly ListBox accountList = new ListBox { Bounds = new Rectangle(12, 12, 190, 150) };

		public AccountManagementForm(ConfigurationController controller)
		{
			this.controller = controller;

			Text = "Roughneck Accounts";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 174);
			Controls.Add(accountList);

			AddButton(0, "Switch to", delegate { controller.SwitchAccount(Selected); });
			// Passing the selected name opens the sign-in form with that account name fixed.
			AddButton(1, "Sign in...", delegate { controller.ShowConfigurationForm(this, Selected); });
			AddButton(2, "Add...", delegate { controller.ShowConfigurationForm(this, null); });
			AddButton(3, "Delete", delegate
			{
				if (MessageBox.Show(this, String.Format("Delete the account '{0}' and its data from this computer?", Selected),
					Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
				{
					controller.DeleteAccount(Selected);
				}
			});
			Button close = AddButton(4, "Close", delegate { Close(); });
			// Esc closes the dialog through the Close button.
			CancelButton = close;

			FillList();
		}

		private string Selected
		{
			get { return accountList.SelectedItem as string; }
		}

		private Button AddButton(int row, string text, Action action)
		{
			var button = new Button { Text = text, Bounds = new Rectangle(210, 12 + row * 30, 78, 23) };
			button.Click += delegate
			{
				// Rows 0 and 1, Switch to and Sign in, run only while an account is selected; Add,
				// Delete and Close run without one.
				if (Selected != null || row >= 2)
				{
					action();
					FillList();
				}
			};
			Controls.Add(button);
			return button;
		}

		private void FillList()
		{
			accountList.Items.Clear();
			foreach (string name in controller.AccountNames)
			{
				accountList.Items.Add(name);
			}
			// The current account is selected again after each reload.
			accountList.SelectedItem = controller.AccountName;
		}
	}
}
