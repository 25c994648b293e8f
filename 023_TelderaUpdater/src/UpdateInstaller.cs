/*
 * Checks a remote XML manifest for a newer version, downloads and MD5-verifies the installer, then
 * runs it silently after getting the running application to quit. A caller creates an
 * UpdateInstaller, calls DownloadUpdate to get a verified installer path, and passes that path to
 * the static InstallUpdate. InstallUpdate takes the named mutex; if another process holds it, a
 * one-byte quit request goes down the application's named pipe through SendMessage. It then waits
 * for the process to disappear. If the application is still running, the installer is moved to
 * UpdateController's downloaded-files folder for a later attempt.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Teldera.Updater;
using System.Xml;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.InteropServices;

namespace Teldera.Updater
{
    /// <summary>
    /// Owns the download progress form only while DownloadUpdate runs; Dispose closes it if one is
    /// still set.
    /// </summary>
    public class UpdateInstaller:IDisposable
    {
        #region PInvoke

        [DllImport("Kernel32.dll")]
        public static extern IntPtr CreateFile(string fileName, int desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);
        [DllImport("Kernel32.dll")]
        public static extern int WriteFile(IntPtr file, IntPtr buffer, int bytesToWrite, ref int bytesWritten, IntPtr overlapped);
        [DllImport("Kernel32.dll")]
        public static extern int CloseHandle(IntPtr handle);

        #endregion

        /// <summary>
        /// Path of a Teldera shortcut in the current user's Startup folder.
        /// </summary>
        public static readonly string SHORT_CUT_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Teldera.lnk");

        public const string APP_NAME = "Teldera";
        public const string MUTEX_NAME = @"Global\Teldera";
        private const string DEFAULT_UPDATE_URL = @"https://www.vendor.example/autoupdates/generic/auinstallers/2.1/update.xml";
        private const string CONFIG_FILE_NAME = "update.ini";
        private const string PIPE_NAME = @"\\.\pipe\Teldera_application";
        private const int BUFFER_SIZE = 1;
        /// <summary>
        /// These three values are the Win32 GENERIC_WRITE and OPEN_EXISTING flags and exclusive
        /// sharing, used to open the pipe for writing.
        /// </summary>
        private const int GENERIC_WRITE_ACCESS_FLAG = 0x40000000;
        private const int SHARE_MODE = 0;
        private const int OPEN_EXISTING_SECURITY_ATTRIBUTES = 3;
        private const int FLAGS_AND_ATTRIBUTES = 0;
        private const string TELDERA_PROCESS_NAME = @"Teldera.Application";
        private const int CHECK_TELDERA_PROCESS_RETRY_COUNT = 5;
        private const int CHECK_TELDERA_PROCESS_RETRY_INTERVAL = 2000;
        private const string CANNOT_APPLY_UPDATE_MESSAGE = "The update can't be applied right now, Teldera will install the update when started next time.";
        private const string TELDERA_UPDATE_MESSAGE_TITLE = "Teldera Update";
        private const string TELDERA_INSTALLER_ARGUMENTS = @"/S /LaunchTeldera";
        private const string TELDERA_INSTALLER_NO_AUTOSTART_ARGUMENT = " /nas";
        /// <summary>
        /// The byte value that SendMessage writes to the pipe to ask the application to quit.
        /// </summary>
        private const int QUIT_TELDERA_MESSAGE = 2;
        private const string UPDATE_INFO_VERSION_NODE = "/updateinfo/version";
        private const string UPDATE_INFO_FILE_NODE = "/updateinfo/file";
        private const string CHECKSUM_ATTRIBUTE = "checksum";
        private const string SOURCE_ATTRIBUTE = "source";
        private const string URL_PATH_SEPARATOR = "/";
        private const string INSTALLER_EXTENSION = ".exe";
        private const string FOLDER_FOR_READY_UPDATES = "Ready";
        private const string MD5_HASH_SEPARATOR = "-";
        private const char URL_FILE_SEPARATOR = '=';
        private const int URL_INDEX = 1;

        DownloadProgressForm downloadProgressForm;

        public static bool InstallUpdate(string installerFile)
        {
            bool mutexCanBeAcquired;
            // Creates the mutex owned by this process; mutexCanBeAcquired is false when the mutex
            // already existed, meaning another instance holds it.
            Mutex taglecloseMutex = new Mutex(true, MUTEX_NAME, out mutexCanBeAcquired);
            if (!mutexCanBeAcquired)
            {
                // Asks the running application to quit, then blocks until it releases the mutex,
                // so the wait can last indefinitely if the application never lets go.
                SendMessage(QUIT_TELDERA_MESSAGE);
                taglecloseMutex.WaitOne();
                taglecloseMutex.ReleaseMutex();
                taglecloseMutex.Close();
            }
            else
            {
                taglecloseMutex.ReleaseMutex();
                taglecloseMutex.Close();
            }

            int i = 0;
            // Checks up to five times, sleeping 2000 ms after each check that still finds the
            // process, so the wait is at most about ten seconds.
            while (i++ < CHECK_TELDERA_PROCESS_RETRY_COUNT && Process.GetProcessesByName(TELDERA_PROCESS_NAME).Length > 0)
            {
                Thread.Sleep(CHECK_TELDERA_PROCESS_RETRY_INTERVAL);
            }
            if (Process.GetProcessesByName(TELDERA_PROCESS_NAME).Length > 0)
            {
                MessageBox.Show(CANNOT_APPLY_UPDATE_MESSAGE, TELDERA_UPDATE_MESSAGE_TITLE, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                try
                {
                    // Moves the installer into the downloaded-files folder so the update can be
                    // applied on a later start; failures are ignored.
                    File.Move(installerFile, Path.Combine(UpdateController.UPDATE_DOWNLOADED_FILE_FOLDER, new FileInfo(installerFile).Name));
                }
                catch { }
                return false;
            }
            string destFile = installerFile;
            try
            {
                string fileName = new FileInfo(destFile).Name;
                // destFile takes the root-folder path before the move, so later steps use that
                // path whether or not the move succeeds.
                destFile = Path.Combine(UpdateController.UPDATE_DOWNLOAD_ROOT_FOLDER, fileName);
                File.Move(Path.Combine(UpdateController.UPDATE_DOWNLOADED_FILE_FOLDER, fileName), destFile);
            }
            catch { }

            try
            {
                InstallProgressForm installProgressForm = new InstallProgressForm();
                Process process = new Process();
                // The handler runs the installer and waits for it to exit, then sets ProgressDone
                // on the form.
                installProgressForm.BackgroundThread += new EventHandler((sender, e) => {
                    // Unquoted: Mono does not find a quoted file name; ShellExecute needs no quotes.
                    process.StartInfo.FileName = destFile;
                    // Adds " /nas" only when the startup shortcut is absent, so the installer's
                    // autostart setting follows the current one.
                    process.StartInfo.Arguments = TELDERA_INSTALLER_ARGUMENTS + (File.Exists(Teldera.Utility.ApplicationPaths.SHORT_CUT_PATH) ? string.Empty : TELDERA_INSTALLER_NO_AUTOSTART_ARGUMENT);
                    process.Start();
                    process.WaitForExit();
                    installProgressForm.ProgressDone = true;
                });
                installProgressForm.ShowDialog();
                // ExitCode is read after ShowDialog returns. The installer file is deleted only on
                // exit code 0, but true is returned for any exit code; an exception anywhere
                // yields false.
                if (process.ExitCode == 0)
                {
                    File.Delete(destFile);
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Sends one byte to the application's named pipe; if the pipe cannot be opened (the handle
        /// is -1), nothing is sent and no error is raised.
        /// </summary>
        private static void SendMessage(int applicationMessage)
        {
            IntPtr hPipe = CreateFile(PIPE_NAME, GENERIC_WRITE_ACCESS_FLAG, SHARE_MODE, IntPtr.Zero, OPEN_EXISTING_SECURITY_ATTRIBUTES, FLAGS_AND_ATTRIBUTES, IntPtr.Zero);
            if (hPipe.ToInt32() != -1)
            {
                IntPtr buffer = Marshal.AllocHGlobal(BUFFER_SIZE);
                // Casting to byte keeps only the low 8 bits of the message, so values 0 to 255
                // pass through unchanged.
                byte[] b = { (byte)applicationMessage };
                Marshal.Copy(b, 0, buffer, 1);

                int DWwritten = -1;

                WriteFile(hPipe, buffer, BUFFER_SIZE, ref DWwritten, IntPtr.Zero);
                CloseHandle(hPipe);
                Marshal.FreeHGlobal(buffer);
            }
        }

        public UpdateInstaller()
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Errors from closing the form are swallowed, so Dispose never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (downloadProgressForm != null)
                {
                    downloadProgressForm.Close();
                }
            }
            catch { }
        }
        /// <summary>
        /// Checks whether a newer version of Teldera is available on the update server.
        /// </summary>
        /// <returns>true if the server offers a newer version; otherwise false.</returns>
        public bool IsNewVersionAvailable()
        {
            // Compares the executing assembly's version with the manifest's version text. Any
            // failure, such as an unreachable URL, a missing node or unparsable text, reports
            // false.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(GetUpdateUrl());
                XmlNode node = doc.SelectSingleNode(UPDATE_INFO_VERSION_NODE);
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                Version newVersion = new Version(node.InnerText);
                return currentVersion < newVersion;
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the path of an installer whose MD5 matches the manifest checksum, or null when
        /// no newer version exists, verification fails or any step throws.
        /// </summary>
        public string DownloadUpdate(string destinationFolder)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(GetUpdateUrl());
                XmlNode node = doc.SelectSingleNode(UPDATE_INFO_VERSION_NODE);
                Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                Version newVersion = new Version(node.InnerText.Trim());
                if (currentVersion < newVersion)
                {
                    XmlNode fileNode = doc.SelectSingleNode(UPDATE_INFO_FILE_NODE);
                    string md5Hash = fileNode.Attributes[CHECKSUM_ATTRIBUTE].Value;
                    string source = fileNode.Attributes[SOURCE_ATTRIBUTE].Value;
                    if (!Directory.Exists(destinationFolder))
                    {
                        Directory.CreateDirectory(destinationFolder);
                    }
                    // The file name is taken after the last '/' of the source URL. For example,
                    // ".../files/setup" becomes "setup" and then "setup.exe" in the next step.
                    string installerFileFullPath = Path.Combine(destinationFolder, source.Substring(source.LastIndexOf(URL_PATH_SEPARATOR) + 1));
                    if (!installerFileFullPath.ToLower().EndsWith(INSTALLER_EXTENSION))
                    {
                        installerFileFullPath += INSTALLER_EXTENSION;
                    }
                    // A copy already moved into the "Ready" subfolder under the same name also
                    // counts as a valid download.
                    string installerReadyFileFullPath = Path.Combine(Path.Combine(destinationFolder, FOLDER_FOR_READY_UPDATES), new FileInfo(installerFileFullPath).Name);
                    // Downloads only when neither the main path nor the Ready copy exists with a
                    // matching hash; a missing file hashes to an empty string and so never
                    // matches.
                    if ((!File.Exists(installerFileFullPath) || GetMD5HashFromFile(installerFileFullPath) != md5Hash) && (!File.Exists(installerReadyFileFullPath) || GetMD5HashFromFile(installerReadyFileFullPath) != md5Hash))
                    {
                        downloadProgressForm = new DownloadProgressForm(source, installerFileFullPath);
                        Form owner = UpdateController.UiOwner();
                        if (owner != null && owner.InvokeRequired)
                        {
                            // Checks run on worker threads: the form is shown on the thread of the program's windows.
                            owner.Invoke(new MethodInvoker(() => downloadProgressForm.ShowDialog()));
                        }
                        else
                        {
                            downloadProgressForm.ShowDialog();
                        }
                    }
                    else
                    {
                        // Prefers the main path whenever that file exists, otherwise uses the
                        // Ready copy.
                        installerFileFullPath = File.Exists(installerFileFullPath) ? installerFileFullPath : installerReadyFileFullPath;
                    }
                    // Every path, whether freshly downloaded or reused, is checked again here
                    // before being returned.
                    string MD5FilePath = GetMD5HashFromFile(installerFileFullPath);
                    if (MD5FilePath == md5Hash)
                    {
                        return installerFileFullPath;
                    }
                    else
                    {
                        try
                        {
                            //delete file so next time, it will be downloaded again
                            File.Delete(installerFileFullPath);
                        }
                        catch {}
                        // Returns null after removing the mismatched file.
                        return null;
                    }
                }
                // Reached when the manifest version is not newer than the running assembly.
                return null;
            }
            catch { return null; }
            finally
            { downloadProgressForm = null; }
        }

        /// <summary>
        /// Returns the MD5 as uppercase hex with the dashes removed, for example bytes 9E 10 become
        /// "9E10". The comparison with the checksum attribute is exact, so the attribute must use
        /// the same form; a missing file gives an empty string.
        /// </summary>
        public string GetMD5HashFromFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return string.Empty;
            }
            using (FileStream file = new FileStream(fileName, FileMode.Open))
            {
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                return BitConverter.ToString(retVal).Replace(MD5_HASH_SEPARATOR, string.Empty);
            }
        }

        /// <summary>
        /// The first line of update.ini can override the manifest URL; a missing file, an empty
        /// file or any error falls back to the default.
        /// </summary>
        private string GetUpdateUrl()
        {
            try
            {
                // The program's folder: under Mono the main module is the mono binary.
                string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CONFIG_FILE_NAME);
                if (File.Exists(configFile))
                {
                    using (StreamReader reader = new StreamReader(configFile))
                    {
                        if (!reader.EndOfStream)
                        {
                            return reader.ReadLine().Split(URL_FILE_SEPARATOR)[URL_INDEX].Trim();
                        }
                    }
                }
                return DEFAULT_UPDATE_URL;
            }
            catch { return DEFAULT_UPDATE_URL; }
        }

        #endregion
    }
}
