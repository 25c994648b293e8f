using System;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public partial class BoxnetAuthenticationForm : Form
    {
        #region Constructor

        public BoxnetAuthenticationForm()
        {
            InitializeComponent();

            webBrowser.ScriptErrorsSuppressed = true;
            Icon = GeneralResources.Teldera;

            // Tries to focus the page's confirm element after each load; a missing element is
            // ignored.
            webBrowser.DocumentCompleted += (sender, e) =>
                                                {
                                                    try { webBrowser.Document.All["teldera-auth-ok"].Focus(); }
                                                    catch { } // we do not mind it's failling, since this is a bonus feature
                                                };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Starts navigation and then shows the page modally; it returns only
        /// when the form closes.
        /// </summary>
        public void Navigate(string url, IWin32Window owner)
        {
            try
            {
                if (url != null && !string.IsNullOrEmpty(url.Trim()))
                {
                    webBrowser.Navigate(url);
                }
            }
            catch
            {
            }

            ShowDialog(owner);
        }
        
        #endregion
    }
}
