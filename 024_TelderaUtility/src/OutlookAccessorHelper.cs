namespace Teldera.Utility {
    using System;
    using log4net;
    using System.IO;
    using System.Diagnostics;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.Win32;

    /// <summary>
    /// Collects mail item information by launching an external message reader.
    /// </summary>
    public class OutlookAccessorHelper
    {
        #region private static OutlookAccessorHelper

        private static readonly ILog _logger = LogManager.GetLogger(typeof(OutlookAccessorHelper));
        /// <summary>
        /// How long GetMailItems waits for the reply after the reader has exited.
        /// </summary>
        private const int REPLY_TIMEOUT_MS = 10000;
        /// <summary>
        /// Single shared instance, created on first access to Instance under _locker.
        /// </summary>
        private static OutlookAccessorHelper _instance;
        private static readonly object _locker = new object();

        #endregion

        #region public OutlookAccessorHelper Instance

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance - thread safe.</value>
        public static OutlookAccessorHelper Instance
        {
            get
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        // The pipe listener is created and initialised before the helper
                        // subscribes to its event.
                        OutlookPipeListener o = new OutlookPipeListener();
                        o.Init("outlookaccessor");
                        _instance = new OutlookAccessorHelper(o);
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Disposes the pipe and clears the instance. The next access to Instance creates a new
        /// listener and helper.
        /// </summary>
        public static void Dispose()
        {
            if (_instance != null)
            {
                _instance._pipe.Dispose();
            }
            _instance = null;
        }
        #endregion

        #region GetMailItemInfos

        /// <summary>
        /// Gets the MailItemInfos.
        /// </summary>
        /// <returns>The mail item infos.</returns>
        public IList<MailItemInfo> GetMailItems()
        {
            return GetMailItems(null);
        }

        public IList<MailItemInfo> GetMailItems(IEnumerable<string> filenames)
        {
            // Reset before the reader is launched, so the wait below ends only after a reply
            // arrives through the pipe, and no earlier call's list is returned for this one.
            _flag = false;
            _collection = new List<MailItemInfo>();
            try
            {
                #region Launch APP

                bool blnOutlook = false;

                // The registry value selects the reader executable. "Outlook 2007" chooses one,
                // and any other value or a missing key chooses the other.
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Teldera Software\Teldera MAPI");
                if (key != null)
                {
                    string value = key.GetValue("Outlook Version") as string;
                    if ("Outlook 2007" == value)
                    {
                        blnOutlook = true;
                    }
                }

                Process p = new Process();
                p.StartInfo.FileName = (blnOutlook ? "TelderaMAPIMessageReader" : "MAPIMessageReader") + ".exe";
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.CreateNoWindow = true;
                // The reader is started from the folder that holds the program's binaries (under Mono the
                // process's main module is the runtime, not the program).
                p.StartInfo.WorkingDirectory = ApplicationPaths.BinFolder;
                if (filenames != null)
                {
                    ArgumentValidator.ValidateListStrings(filenames, "filenames");

                    string strFiles = string.Empty;
                    foreach (string file in filenames)
                    {
                        if (strFiles.Length > 0)
                        {
                            strFiles = strFiles + ";";
                        }
                        // Each name is stripped of embedded quotes, wrapped in quotes and joined
                        // with semicolons. For example, a.msg and b"c.msg become "a.msg";"bc.msg".
                        strFiles += string.Format("\"{0}\"", file == null ? null : file.Replace("\"", string.Empty));
                    }

                    p.StartInfo.Arguments = strFiles;
                }

                p.Start();
                // The reader replies before it exits; after it exits, the call spins until the
                // pipe handler sets _flag, or gives up once the reply is overdue.
                p.WaitForExit();

                //wait until _collection has been populated
                Stopwatch waited = Stopwatch.StartNew();
                do
                {
                } while (!_flag && waited.ElapsedMilliseconds < REPLY_TIMEOUT_MS);
                if (!_flag)
                {
                    throw new TimeoutException("The message reader exited without a reply.");
                }

                #endregion


            }
            catch (Exception ex)
            {
                // Errors are only logged. The caller then receives an empty list.
                _logger.Error("Error getting MailItems.", ex);
            }

            return _collection;
        }
        #endregion
                
        #region private OutlookAccessorHelper(OutlookPipeListener pipe)

        private OutlookAccessorHelper(OutlookPipeListener pipe)
        {
            _pipe = pipe;
            _pipe.OutlookItemsReceived += new EventHandler<OutlookItemsReceivedEventArgs>(pipe_OutlookItemsReceived);
        }
        #endregion

        #region OutlookPipeListener _pipe

        private readonly OutlookPipeListener _pipe;

        #endregion

        #region private volatile bool _flag

        private volatile bool _flag;

        #endregion

        #region private void pipe_OutlookItemsReceived(object sender, OutlookItemsReceivedEventArgs e)

        /// <summary>
        /// Pipes the outlook items received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Teldera.Utility.OutlookItemsReceivedEventArgs"/> instance containing the event data.</param>
        private void pipe_OutlookItemsReceived(object sender, OutlookItemsReceivedEventArgs e)
        {
            // Runs on the pipe listener's side and replaces the list that GetMailItems returns;
            // the list is stored before the flag that lets GetMailItems return it.
            _collection = e.ItemInfos;
            _flag = true;
        }

        #endregion

        #region IList<MailItemInfo> _collection

        private IList<MailItemInfo> _collection = new List<MailItemInfo>();

        #endregion

    }
}
