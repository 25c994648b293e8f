using System.Windows.Forms;

namespace Teldera.UI.Controls {
	/// <summary>
	/// Form that keeps out of the taskbar, so it vanishes from the desktop when hidden.
	/// </summary>
	public class VanishableForm : Form {
		public VanishableForm() {
			ShowInTaskbar = false;
		}
	}
}
