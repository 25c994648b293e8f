/*
 * Runs the Box.net sign-in and checks whether a stored token still works. ShowAuthenticationDialog
 * first gets a ticket through AuthenticationWaitDialog. It then opens BoxnetAuthenticationForm at
 * the auth URL for that ticket, while a background thread polls for a token and closes the form
 * once one exists. After that it fetches the token itself and stores it through the AuthToken
 * property, which raises AuthTokenChanged. The IsAuthTokenValid overloads test a token by
 * requesting account info; only the parameterless one clears the token and raises AuthTokenExpired
 * on an API error.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class AuthenticationController
    {
        #region Fields

        private static readonly ILog _logger = LogManager.GetLogger(typeof(AuthenticationController));
        private readonly object _accessLock = new object();
        private System.Threading.Timer _authTimer;
        private AuthToken _authToken;
        /// <summary>
        /// Set for the whole ShowAuthenticationDialog run and reset in its finally block; while it
        /// is set, further calls return at once.
        /// </summary>
        private bool _inAuthentication;
        private EventHandler<AuthTokenChangedEventArgs> _authTokenChanged;
        private EventHandler _authTokenExpired;

        #endregion

        #region Constructor

        public AuthenticationController(AuthToken authToken)
        {
            _authToken = authToken;
        }

        #endregion

        #region Events

        public event EventHandler<AuthTokenChangedEventArgs> AuthTokenChanged
        {
            add { _authTokenChanged += value; }
            remove { _authTokenChanged -= value; }
        }

        public event EventHandler AuthTokenExpired
        {
            add { _authTokenExpired += value; }
            remove { _authTokenExpired -= value; }
        }

        #endregion

        #region Properties

        public AuthToken AuthToken
        {
            get { return _authToken; }
            // Every assignment raises AuthTokenChanged, including null or the same token, so
            // listeners such as the configuration form refresh each time.
            set
            {
                _authToken = value;
                OnAuthTokenChanged(new AuthTokenChangedEventArgs(_authToken));
            }
        }

        #endregion

        #region Public methods

        public void ShowAuthenticationDialog(IWin32Window owner)
        {
            // The modal dialogs shown below keep processing window messages, so the same UI action
            // can call this method again before the first run ends.
            if (_inAuthentication)
                return;

            _inAuthentication = true;

            try
            {
                string ticket;
                AuthenticationWaitDialog tgf = new AuthenticationWaitDialog();

                try
                {
                    // Blocks until the dialog's worker thread closes it; the result is null when
                    // getting the ticket failed or returned an empty string.
                    ticket = tgf.ShowDialogAndGetTicket();
                }
                catch (Exception exInner)
                {
                    _logger.Error("Authentication unhandled exception", exInner);

                    MessageBox.Show(owner,
                        "Can't connect to Box.net, please check your connection and try again later.",
                        "Authentication");
                    return;
                }
                finally
                {
                    // Closing errors are only logged so that the method can still go on to the
                    // null-ticket check.
                    try
                    {
                        tgf.Close();
                    }
                    catch (Exception exInner)
                    {
                        _logger.Error("AuthenticationWaitDialog.Close error", exInner);
                    }
                }

                if (ticket == null)
                {
                    MessageBox.Show(owner,
                        "Authentication timed out, please check you connection and try again.",
                        "Authentication");
                    return;
                }

                AuthToken authTok = null;

                BoxnetAuthenticationForm baf = new BoxnetAuthenticationForm();

                // Returns without a message; the outer finally still clears the re-entry flag.
                if (baf.IsDisposed)
                    return;

                Thread lt = new Thread(NotifyFormThreadProc);

                try
                {
                    // The form and ticket are packed in the order NotifyFormThreadProc unpacks
                    // them: form at index 0, ticket at index 1.
                    lt.Start(new object[] {baf, ticket});
                }
                catch
                {
                }

                // Navigate shows the form modally, so this returns only after the user closes it
                // or the polling thread closes it once a token is available.
                baf.Navigate(string.Format(ApiConstants.BOXNET_AUTH_URL, ticket), owner);

                try
                {
                    // Stops polling when the user closed the form before any token arrived;
                    // failures here are ignored.
                    lt.Abort();
                }
                catch
                {
                }

                try
                {
                    // The token is requested again on this thread because the polling thread does
                    // not hand its result back.
                    authTok = BoxnetApi.GetAuthToken(ticket);
                }
                catch (BoxnetApiException exInner)
                {
                    authTok = null;
                    _logger.Debug("Error occured while getting auth token", exInner);

                    // The restricted case is recognised only by comparing the exception message
                    // text; any other API error returns silently after logging.
                    if (exInner.Message == BoxnetApi.APPLICATION_RESTRICTED)
                    {
                        ApplicationRestrictedMessageDialog dialog = new ApplicationRestrictedMessageDialog();
                        dialog.ShowDialog(owner);
                    }

                    return;
                }
                catch (Exception exInner)
                {
                    authTok = null;
                    _logger.Debug("Error occured while getting auth token", exInner);
                    return;
                }

                AuthToken = authTok;
            }
            finally
            {
                _inAuthentication = false;
            }
        }

        /// <summary>
        /// The lock serialises concurrent checks of the stored token. A BoxnetApiException counts
        /// as an expired token: the token is set to null, which raises AuthTokenChanged, and then
        /// AuthTokenExpired follows. Any other exception returns false and keeps the token.
        /// </summary>
        public bool IsAuthTokenValid()
        {
            lock (_accessLock)
            {
                // check auth token
                if (_authToken == null)
                    return false;

                try
                {
                    // The returned user is not used; only whether the call succeeds matters.
                    User result = BoxnetApi.GetAccountInfo(_authToken.Token);
                }
                catch (BoxnetApiException exInner)
                {
                    _logger.Debug("Error occured while getting account information", exInner);

                    AuthToken = null;
                    OnAuthTokenExpired(EventArgs.Empty);
                    return false;
                }
                catch (Exception exInner)
                {
                    _logger.Error("Error occured while getting account information", exInner);
                    return false;
                }
            }

            return true;
        }

        public bool IsAuthTokenValid(IWin32Window owner)
        {
            return IsAuthTokenValid(owner, _authToken);
        }

        /// <summary>
        /// Shows the wait dialog non-modally while the account-info request blocks the calling
        /// thread. Any failure is logged and returns false, but this overload neither clears the
        /// stored token nor raises events.
        /// </summary>
        public bool IsAuthTokenValid(IWin32Window owner, AuthToken authenticationToken)
        {
            AuthenticationWaitDialog wd = new AuthenticationWaitDialog();

            try
            {
                wd.Show(owner);
                // Forces the dialog to paint before the blocking network call ties up the thread.
                wd.Refresh();


                User result = BoxnetApi.GetAccountInfo(authenticationToken.Token);
            }
            catch (Exception exInner)
            {
                _logger.Debug("Error occured while getting account information", exInner);
                return false;
            }
            finally
            {
                try
                {
                    wd.Close();
                }
                catch (Exception exInner)
                {
                    _logger.Error("AuthenticationWaitDialog.Close error", exInner);
                }
            }
            return true;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Handlers run synchronously on the thread that assigned the token, which can be a non-UI
        /// thread when a caller runs IsAuthTokenValid() there.
        /// </summary>
        protected virtual void OnAuthTokenChanged(AuthTokenChangedEventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (_authTokenChanged != null)
            {
                _authTokenChanged(this, e);
            }
        }

        protected virtual void OnAuthTokenExpired(System.EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            if (_authTokenExpired != null)
            {
                _authTokenExpired(this, e);
            }
        }
        
        #endregion

        /// <summary>
        /// Runs on a background thread. Once a second it retries GetAuthToken for the ticket and
        /// swallows each failure, stopping only when a token is returned or the thread is aborted.
        /// In either case it closes the authentication form through Invoke, so Close runs on the
        /// form's UI thread.
        /// </summary>
        private void NotifyFormThreadProc(object param)
        {
            if (param == null)
                return;

            BoxnetAuthenticationForm baf = (param as object[])[0] as BoxnetAuthenticationForm;
            string ticket = (param as object[])[1] as string;

            // A null or blank ticket returns without closing the form, leaving it to the user.
            if (baf == null || ticket == null || String.IsNullOrEmpty(ticket.Trim()))
                return;

            AuthToken authTok = null;

            try
            {
                do
                {
                    try
                    {
                        Thread.Sleep(1000);

                        authTok = BoxnetApi.GetAuthToken(ticket);
                    }
                    catch
                    {
                    }
                } while (authTok == null);
            }
            catch (Exception)
            {
                // ignore
            }
            finally
            {
                if (!baf.IsDisposed)
                {
                    try
                    {
                        baf.Invoke(new EventHandler((e, sd) => baf.Close()));
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }
        }
    }
}
