/*
 * A Windows Forms dialog built by InitializeComponent. It tells the user the plugin needs API
 * authorization and shows a link label and a close button.
 */
using System.Windows.Forms;

using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet {
	public partial class ApplicationRestrictedMessageDialog : Form {
		#region Construction

		public ApplicationRestrictedMessageDialog() {
			InitializeComponent();
			this.Icon = GeneralResources.Teldera;
		}

		#endregion
		#region Helpers

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			try {
				// The label's text is passed to Process.Start, which has the shell open it. Any
				// failure is swallowed, so a click never throws out of the dialog.
				System.Diagnostics.Process.Start(this.linkLabel1.Text); //Launch web browser
			} catch { }
		}
		#endregion
	}
}
