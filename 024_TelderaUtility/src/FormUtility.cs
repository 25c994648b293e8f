namespace Teldera.Utility {
    using System.Windows.Forms;

    /// <summary>
    ///     Form helpers.
    /// </summary>
    public static class FormUtility {

        /// <summary>
        ///     True when the form's top-left corner lies on one of the screens.
        /// </summary>
        public static bool IsTopLeftOnScreen(Form form) {
            ArgumentValidator.ValidateNotNull(form, "form");
            foreach (Screen screen in Screen.AllScreens) {
                if (screen.WorkingArea.Contains(form.Location)) {
                    return true;
                }
            }
            return false;
        }
    }
}
