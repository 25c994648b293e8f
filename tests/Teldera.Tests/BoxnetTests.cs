/*
 * Runs the Box.net plug-in's sign-in, crawl, folder and file operations, upload, download,
 * tagging, logout and file opening against a BoxnetServer on a loopback port, then checks both the
 * server's Nodes table and the SQLite store. The constructor picks the port, points the static
 * BoxnetApi.BaseUrl at the server and builds an AuthenticationController from a token the server
 * issued. Tests that need the store call Crawl, which fills the store and crawler fields that
 * Dispose releases before the server. Belonging to the xUnit collection "Plugins", these tests
 * don't run in parallel with the others of that collection, which matters because they set static
 * state such as BaseUrl, PATH and Windows Forms settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.DataSource.Boxnet.Entities;
using Teldera.Plugin.Uploader;
using Teldera.Stubs.Boxnet;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Controls.Custom;
using Teldera.UI.Framework;
using Teldera.Utility;
using Xunit;
using View = Teldera.UI.Framework.View;

namespace Teldera.Tests
{
    /// <summary>
    /// The Box.net plug-in's jobs against the Box.net stand-in (stubs/BoxnetServer) on a free
    /// 127.0.0.1 port. Each starts with a signed-in token, as the plug-in keeps it, and runs
    /// past the licence check, which the refusing licensing stand-in fails.
    /// </summary>
    [Collection("Plugins")]
    public class BoxnetTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own temporary folder,
        /// which Dispose deletes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaBoxnetTests-" + Guid.NewGuid().ToString("N"));
        private readonly BoxnetServer server;
        private readonly string token;
        private readonly AuthenticationController auth;
        private DataStoreManager store;
        private Crawler crawler;

        public BoxnetTests()
        {
            // Binding to port 0 lets the system choose a free loopback port. The listener is
            // stopped straight away so that BoxnetServer can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = new BoxnetServer(port);
            // BaseUrl is static, so every BoxnetApi call made in the test, including those made by
            // the crawler and the uploaders, goes to this server.
            BoxnetApi.BaseUrl = server.BaseUrl;
            token = server.IssueToken();
            // The issued token and a user whose Login and Email are both the server's login are
            // given to the controller as an account that is already signed in.
            auth = new AuthenticationController(new AuthToken(token, new User { Login = BoxnetServer.Login, Email = BoxnetServer.Login }));
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The crawler is disposed before the store it writes into, and both are disposed before
        /// the server; either may be null when the test never called Crawl.
        /// </summary>
        public void Dispose()
        {
            crawler?.Dispose();
            store?.Dispose();
            server.Dispose();
            // An IOException while deleting the folder is ignored, so files left behind don't fail
            // a test that has already run.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Starts the crawler as the plug-in does (tables first) and waits for its first pass.
        /// </summary>
        private Crawler Crawl()
        {
            // The store and its tables are created before the Crawler is constructed.
            store = SQLiteDataStoreManager.CreateDataStoreManager(Path.Combine(folder, "Data"));
            store.Record.CreateTable<CommentsRecord>(false);
            store.Record.CreateTable<BoxnetFolderRecord>(false);
            crawler = new Crawler(auth, store);
            var done = new ManualResetEvent(false);
            // The handler is attached before Init, so a first pass that finishes quickly still
            // sets the event. The wait gives up after 30 seconds.
            crawler.CrawlCompleted += (s, e) => done.Set();
            crawler.Init();
            Assert.True(done.WaitOne(30000), "crawl did not complete");
            Assert.False(crawler.LastCrawlError);
            return crawler;
        }

        [Fact]
        public void SignInTokenIsCheckedAgainstTheAccountAndAnUnknownOneIsCleared()
        {
            Assert.True(auth.IsAuthTokenValid());

            // "unknown" is a token the server never issued, so the check must fail, raise
            // AuthTokenExpired and leave AuthToken null.
            var stale = new AuthenticationController(new AuthToken("unknown", new User()));
            bool expired = false;
            stale.AuthTokenExpired += (s, e) => expired = true;
            Assert.False(stale.IsAuthTokenValid());
            Assert.True(expired);
            Assert.Null(stale.AuthToken);
        }

        [Fact]
        public void CrawlReadsTheFolderTreeAndTheFilesIntoTheStore()
        {
            // Id 0 is the account's root folder; AddFolder and AddFile return the new node's id.
            long docs = server.AddFolder(0, "Docs");
            long sub = server.AddFolder(docs, "Sub");
            long file = server.AddFile(sub, "a.txt", Encoding.UTF8.GetBytes("hello"));

            BoxnetFolder root = Crawl().LastCrawledFolder;

            Assert.Equal("Sub", root.FindFolderByID(docs).SubFolders.Single().Name);
            // Single also checks that the two folders produce no item of their own; only the file
            // is stored.
            Item item = store.Item.GetItems("Boxnet", null, null).Single();
            // The item's Id is the file's numeric id as text, its Description is the file name,
            // and its parent folder id is that of Sub.
            Assert.Equal(file.ToString(), item.Id);
            Assert.Equal("a.txt", item.Description);
            Assert.Equal(sub, Helper.GetParentFolderId(item));
        }

        [Fact]
        public void FoldersAreCreatedRenamedMovedSharedAndDeleted()
        {
            long docs = server.AddFolder(0, "Docs");
            BoxnetFolder root = Crawl().LastCrawledFolder;

            BoxnetFolder created = crawler.CreateFolder(root, "New");
            Assert.Equal("New", server.Nodes[created.Id].Name);
            Assert.True(crawler.RenameFolder(created, "Renamed"));
            Assert.Equal("Renamed", server.Nodes[created.Id].Name);
            crawler.MoveFolder(crawler.LastCrawledFolder.FindFolderByID(created.Id), crawler.LastCrawledFolder.FindFolderByID(docs));
            Assert.Equal(docs, server.Nodes[created.Id].ParentId);
            // Share returns the same shared token that the server records on the node, and Unshare
            // clears it.
            Assert.Equal(server.Nodes[created.Id].SharedToken, BoxnetApi.Share(token, Target.Folder, created.Id));
            BoxnetApi.Unshare(token, Target.Folder, created.Id);
            Assert.Null(server.Nodes[created.Id].SharedToken);
            Assert.True(crawler.DeleteFolder(created.Id));
            Assert.False(server.Nodes.ContainsKey(created.Id));
        }

        [Fact]
        public void FilesAreMovedCopiedRenamedAndDeleted()
        {
            long docs = server.AddFolder(0, "Docs");
            long file = server.AddFile(0, "a.txt", Encoding.UTF8.GetBytes("x"));
            BoxnetFolder root = Crawl().LastCrawledFolder;

            // A BoxnetFile carrying only Id and Name is enough for the move. The assertions check
            // that both the server node and the stored item now point at Docs.
            crawler.MoveFile(new BoxnetFile { Id = file, Name = "a.txt" }, root.FindFolderByID(docs));
            Assert.Equal(docs, server.Nodes[file].ParentId);
            Assert.Equal(docs, Helper.GetParentFolderId(store.Item.GetItem("Boxnet", ItemType.File, file.ToString())));
            // The copy goes into the root and the original stays in Docs, so two nodes named a.txt
            // exist afterwards.
            crawler.CopyFile(new BoxnetFile { Id = file }, root);
            Assert.Equal(2, server.Nodes.Values.Count(n => n.Name == "a.txt"));
            BoxnetApi.Rename(token, Target.File, file, "b.txt");
            Assert.Equal("b.txt", server.Nodes[file].Name);
            Assert.True(crawler.DeleteFile(file));
            Assert.False(server.Nodes.ContainsKey(file));
        }

        [Fact]
        public void UploadSendsTheFileIntoTheFolderAndSharesIt()
        {
            long docs = server.AddFolder(0, "Docs");
            Crawl();
            string path = Path.Combine(folder, "report.txt");
            File.WriteAllText(path, "quarterly");
            // FolderId gives the server folder the file goes to; Destination is the same folder
            // written as a path.
            var uploadItem = new UploadItem { Path = path, Name = "report.txt", FolderId = docs, Destination = "\\Docs\\" };
            var uploader = new FileUploader(uploadItem, auth, crawler, new TagsUploader(auth));

            // The program runs uploads on a scheduler thread.
            var thread = new Thread(uploader.Upload);
            thread.Start();
            // Join gives up after 30 seconds; a hung upload fails the test here instead of
            // blocking it.
            Assert.True(thread.Join(30000));

            Assert.Equal(UploadStatus.Completed, uploadItem.Status);
            Node node = server.Nodes.Values.Single(n => n.Name == "report.txt");
            Assert.Equal(docs, node.ParentId);
            Assert.Equal("quarterly", Encoding.UTF8.GetString(node.Data));
            // The status link is built from the shared token stored on the uploaded node, so the
            // upload must also have shared the file.
            Assert.Equal(BoxnetApi.GetSharedLink(node.SharedToken), uploadItem.StatusLink);
        }

        [Fact]
        public void LogoutClearsTheAccountFromTheStore()
        {
            server.AddFile(0, "a.txt", new byte[1]);
            Crawl();
            Assert.Single(store.Item.GetItems("Boxnet", null, null));

            // Clearing the token is the sign-out that the crawler reacts to.
            auth.AuthToken = null;

            var watch = Stopwatch.StartNew();
            // Until the items are gone and the crawler has started again (so that Dispose finds it running).
            var thread = typeof(Crawler).GetField("thread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The private field "thread" is read by reflection. If it is renamed in Crawler,
            // GetField returns null and this line throws. The loop gives up after 10 seconds, and
            // the next assertion then reports any items that remain.
            while ((store.Item.GetItems("Boxnet", null, null).Count > 0 || thread.GetValue(crawler) == null) && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(50);
            }
            Assert.Empty(store.Item.GetItems("Boxnet", null, null));
        }

        [Fact]
        public void DownloadSavesTheFileContent()
        {
            // The content includes a byte above 127, so any text decoding of the response would
            // not give the same bytes back.
            long file = server.AddFile(0, "d.bin", new byte[] { 1, 2, 3, 250 });
            string path = Path.Combine(folder, "d.bin");
            var done = new ManualResetEvent(false);
            DownloadCompletedEventArgs result = null;
            // FilesDownloadUri is formatted with the token first and the file id second. The using
            // block disposes the download only after its completion event has fired or the wait
            // has timed out.
            using (var download = new WebClientDownloadable(string.Format(BoxnetApi.FilesDownloadUri, token, file), path))
            {
                download.DownloadCompleted += (s, e) => { result = e; done.Set(); };
                download.Start();
                Assert.True(done.WaitOne(30000));
            }

            Assert.Null(result.Error);
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void TagsAndDescriptionAreSentForAnUploadedFile()
        {
            long file = server.AddFile(0, "t.txt", new byte[0]);
            var tagsUploader = new TagsUploader(auth);
            tagsUploader.Add(Target.File, file, new List<string> { "alpha", "beta" }, "notes");

            // The uploader sends on its window timer, so the test pumps messages.
            var watch = Stopwatch.StartNew();
            // The loop gives up after 20 seconds. The tagger is disposed before the assertions,
            // once sending has stopped mattering.
            while (server.Nodes[file].Tags.Count == 0 && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            tagsUploader.Dispose();

            // The assertion also checks that the tags keep the order in which they were given.
            Assert.Equal(new[] { "alpha", "beta" }, server.Nodes[file].Tags);
            Assert.Equal("notes", server.Nodes[file].Description);
        }

        [Fact]
        public void OpenedFileIsDownloadedOpenedAndItsEditUploadedOrReportedAsFailed()
        {
            Control.CheckForIllegalCrossThreadCalls = true; // as Entry sets it for the program
            long file = server.AddFile(0, "plan.txt", Encoding.UTF8.GetBytes("draft"));
            Crawl();
            // The desktop's opener (xdg-open under Mono) writes down the path it is handed.
            string bin = Path.Combine(folder, "bin"), opened = Path.Combine(folder, "opened"), path = Environment.GetEnvironmentVariable("PATH");
            Directory.CreateDirectory(bin);
            // The script writes to opened.new and then renames it to opened, so
            // File.Exists(opened) is true only once the whole path has been written.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\nprintf %s \"$1\" > " + opened + ".new && mv " + opened + ".new " + opened + "\n");
            Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            // The bin folder is put first on PATH, so this xdg-open is found before any installed
            // one. The old PATH is restored in finally.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            var model = new Model(new Dictionary<string, object>());
            var view = new View();
            var controllers = new Dictionary<string, IController>();
            IntPtr handle = view.Sidebar.Handle; // the handlers invoke on the sidebar
            // The download's completion comes back to this thread, as to the program's one UI thread. Mono's context
            // posts to the control of the thread that first made one: in a test run, another test's that no longer pumps.
            var contextControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object previousControl = contextControl.GetValue(null);
            contextControl.SetValue(null, view.Sidebar);
            var menu = new BoxnetFileContextMenuController(store, auth, null, crawler, new CutCopyPasteController());
            // Each controller is initialised and then registered under its Name, so each Init call
            // sees the controllers earlier in this list in the dictionary. They are disposed in
            // the reverse order in finally.
            var joined = new List<IController> { new ClosureController(), new PageController(), new ItemsTabController(store), new SyncFileController(), new UploadController(store, auth, crawler), menu };
            foreach (IController controller in joined)
            {
                controller.Init(model, view, controllers);
                controllers[controller.Name] = controller;
            }
            int failures = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            // The tick runs on this thread whenever pump calls DoEvents. It counts each failure
            // dialog and closes it so that the test can go on.
            timer.Tick += (s, e) => { foreach (Form form in Application.OpenForms.OfType<SyncFileUploadFailureDialog>().ToList()) { failures++; form.Close(); } };
            timer.Start();
            // pump polls the condition, pumping messages every 20 ms, until it is true or ms
            // milliseconds have passed, and returns the condition's final value. For example,
            // pump(cond, 3000) returns false only if cond never held during those 3 seconds.
            Func<Func<bool>, int, bool> pump = (done, ms) => { var watch = Stopwatch.StartNew(); while (!done() && watch.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(20); } return done(); };
            try
            {
                // The file list's double-click, as the program joins it.
                ((ItemsTabController)controllers[ItemsTabController.NAME]).FileItemsView.SelectedItems.Add(new FileViewItem(store.Item.GetItems("Boxnet", null, null).Single()));
                // The private DoubleClick handler is invoked by reflection with a null sender; it
                // acts on the selected item added just before.
                typeof(BoxnetFileContextMenuController).GetMethod("DoubleClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(menu, new object[] { null, EventArgs.Empty });

                Assert.True(pump(() => File.Exists(opened), 10000), "the download was not handed to the opener");
                // The opener received the local path of the downloaded copy, which must hold the
                // server's content, "draft".
                string local = File.ReadAllText(opened);
                Assert.Equal("draft", File.ReadAllText(local));
                File.WriteAllText(local, "final plan");
                Assert.True(pump(() => Encoding.UTF8.GetString(server.Nodes[file].Data) == "final plan", 30000), "the edit was not uploaded");
                // For 3 seconds there must be no failure dialog, and Nodes must not grow past two,
                // which would mean the edit came back as an extra file instead of going into
                // plan.txt.
                Assert.False(pump(() => failures > 0 || server.Nodes.Count > 2, 3000));

                // With the server gone, the upload of the next edit cannot succeed and must
                // surface as a failure dialog.
                server.Dispose();
                File.WriteAllText(local, "last plan");
                Assert.True(pump(() => failures > 0, 30000), "no failure window");
            }
            finally
            {
                timer.Dispose();
                // The static and process-wide settings changed by this test are put back, so later
                // tests in the collection start from the usual state.
                Control.CheckForIllegalCrossThreadCalls = false;
                contextControl.SetValue(null, previousControl);
                Environment.SetEnvironmentVariable("PATH", path);
                for (int i = joined.Count - 1; i >= 0; i--)
                {
                    joined[i].Dispose();
                }
            }
        }
    }
}
