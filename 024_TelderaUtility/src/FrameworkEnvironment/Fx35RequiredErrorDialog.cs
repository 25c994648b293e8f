namespace Teldera.Utility.FrameworkEnvironment {
    using System.Windows.Forms;

    /// <summary>
    ///     Tells the user that a module needs a .NET Framework version that is not installed.
    /// </summary>
    public class Fx35RequiredErrorDialog {

        private const string CAPTION = "Teldera";
        private const string MESSAGE = "The module {0} requires a version of the Microsoft .NET Framework that is not installed on this computer. Install it, then start Teldera again to use the module.";

        public void Show(string moduleName) {
            ShowDialog(moduleName);
        }

        public DialogResult ShowDialog(string moduleName) {
            return MessageBox.Show(string.Format(MESSAGE, moduleName), CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
