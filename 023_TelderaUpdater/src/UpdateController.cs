using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using log4net;
using Teldera.Utility;

namespace Teldera.Updater
{
    /// <summary>
    /// Checks the update server for a newer Teldera, downloads its installer into the Ready folder
    /// and, on the next start, hands the ready installer to UpdateInstaller. Also keeps the
    /// updater settings (check on start-up, silent update).
    /// </summary>
    public class UpdateController : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(UpdateController));

        public static readonly string UPDATE_DOWNLOAD_ROOT_FOLDER = ApplicationPaths.UpdateDataFolder;
        public static readonly string UPDATE_DOWNLOADED_FILE_FOLDER = Path.Combine(UPDATE_DOWNLOAD_ROOT_FOLDER, "Ready");
        private static readonly string SETTINGS_FILE = Path.Combine(UPDATE_DOWNLOAD_ROOT_FOLDER, "UpdateSettings.ini");

        /// <summary>
        /// This assembly is also the executable that runs UpdateInstaller.InstallUpdate.
        /// </summary>
        private const string INSTALL_PROCESS_FILE_NAME = "Teldera.Updater.exe";
        private const string CHECK_FOR_UPDATES_KEY = "CheckForUpdates";
        private const string SILENT_UPDATE_KEY = "SilentUpdate";
        private const char SETTING_SEPARATOR = '=';
        private const string TELDERA_UPDATE_MESSAGE_TITLE = "Teldera Update";
        private const string NO_UPDATE_MESSAGE = "You have the latest version of Teldera.";
        private const string NEW_VERSION_PROMPT = "A new version of Teldera is available. Do you want to download it now? It will be installed the next time Teldera starts.";
        private const string UPDATE_READY_MESSAGE = "The new version of Teldera has been downloaded. It will be installed the next time Teldera starts.";
        private const string DOWNLOAD_FAILED_MESSAGE = "The update could not be downloaded. Please try again later.";

        private readonly UpdateInstaller updateInstaller = new UpdateInstaller();
        private readonly object syncRoot = new object();
        private volatile bool isUpdaterRunning;
        private volatile bool disposed;

        public UpdateController()
        {
            CheckForUpdates = true;
            SilentUpdate = false;
            Load();
        }

        /// <summary>
        /// Whether RunUpdater checks for an update on start-up.
        /// </summary>
        public bool CheckForUpdates { get; set; }

        /// <summary>
        /// Whether the start-up check downloads a new version without asking first.
        /// </summary>
        public bool SilentUpdate { get; set; }

        /// <summary>
        /// True while a check or download is in progress.
        /// </summary>
        public bool IsUpdaterRunning
        {
            get { return isUpdaterRunning; }
        }

        /// <summary>
        /// Writes the settings to the update data folder.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(UPDATE_DOWNLOAD_ROOT_FOLDER);
            File.WriteAllLines(SETTINGS_FILE, new string[]
            {
                CHECK_FOR_UPDATES_KEY + SETTING_SEPARATOR + CheckForUpdates,
                SILENT_UPDATE_KEY + SETTING_SEPARATOR + SilentUpdate
            });
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(SETTINGS_FILE))
                {
                    return;
                }
                foreach (string line in File.ReadAllLines(SETTINGS_FILE))
                {
                    string[] pair = line.Split(SETTING_SEPARATOR);
                    bool value;
                    if (pair.Length != 2 || !bool.TryParse(pair[1].Trim(), out value))
                    {
                        continue;
                    }
                    if (pair[0].Trim() == CHECK_FOR_UPDATES_KEY)
                    {
                        CheckForUpdates = value;
                    }
                    else if (pair[0].Trim() == SILENT_UPDATE_KEY)
                    {
                        SilentUpdate = value;
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error("Could not read the updater settings.", exception);
            }
        }

        /// <summary>
        /// Thread body started by Entry: checks once when start-up checks are on. Dispose closes a
        /// download in progress, so this returns and Entry can join the thread.
        /// </summary>
        public void RunUpdater()
        {
            if (CheckForUpdates && !disposed)
            {
                // Its boxes go to the thread of the program's main window (see Owner): wait for it,
                // without keeping alive a start that ends without windows (a second start under Mono).
                System.Threading.Thread.CurrentThread.IsBackground = true;
                for (int i = 0; i < 600 && !disposed && (Owner == null || !Owner.IsHandleCreated); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                System.Threading.Thread.CurrentThread.IsBackground = false;
                CheckForUpdate(false);
            }
        }

        /// <summary>
        /// Asks the update server for a newer version and downloads its installer into the Ready
        /// folder. A manual check reports its outcome; the start-up check asks before downloading
        /// unless SilentUpdate is set.
        /// </summary>
        public void CheckForUpdate(bool manual)
        {
            lock (syncRoot)
            {
                if (isUpdaterRunning)
                {
                    return;
                }
                isUpdaterRunning = true;
            }
            try
            {
                if (!updateInstaller.IsNewVersionAvailable())
                {
                    if (manual)
                    {
                        ShowMessage(NO_UPDATE_MESSAGE, MessageBoxIcon.Information);
                    }
                    return;
                }
                if (!manual && !SilentUpdate &&
                    ShowMessage(NEW_VERSION_PROMPT, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
                if (disposed)
                {
                    return;
                }
                string installerFile = updateInstaller.DownloadUpdate(UPDATE_DOWNLOAD_ROOT_FOLDER);
                if (null == installerFile)
                {
                    log.Warn("The update could not be downloaded or its checksum did not match.");
                    if (manual && !disposed)
                    {
                        ShowMessage(DOWNLOAD_FAILED_MESSAGE, MessageBoxIcon.Error);
                    }
                    return;
                }
                MoveToReadyFolder(installerFile);
                if (manual && !disposed)
                {
                    ShowMessage(UPDATE_READY_MESSAGE, MessageBoxIcon.Information);
                }
            }
            catch (Exception exception)
            {
                log.Error("The update check failed.", exception);
            }
            finally
            {
                isUpdaterRunning = false;
            }
        }

        private static void MoveToReadyFolder(string installerFile)
        {
            string readyFile = Path.Combine(UPDATE_DOWNLOADED_FILE_FOLDER, Path.GetFileName(installerFile));
            if (Path.GetFullPath(installerFile) == Path.GetFullPath(readyFile))
            {
                return;
            }
            Directory.CreateDirectory(UPDATE_DOWNLOADED_FILE_FOLDER);
            if (File.Exists(readyFile))
            {
                File.Delete(readyFile);
            }
            File.Move(installerFile, readyFile);
        }

        private static void ShowMessage(string message, MessageBoxIcon icon)
        {
            ShowMessage(message, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// The checks run on worker threads: where one of the program's windows is active, the box
        /// is shown on that window's thread, since the box takes the active window as its owner.
        /// </summary>
        private static DialogResult ShowMessage(string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Form owner = UiOwner();
            if (owner != null && owner.InvokeRequired)
            {
                return (DialogResult) owner.Invoke(new Func<DialogResult>(() => MessageBox.Show(owner, message, TELDERA_UPDATE_MESSAGE_TITLE, buttons, icon)));
            }
            return MessageBox.Show(message, TELDERA_UPDATE_MESSAGE_TITLE, buttons, icon);
        }

        /// <summary>
        /// The program's main window, set by the program: under Mono a modal loop on a worker thread
        /// touches the program's windows cross-thread, so the checks' boxes and download form go to its thread.
        /// </summary>
        public static Form Owner { get; set; }

        /// <summary>
        /// The program's main window once it exists, else the active window.
        /// </summary>
        internal static Form UiOwner()
        {
            Form owner = Owner;
            return owner != null && owner.IsHandleCreated ? owner : Form.ActiveForm;
        }

        /// <summary>
        /// The most recent installer in the Ready folder, or null.
        /// </summary>
        private static string GetReadyInstaller()
        {
            if (!Directory.Exists(UPDATE_DOWNLOADED_FILE_FOLDER))
            {
                return null;
            }
            string readyInstaller = null;
            foreach (string file in Directory.GetFiles(UPDATE_DOWNLOADED_FILE_FOLDER))
            {
                if (null == readyInstaller || File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(readyInstaller))
                {
                    readyInstaller = file;
                }
            }
            return readyInstaller;
        }

        /// <summary>
        /// Whether a downloaded installer waits in the Ready folder.
        /// </summary>
        public bool UpdateReadyToInstall()
        {
            return null != GetReadyInstaller();
        }

        /// <summary>
        /// Hands the ready installer to UpdateInstaller.InstallUpdate. That waits for
        /// Teldera.Application to exit, so it runs in a process of its own; Entry returns right after.
        /// </summary>
        public void InstallUpdateIfPresent()
        {
            string installerFile = GetReadyInstaller();
            if (null == installerFile)
            {
                return;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(ApplicationPaths.BinFolder, INSTALL_PROCESS_FILE_NAME), "\"" + installerFile + "\"");
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
        }

        public void Dispose()
        {
            disposed = true;
            updateInstaller.Dispose();
        }
    }
}
