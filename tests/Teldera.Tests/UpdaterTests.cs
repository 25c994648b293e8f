/*
 * Integration tests of UpdateController and UpdateInstaller against a separate UpdateServer.exe
 * process. Most tests start that process on a free loopback port and point update.ini in the test
 * binary folder at it. The updater runs on its own STA thread while the test thread closes each
 * message box and collects its text. The tests then check the downloaded installer, the messages
 * and the ready-to-install state. The constructor and Dispose clear the download folders, and
 * Dispose also kills the server, deletes its folder and update.ini, and restores
 * UpdateSettings.ini as it was. The extern alias reaches the application's Entry type for the
 * startup-switch test.
 */
extern alias application;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Teldera.Updater;
using Xunit;
using Entry = application::Teldera.Application.Entry;

namespace Teldera.Tests
{
    /// <summary>
    /// Run alone: the updater logs through log4net, which other tests read.
    /// </summary>
    [CollectionDefinition("Updater", DisableParallelization = true)]
    public class UpdaterCollection
    {
    }

    /// <summary>
    /// The updater against the update-server stand-in (stubs/UpdateServer) and the
    /// stand-in installer. Runs under Mono: message boxes are answered through Application.OpenForms.
    /// </summary>
    [Collection("Updater")]
    public class UpdaterTests : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string UpdateIni = Path.Combine(Bin, "update.ini");
        private static readonly string StandInInstaller = Path.Combine(Bin, "UpdateInstallerStandIn.exe");
        private static readonly string SettingsFile = Path.Combine(UpdateController.UPDATE_DOWNLOAD_ROOT_FOLDER, "UpdateSettings.ini");
        /// <summary>
        /// Field initializers run before the constructor body, so the user's settings are read
        /// before CleanUpdateFolder deletes the file, and Dispose can write them back.
        /// </summary>
        private readonly string savedSettings = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
        private Process server;
        private string serverFolder;

        public UpdaterTests()
        {
            CleanUpdateFolder();
        }

        public void Dispose()
        {
            // Kill, then WaitForExit, so the server process has ended before its folder is
            // deleted.
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
            if (serverFolder != null)
            {
                Directory.Delete(serverFolder, true);
            }
            File.Delete(UpdateIni);
            CleanUpdateFolder();
            if (savedSettings != null)
            {
                File.WriteAllText(SettingsFile, savedSettings);
            }
        }

        private static void CleanUpdateFolder()
        {
            // The root folder is created first because File.Delete throws on a missing directory,
            // though not on a missing file in an existing one.
            Directory.CreateDirectory(UpdateController.UPDATE_DOWNLOAD_ROOT_FOLDER);
            if (Directory.Exists(UpdateController.UPDATE_DOWNLOADED_FILE_FOLDER))
            {
                Directory.Delete(UpdateController.UPDATE_DOWNLOADED_FILE_FOLDER, true);
            }
            // Removes the installer copy, the record file the installer writes and the settings
            // file, so no state carries from one test to the next.
            foreach (string name in new[] { "TelderaSetup.exe", "installer-ran.txt", "UpdateSettings.ini" })
            {
                File.Delete(Path.Combine(UpdateController.UPDATE_DOWNLOAD_ROOT_FOLDER, name));
            }
        }

        private static string ReadyFile
        {
            // A finished download waits here, as TelderaSetup.exe in the downloaded-file folder,
            // until it is installed.
            get { return Path.Combine(UpdateController.UPDATE_DOWNLOADED_FILE_FOLDER, "TelderaSetup.exe"); }
        }

        /// <summary>
        /// Starts the stand-in server on a free port offering the version (and checksum), and points
        /// update.ini at it.
        /// </summary>
        private void StartServer(string version, string checksum = "")
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped at
            // once so the server process can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Port, version and checksum are passed as space-separated arguments.
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Bin, "UpdateServer.exe"), port + " " + version + " " + checksum);
            startInfo.UseShellExecute = false;
            server = Process.Start(startInfo);
            // The folder name comes from the port; for example, port 50123 gives
            // teldera-update-server-50123 in the temp folder. Dispose deletes it.
            serverFolder = Path.Combine(Path.GetTempPath(), "teldera-update-server-" + port);

            // Tries a TCP connect every 100 ms until the server accepts. After 100 failed tries,
            // about 10 seconds, the assert fails the test.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException)
                {
                    Assert.True(i < 100, "the update server stand-in did not start");
                    Thread.Sleep(100);
                }
            }
            // update.ini sends the updater to update.xml on the chosen port.
            File.WriteAllText(UpdateIni, "url=http://127.0.0.1:" + port + "/update.xml");
        }

        /// <summary>
        /// Runs the action on an STA thread, answers each message box it shows and returns their texts.
        /// </summary>
        private static List<string> RunAnsweringMessages(Action action)
        {
            List<string> messages = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            // Message boxes are modal and block the thread that shows them, so the action runs on
            // its own STA thread and this thread stays free to close them.
            Thread thread = new Thread(() => action());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            DateTime deadline = DateTime.Now.AddMinutes(2);
            // Joining with a 100 ms timeout lets the loop scan for new forms between checks. The
            // 2-minute deadline fails a run that never finishes.
            while (!thread.Join(100))
            {
                Assert.True(DateTime.Now < deadline, "the updater did not finish");
                Form[] forms;
                try
                {
                    // OpenForms can change while this thread enumerates it; the
                    // InvalidOperationException is skipped and the scan repeats on the next pass.
                    forms = Application.OpenForms.Cast<Form>().ToArray();
                }
                catch (InvalidOperationException)
                {
                    continue;
                }
                // Only message box forms that have a handle are taken. answered.Add returns false
                // for a form already seen, so each box is recorded and closed once.
                foreach (Form form in forms.Where(f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated && answered.Add(f)))
                {
                    // The text comes from the private msgbox_text field when the form type has
                    // one, and from the form's title otherwise.
                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    messages.Add(text != null ? (string)text.GetValue(form) : form.Text);
                    // Close is posted with BeginInvoke so it runs on the thread that owns the
                    // form.
                    form.BeginInvoke(new MethodInvoker(form.Close));
                }
            }
            return messages;
        }

        private static string Md5(string file)
        {
            // Uses the installer's own MD5 helper, so the test compares files the same way the
            // updater does.
            return new UpdateInstaller().GetMD5HashFromFile(file);
        }

        [Fact]
        public void ManualCheckDownloadsNewerVersionIntoReadyFolder()
        {
            StartServer("2.2.0.0");
            UpdateController controller = new UpdateController();

            List<string> messages = RunAnsweringMessages(() => controller.CheckForUpdate(true));

            Assert.True(File.Exists(ReadyFile));
            // The ready file must have the same MD5 as UpdateInstallerStandIn.exe, the installer
            // the server hands out.
            Assert.Equal(Md5(StandInInstaller), Md5(ReadyFile));
            Assert.Contains("downloaded", Assert.Single(messages));
            // Once CheckForUpdate has returned, the controller no longer reports the updater as
            // running.
            Assert.False(controller.IsUpdaterRunning);
        }

        [Fact]
        public void WrongChecksumIsRefused()
        {
            // The test expects the download to be refused with this checksum: no installer in the
            // ready folder or the root folder, and a single "could not be downloaded" message.
            StartServer("2.2.0.0", "00000000000000000000000000000000");
            UpdateController controller = new UpdateController();

            List<string> messages = RunAnsweringMessages(() => controller.CheckForUpdate(true));

            Assert.False(File.Exists(ReadyFile));
            Assert.False(File.Exists(Path.Combine(UpdateController.UPDATE_DOWNLOAD_ROOT_FOLDER, "TelderaSetup.exe")));
            Assert.Contains("could not be downloaded", Assert.Single(messages));
        }

        [Fact]
        public void SameVersionReportsNoUpdate()
        {
            // The server offers exactly the updater assembly's own version, so nothing is
            // downloaded and a single "latest version" message appears.
            StartServer(typeof(UpdateController).Assembly.GetName().Version.ToString());
            UpdateController controller = new UpdateController();

            List<string> messages = RunAnsweringMessages(() => controller.CheckForUpdate(true));

            Assert.Contains("latest version", Assert.Single(messages));
            Assert.False(controller.UpdateReadyToInstall());
        }

        [Fact]
        public void NextStartHandsReadyUpdateToInstaller()
        {
            // Puts an update in place by hand, where a finished download would leave it.
            Directory.CreateDirectory(UpdateController.UPDATE_DOWNLOADED_FILE_FOLDER);
            File.Copy(StandInInstaller, ReadyFile);
            UpdateController controller = new UpdateController();
            Assert.True(controller.UpdateReadyToInstall());

            // The installer runs as a separate process. The loop below waits up to 60 seconds (600
            // × 100 ms) for its record file to appear and for TelderaSetup.exe to be gone from the
            // root folder.
            controller.InstallUpdateIfPresent();

            string record = Path.Combine(UpdateController.UPDATE_DOWNLOAD_ROOT_FOLDER, "installer-ran.txt");
            string installed = Path.Combine(UpdateController.UPDATE_DOWNLOAD_ROOT_FOLDER, "TelderaSetup.exe");
            for (int i = 0; i < 600 && !(File.Exists(record) && !File.Exists(installed)); i++)
            {
                Thread.Sleep(100);
            }
            // The recorded arguments must contain /S /LaunchTeldera, and afterwards no update is
            // ready any more.
            Assert.Contains("/S /LaunchTeldera", File.ReadAllText(record));
            Assert.False(controller.UpdateReadyToInstall());
        }

        [Fact]
        public void DisableAutoUpdateTurnsStartupCheckOffAndItStaysOff()
        {
            StartServer("2.2.0.0");
            // Runs the application entry with /disable_au before a new controller is made; that
            // controller must then see CheckForUpdates switched off.
            Entry.Main(new[] { "/disable_au" });
            Control.CheckForIllegalCrossThreadCalls = false; // Entry turns it on for the whole process

            UpdateController nextStart = new UpdateController();
            // RunUpdater with checks off shows no message and leaves nothing ready, even though
            // the server offers a newer version.
            List<string> messages = RunAnsweringMessages(nextStart.RunUpdater);

            Assert.False(nextStart.CheckForUpdates);
            Assert.Empty(messages);
            Assert.False(nextStart.UpdateReadyToInstall());
        }
    }
}
