/*
 * Event data carrying the AuthToken that AuthenticationController has just assigned; the token is
 * fixed at construction and may be null when credentials are cleared.
 */
using System;
using Teldera.Plugin.DataSource.Boxnet.Api;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class AuthTokenChangedEventArgs : EventArgs
    {
        #region Fields

        private readonly AuthToken _authToken;

        #endregion

        #region Constructor

        public AuthTokenChangedEventArgs(AuthToken authToken)
        {
            _authToken = authToken;
        }

        #endregion

        #region Properties

        public AuthToken AuthToken
        {
            get { return _authToken; }
        }

        #endregion
    }
}
