/*
 * Modal "Connecting" window that fetches a Box.net ticket on a worker thread.
 * ShowDialogAndGetTicket clears _waitTimeout, starts the thread and shows the dialog. The thread
 * stores the ticket, or null on failure, sets _waitTimeout and closes the form via Invoke. Until
 * then FormClosing cancels user closes. When the window is used non-modally, _waitTimeout keeps
 * its initial true, so closing is never blocked.
 */
using System;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public partial class AuthenticationWaitDialog : Form
    {
        #region Fields

        /// <summary>
        /// Starts true so a plain Show/Close use is not blocked; only ShowDialogAndGetTicket clears
        /// it.
        /// </summary>
        private bool _waitTimeout = true;

        private System.Threading.Timer _timer;
        private string _ticket;

        #endregion

        #region Constructor

        public AuthenticationWaitDialog()
        {
            InitializeComponent();

            Icon = GeneralResources.Teldera;
            FormClosing += AuthenticationWaitDialog_FormClosing;
        }

        #endregion

        #region Public methods

        public string ShowDialogAndGetTicket()
        {
            _waitTimeout = false;

            try
            {
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        System.Threading.Thread.Sleep(100);
                        _ticket = BoxnetApi.GetTicket();
                    }
                    catch (Exception)
                    {
                        _ticket = null;
                    }
                    finally
                    {
                        _waitTimeout = true;
                        // Invoke needs a window handle, which ShowDialog creates on the UI thread,
                        // so the worker waits for it in 10 ms steps.
                        while (!IsHandleCreated)
                            System.Threading.Thread.Sleep(10);
                        Invoke(new EventHandler((e, d) => Close()));
                    }
                }).Start();
            }
            catch
            {
            }

            ShowDialog();

            // An empty ticket is reported as null, just like a failed request.
            if (string.IsNullOrEmpty(_ticket))
                return null;

            return _ticket;
        }
        
        #endregion

        #region Private methods

        private void AuthenticationWaitDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing ||
                e.CloseReason == CloseReason.None)
            {
                // Cancel the close by the user until it is done by the waiting thread
                if (!_waitTimeout)
                    e.Cancel = true;
            }
        }
        
        #endregion
    }
}
