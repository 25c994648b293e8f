/*
 * Manages the Box.net configuration dialog. Before showing it, Configure validates any stored
 * token. The Authenticate button runs the sign-in sequence, and every AuthTokenChanged event
 * refreshes the form's account text and OK button.
 */
using System;
using System.Windows.Forms;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// This class represents the Teldera.Plugin.DataSource.BoxnetConfigurationController
    /// </summary>
    public class BoxnetConfigurationController
    {
        #region Fields

        private readonly AuthenticationController _authenticationController;
        private readonly BoxnetConfigurationForm _form;

        #endregion

        #region Constructor

        public BoxnetConfigurationController(AuthenticationController authenticationController)
        {
            _authenticationController = authenticationController;
            _form = new BoxnetConfigurationForm();
            _form.AuthenticateBtn.Click += (sender, e) => _authenticationController.ShowAuthenticationDialog(_form);
            _authenticationController.AuthTokenChanged +=
                    new EventHandler<AuthTokenChangedEventArgs>(
                        (sender, e) => RefreshForm());
        }
        
        #endregion

        #region Public methods

        public void Configure(IWin32Window owner)
        {
            // An invalid token is cleared through the setter, whose AuthTokenChanged event
            // refreshes the form to "No credentials". A valid or missing token refreshes the form
            // directly.
            if (_authenticationController.AuthToken != null && !_authenticationController.IsAuthTokenValid(owner))
            {
                _authenticationController.AuthToken = null;
            }
            else
            {
                RefreshForm();
            }

            _form.ShowDialog(owner);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Shows the signed-in user's email and enables OK only when a token is present; without
        /// one, OK is disabled.
        /// </summary>
        private void RefreshForm()
        {
            if (_authenticationController.AuthToken != null)
            {
                _form.AuthenticationInfo.Text = _authenticationController.AuthToken.User.Email;
                _form.OkBtn.Enabled = true;
                return;
            }
            else if (_authenticationController.AuthToken == null)
            {
                _form.AuthenticationInfo.Text = "No credentials";
            }

            _form.OkBtn.Enabled = false;
        }
        
        #endregion
    }
}
