/*
 * Integration tests for the SharePoint plug-in, run against a local SharePointServer on a loopback
 * port. The constructor builds a fresh SQLite store, registers one site with the same credentials
 * the server accepts, and blocks until the crawler's first crawl has filled the index. Tests then
 * go through the crawler, SharePointApi, the upload classes or the WinForms controllers. They
 * check the server's files, the indexed items and the crawled folder tree. Every wait on the
 * crawler goes through the shared AutoResetEvent, so each crawl must be awaited before the next
 * one is started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SharePointStandIn;
using Teldera.DataStore;
using Teldera.DataStore.SQLite;
using Teldera.Entities;
using Teldera.Plugin.DataSource.SharePoint;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.Uploader;
using Teldera.Search;
using Teldera.UI.Controllers;
using Teldera.UI.Controllers.PageModule;
using Teldera.UI.Framework;
using Xunit;
using View = Teldera.UI.Framework.View;

namespace Teldera.Tests
{
    /// <summary>
    /// Tests in the "SharePoint" collection run one at a time and never at the same time as other
    /// xUnit collections, so no two tests pump the same WinForms message loop or share a server at
    /// once.
    /// </summary>
    [CollectionDefinition("SharePoint", DisableParallelization = true)]
    public class SharePointCollection
    {
    }

    /// <summary>
    /// The SharePoint plug-in's jobs against the SharePoint stand-in (stubs/SharePointServer) on a
    /// free 127.0.0.1 port: the site is configured, the crawler started as the plug-in starts it.
    /// </summary>
    [Collection("SharePoint")]
    public class SharePointTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, store,
        /// server and first crawl.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "TelderaSharePointTests-" + Guid.NewGuid().ToString("N"));
        private readonly SharePointServer server;
        private readonly DataStoreManager store;
        private readonly ConfigurationController configuration;
        private readonly SiteConfiguration site;
        private readonly Crawler crawler;
        /// <summary>
        /// Set by every CrawlCompleted; each WaitOne takes one signal, which is why every crawl is
        /// paired with exactly one wait.
        /// </summary>
        private readonly AutoResetEvent crawled = new AutoResetEvent(false);

        public SharePointTests()
        {
            // Binding to port 0 makes the OS pick a free loopback port; the probe is stopped at
            // once so the server can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The server's user name and password are the ones the site configuration below is
            // given, so crawls authenticate.
            server = new SharePointServer(port, "alice", "secret");
            server.Start();

            // The store lives in the per-test folder, which Dispose deletes after the store is
            // closed.
            store = SQLiteDataStoreManager.CreateDataStoreManager(folder);
            configuration = new ConfigurationController(store);
            site = new SiteConfiguration { SiteUrl = server.SiteUrl, Username = "alice", Password = "secret" };
            configuration.SitesConfiguration.Sites.Add(site);
            crawler = new Crawler(configuration, store);
            // Subscribed before Init so the completion of the first crawl, started by Init, cannot
            // be missed.
            crawler.CrawlCompleted += delegate { crawled.Set(); };
            crawler.Init();
            // Every test starts from this crawled state: two files, Q1.txt in Shared
            // Documents/Reports and Welcome.txt in the library root.
            Assert.True(crawled.WaitOne(30000), "first crawl");
        }

        /// <summary>
        /// The crawler is stopped before the store it was given and the server it crawls; the
        /// folder is deleted last, once the store has released its files.
        /// </summary>
        public void Dispose()
        {
            crawler.Dispose();
            store.Dispose();
            server.Dispose();
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Only items whose Source is the crawler's source constant, i.e. the SharePoint items, not
        /// other data in the store.
        /// </summary>
        private IList<Item> Items()
        {
            return store.Item.GetItems(new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, Crawler.ITEM_SOURCE));
        }

        /// <summary>
        /// Single throws when no item or more than one item has this name, so a call also asserts
        /// that the file is indexed exactly once.
        /// </summary>
        private Item File(string name)
        {
            return Items().Single(i => i.Description == name);
        }

        /// <summary>
        /// Relative paths are URL paths under the site, such as "Shared Documents/Reports"; the
        /// entity comes from the crawler's folder tree, not from the server.
        /// </summary>
        private SharePointEntity Entity(string relativePath)
        {
            return crawler.FolderManager.FindDocumentLibraryOrFolder(site.SiteUrl, server.SiteUrl + "/" + relativePath);
        }

        /// <summary>
        /// Starts a crawl of every configured site and waits up to 30 s for its completion signal.
        /// </summary>
        private void CrawlAgain()
        {
            crawler.CrawlSites();
            Assert.True(crawled.WaitOne(30000), "crawl");
        }

        /// <summary>
        /// Fills in the add-site form and presses OK; returns the title of the message box shown,
        /// if any (closed at once), once the form has accepted the site or given up.
        /// </summary>
        private static string AddSite(SiteConfigurationForm form, string url, string password)
        {
            string message = null;
            form.Show();
            // Searches all nested controls by name; indexing [0] throws if the form has no control
            // of that name.
            Func<string, Control> control = name => form.Controls.Find(name, true)[0];
            control("_text_SiteUrl").Text = url;
            ((CheckBox)control("_checkbox_UseWindowsID")).Checked = false;
            control("_text_Username").Text = "alice";
            control("_text_Password").Text = password;
            ((Button)control("_button_OK")).PerformClick();
            // The timer's ticks run on the UI thread, including inside a modal box's own message
            // loop, so a message box opened by the OK handling is found and closed from here.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
            closer.Tick += delegate
            {
                foreach (Form open in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if (open != form && open.Modal)
                    {
                        // The title of the last modal form closed is what the method returns.
                        message = open.Text;
                        open.Close();
                    }
                }
            };
            closer.Start();
            // Pumps messages until the form has accepted the site, a message box was seen, or 30 s
            // have passed; on a timeout the result is null, as for an accepted site.
            for (DateTime end = DateTime.Now.AddSeconds(30); form.DialogResult != DialogResult.OK && message == null && DateTime.Now < end; Thread.Sleep(20))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            closer.Dispose();
            // The timer is disposed before returning, so it cannot close boxes shown by later
            // code.
            return message;
        }

        [Fact]
        public void AddingASiteFindsItFromAPageUrlWithTheUserAndPasswordAndRefusesAWrongPassword()
        {
            using (SiteConfigurationForm form = new SiteConfigurationForm())
            {
                // A wrong password must produce a box titled with "Configuration Error" and leave
                // the form without a site configuration.
                Assert.Contains("Configuration Error", AddSite(form, server.SiteUrl, "wrong"));
                Assert.Null(form.SiteConfiguration);
            }
            using (SiteConfigurationForm form = new SiteConfigurationForm())
            {
                // A page URL deep inside a library is accepted and reduced to the site root URL.
                Assert.Null(AddSite(form, server.SiteUrl + "/Shared Documents/Forms/AllItems.aspx", "secret"));
                Assert.Equal(server.SiteUrl, form.SiteConfiguration.SiteUrl);
                Assert.Equal("alice", form.SiteConfiguration.Username);
            }
        }

        [Fact]
        public void CrawlIndexesTheSiteFilesAndKeepsItsTree()
        {
            // An item's Id is the file's full URL and its Path is the URL of the folder that holds
            // it.
            Item q1 = File("Q1.txt");
            Assert.Equal(server.SiteUrl + "/Shared Documents/Reports/Q1.txt", q1.Id);
            Assert.Equal(server.SiteUrl + "/Shared Documents/Reports", q1.Path);
            Assert.Equal(2, Items().Count);

            // The tree has one site with two libraries, "Documents" and "Pictures"; Documents' URL
            // segment is "Shared Documents", so Name differs from the path.
            SharePointSite root = Assert.Single(crawler.FolderManager.AllSites);
            Assert.Equal("Team Site", root.Name);
            // Documents has the single folder Reports, whose only child folder is 2024.
            Assert.Equal(new[] { "Documents", "Pictures" }, root.DocumentLibraries.Select(l => l.Name));
            SharePointFolder reports = Assert.Single(root.DocumentLibraries[0].Folders);
            Assert.Equal("2024", Assert.Single(reports.ChildFolders).Name);

            // The tree is kept in user data for the next start.
            var kept = (IList<SharePointSite>)store.UserData.GetUserData(Crawler.CRAWLED_SITES_KEY);
            // Read back from user data, so the stored copy holds the full depth down to
            // Reports/2024.
            Assert.Equal("2024", kept[0].DocumentLibraries[0].Folders[0].ChildFolders[0].Name);

            // A library root of more than 500 items is indexed whole.
            using (var web = new WebClient())
            {
                for (int i = 0; i < 500; i++)
                {
                    // Basic authentication: Base64 of "user:password" with the same credentials
                    // the server was started with, set again before every PUT.
                    web.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("alice:secret"));
                    web.UploadData(server.SiteUrl + "/Shared Documents/Bulk" + i + ".txt", "PUT", new byte[] { 1 });
                }
            }
            CrawlAgain();
            // 2 files from the first crawl plus 500 uploaded in the library root gives 502; a
            // crawl that stopped at 500 root items would give fewer.
            Assert.Equal(502, Items().Count);
        }

        [Fact]
        public void UploadPutsTheFileWithItsColumnsAndTheNextCrawlListsItOnce()
        {
            string local = Path.Combine(folder, "Notes.txt");
            System.IO.File.WriteAllText(local, "uploaded text");
            UploadItem upload = new UploadItem
            {
                Path = local,
                Name = "Notes.txt",
                DestinationFolder = Entity("Shared Documents/Reports"),
                SiteConfiguration = site,
                ColumnValues = new Dictionary<string, string> { { "Title", "Meeting notes" } }
            };
            // Upload runs on its own thread; Join returns false if it is still running after 30 s.
            Thread uploading = new Thread(new Uploader(store, crawler, upload).Upload);
            uploading.Start();
            Assert.True(uploading.Join(30000));

            // Success alone is not enough: the server's bytes, the Title column value and the new
            // index entry are each checked.
            Assert.Equal(UploadStatus.Success, upload.Status);
            Assert.Equal("uploaded text", Encoding.UTF8.GetString(server.GetFile("Shared Documents/Reports/Notes.txt")));
            Assert.Equal("Meeting notes", server.GetField("Shared Documents/Reports/Notes.txt", "Title"));
            // The uploaded file is indexed at once, before any crawl, under the destination
            // folder's URL.
            Assert.Equal(server.SiteUrl + "/Shared Documents/Reports", File("Notes.txt").Path);

            CrawlAgain();
            // After a crawl there are still 3 items (2 + Notes.txt), and File throws if Notes.txt
            // was indexed twice.
            Assert.Equal(3, Items().Count);
            File("Notes.txt");
        }

        [Fact]
        public void RenameAndDeleteOfAFileChangeTheServerAndTheIndex()
        {
            // RenameFile changes the server file and the index entry, whose Id becomes the new
            // URL.
            Assert.True(crawler.RenameFile(File("Welcome.txt"), "Hello.txt"));
            Assert.True(server.Exists("Shared Documents/Hello.txt"));
            Assert.False(server.Exists("Shared Documents/Welcome.txt"));
            Assert.Equal(server.SiteUrl + "/Shared Documents/Hello.txt", File("Hello.txt").Id);

            // DeleteFile removes the server file and its index entry.
            Assert.True(crawler.DeleteFile(File("Hello.txt")));
            Assert.False(server.Exists("Shared Documents/Hello.txt"));
            Assert.DoesNotContain(Items(), i => i.Description == "Hello.txt");
        }

        [Fact]
        public void DownloadGetsTheFileWithTheSiteCredentials()
        {
            // The client from the site configuration carries the site credentials; the downloaded
            // text is Q1.txt's content on the server.
            Assert.Equal("First quarter.", site.CreateWebClient().DownloadString(File("Q1.txt").GetUri()));
        }

        [Fact]
        public void CheckOutShowsTheUserAfterACrawlAndCheckInOrUndoEndsIt()
        {
            string url = File("Q1.txt").Id;
            // The file's Id is its full URL, which the API calls take as the file to check out.
            Assert.True(SharePointApi.CheckOutFile(site.SiteUrl, site.SiteUrl.GetWebServiceCredentials(site), url, false, DateTime.Now.ToString()));
            CrawlAgain();
            // The checkout only shows in the index after a crawl, as the Person of the item.
            Assert.Equal("alice", File("Q1.txt").Person);

            Assert.True(SharePointApi.CheckInFile(site.SiteUrl, site.SiteUrl.GetWebServiceCredentials(site), url, "done", CheckInType.MajorCheckIn));
            CrawlAgain();
            // After check-in and a crawl, Person is the empty string, not null.
            Assert.Equal(string.Empty, File("Q1.txt").Person);

            Assert.True(SharePointApi.CheckOutFile(site.SiteUrl, site.SiteUrl.GetWebServiceCredentials(site), url, false, DateTime.Now.ToString()));
            // Undoing a checkout is tried on a fresh checkout, since the previous one has been
            // checked in.
            Assert.True(SharePointApi.UndoCheckOutFile(site.SiteUrl, site.SiteUrl.GetWebServiceCredentials(site), url));
        }

        [Fact]
        public void NewRenamedAndDeletedLibrariesReachTheServerAndTheTree()
        {
            SharePointSite root = crawler.FolderManager.AllSites[0];
            Assert.True(crawler.CreateFolder(root, "Specs", SharePointFolderType.DocumentLibrary));
            // The new library is found by URL in the crawler's tree right after creation, with no
            // crawl in between.
            SharePointDocumentLibrary specs = (SharePointDocumentLibrary)Entity("Specs");
            Assert.Equal("Specs", specs.Name);
            Assert.True(server.Exists("Specs"));

            Assert.True(crawler.RenameFolder(specs, root, "Specs", "Specifications"));
            // Renaming changes the library's Name but not its Path, which is why the library is
            // looked up by Path.
            Assert.Equal("Specifications", root.DocumentLibraries.Single(l => l.Path == specs.Path).Name);

            // Deleting Reports removes Q1.txt on the server and its item from the index, leaving
            // Welcome.txt as the only item.
            Assert.True(crawler.DeleteFolder(Entity("Shared Documents/Reports"), root));
            Assert.False(server.Exists("Shared Documents/Reports/Q1.txt"));
            Assert.Equal("Welcome.txt", Assert.Single(Items()).Description);
        }

        [Fact]
        public void FolderTreeChangesTheItemsTabOnlyWhileTheSharePointPageIsActive()
        {
            var model = new Model(new Dictionary<string, object>());
            var view = new View();
            // Reading Handle creates the sidebar's window, which the controllers below need.
            IntPtr handle = view.Sidebar.Handle;
            var pageController = new PageController();
            var itemsTab = new ItemsTabController(store);
            var controllers = new Dictionary<string, IController>();
            // Each controller is initialised and then registered under its Name, so controllers
            // initialised later can reach it through the dictionary.
            foreach (IController controller in new IController[] { pageController, itemsTab })
            {
                controller.Init(model, view, controllers);
                controllers[controller.Name] = controller;
            }
            // Joined as the plug-in's Init joins them, past its licence check.
            var uploadController = new UploadController(store, configuration, crawler);
            uploadController.Init(model, view, controllers);
            var folderView = new FolderViewController(store, crawler, configuration, uploadController);
            folderView.Init(model, view, controllers);
            // The names shown in the items tab, sorted and joined with commas, e.g.
            // "Q1.txt,Welcome.txt".
            Func<string> shown = () => string.Join(",", itemsTab.FileItemsView.DataSource.Select(i => i.DataStoreItem.Description).OrderBy(n => n));
            // Pumps messages until the condition holds or 2 s have passed; it does not fail on a
            // timeout, the assertions after it do.
            Action<Func<bool>> pump = done => { for (DateTime end = DateTime.Now.AddSeconds(2); !done() && DateTime.Now < end; Thread.Sleep(10)) System.Windows.Forms.Application.DoEvents(); };
            handle = folderView.FolderView.Handle; // the tree raises AfterSelect once its window exists, as on screen
            // The first top-level node's first child is the site node; its children are the
            // document libraries.
            TreeNode siteNode = folderView.FolderView.Nodes[0].Nodes[0];
            TreeNode documents = siteNode.Nodes.Cast<TreeNode>().Single(n => n.Text == "Documents");
            try
            {
                itemsTab.ShowAllItems("All items", null, true);
                pump(() => shown() == "Q1.txt,Welcome.txt");
                // Selecting Reports while the SharePoint page is not active must not filter, so
                // this pump waits the full 2 s for a change that should not come.
                folderView.FolderView.SelectedNode = documents.Nodes[0];
                pump(() => shown() != "Q1.txt,Welcome.txt");
                Assert.Equal("Q1.txt,Welcome.txt", shown());

                // Activating the page applies the already selected folder Reports, leaving only
                // Q1.txt.
                pageController.ActivePageKey = FolderViewController.PAGE_KEY;
                pump(() => shown() == "Q1.txt");
                Assert.Equal("Q1.txt", shown());
                folderView.FolderView.SelectedNode = documents;
                // A library node shows only files directly in it: Welcome.txt, not Q1.txt from its
                // subfolder.
                pump(() => shown() == "Welcome.txt");
                Assert.Equal("Welcome.txt", shown());
                // The site node shows all files again.
                folderView.FolderView.SelectedNode = siteNode;
                pump(() => shown() == "Q1.txt,Welcome.txt");
                Assert.Equal("Q1.txt,Welcome.txt", shown());
            }
            finally
            {
                folderView.Dispose();
                uploadController.Dispose();
                view.Sidebar.Dispose();
            }
        }

        [Fact]
        public void RemovingTheSiteRemovesItsItemsAndTree()
        {
            // Deleting the site configuration empties both the index items and the crawler's site
            // tree, with no crawl in between.
            Assert.True(configuration.DeleteSiteConfiguration(site.SiteUrl));
            Assert.Empty(Items());
            Assert.Empty(crawler.FolderManager.AllSites);
        }

        /// <summary>
        /// An Outlook message file (an OLE compound file, one sector a stream) with a subject and one attached file.
        /// </summary>
        private static byte[] Message(string subject, string attachmentName, byte[] attachment)
        {
            // none marks an absent directory link; end closes a sector chain.
            const uint none = 0xFFFFFFFF, end = 0xFFFFFFFE;
            byte[] file = new byte[512 * 7]; // header; sector 0: FAT; 1-2: directory; 3-5: the streams
            Action<int, uint> put = (at, value) => BitConverter.GetBytes(value).CopyTo(file, at);
            BitConverter.GetBytes(0xE11AB1A1E011CFD0).CopyTo(file, 0);
            file[0x1E] = 9;
            put(0x2C, 1); put(0x30, 1); put(0x3C, end); put(0x44, end); // no mini stream: its cut-off (0x38) is 0
            // The FAT entry for sector 1 points to sector 2, chaining the two directory sectors;
            // sectors 2 to 5 each end a chain, since every stream fits in one sector.
            put(512 + 4, 2);
            for (int sector = 2; sector <= 5; sector++) put(512 + sector * 4, end);
            // Five entries of 128 bytes take 640 bytes, hence two 512-byte directory sectors. The
            // root's child is entry 1, whose right sibling is the attachment entry 2; entry 2's
            // child is entry 3, whose right sibling is entry 4.
            var entries = new (string Name, byte Type, uint Right, uint Child, byte[] Data)[]
            {
                ("Root Entry", 5, none, 1, null),
                ("__substg1.0_0037001F", 2, 2, none, Encoding.Unicode.GetBytes(subject)),
                ("__attach_version1.0_#00000000", 1, none, 3, null),
                ("__substg1.0_37010102", 2, 4, none, attachment),
                ("__substg1.0_3707001F", 2, none, none, Encoding.Unicode.GetBytes(attachmentName)),
            };
            // Directory entries start at byte 1024, the start of sector 1, each 128 bytes on; data
            // sectors are handed out from sector 3 upward.
            for (int i = 0, at = 1024, sector = 3; i < entries.Length; i++, at += 128)
            {
                Encoding.Unicode.GetBytes(entries[i].Name).CopyTo(file, at);
                // The name length is in bytes of UTF-16 including a two-byte terminator: "Root
                // Entry" has 10 characters, giving 22.
                file[at + 0x40] = (byte)(entries[i].Name.Length * 2 + 2);
                file[at + 0x42] = entries[i].Type;
                put(at + 0x44, none); put(at + 0x48, entries[i].Right); put(at + 0x4C, entries[i].Child); put(at + 0x74, end);
                if (entries[i].Data != null)
                {
                    // Entries without data keep end as their start sector. The first data entry
                    // gets sector 3 and the next one 4.
                    put(at + 0x74, (uint)sector); put(at + 0x78, (uint)entries[i].Data.Length);
                    // Sector n begins at byte (n + 1) * 512 because of the 512-byte header, hence
                    // the pre-increment: sector 3's data goes to byte 2048. Each data array must
                    // fit within 512 bytes.
                    entries[i].Data.CopyTo(file, ++sector * 512);
                }
            }
            return file;
        }

        [Fact]
        public void DroppedMailFilesReachTheUploadDialogWithTheirAttachmentsAndUpload()
        {
            string mail = Path.Combine(folder, "Status.msg");
            System.IO.File.WriteAllBytes(mail, Message("Status", "plan.txt", Encoding.UTF8.GetBytes("the plan")));
            var view = new Teldera.UI.Framework.View();
            var uploadController = new UploadController(store, configuration, crawler);
            uploadController.Init(new Model(null), view, new Dictionary<string, IController>());
            string[] rows = null;
            // Every 200 ms any open WorkFlowDialog has its email-and-attachment rows recorded,
            // that upload type chosen, and its upload button pressed.
            System.Windows.Forms.Timer upload = new System.Windows.Forms.Timer { Interval = 200 };
            upload.Tick += delegate
            {
                foreach (WorkFlowDialog dialog in System.Windows.Forms.Application.OpenForms.OfType<WorkFlowDialog>().ToList())
                {
                    // Row names as listed by the dialog: the message file first, then its
                    // attachment.
                    rows = dialog[UploadItemType.EmailAndAttachment].ItemRows.Select(row => row.Name.Text).ToArray();
                    dialog.UploadItemType = UploadItemType.EmailAndAttachment;
                    dialog.UploadBtn.PerformClick();
                }
            };
            upload.Start();
            try
            {
                // The dropped file list is a FileDrop DataObject holding the path of the .msg
                // file; the rows are asserted after this call returns, so the dialog has been
                // shown and answered by then.
                uploadController.Upload(Entity("Shared Documents/Reports"), new DataObject(DataFormats.FileDrop, new[] { mail }));
                Assert.Equal(new[] { "Status.msg", "plan.txt" }, rows);
                // Until both uploads have ended, which is when each file is in the index.
                for (DateTime end = DateTime.Now.AddSeconds(30); Items().Count(i => i.Description == "plan.txt" || i.Description == "Status.msg") < 2 && DateTime.Now < end; Thread.Sleep(20))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // The attachment is stored as its own file with the bytes taken out of the
                // message.
                Assert.Equal("the plan", Encoding.UTF8.GetString(server.GetFile("Shared Documents/Reports/plan.txt")));
                // The message itself is uploaded byte for byte as the file written to disk.
                Assert.Equal(System.IO.File.ReadAllBytes(mail), server.GetFile("Shared Documents/Reports/Status.msg"));
            }
            finally
            {
                upload.Dispose();
                uploadController.Dispose();
                view.Sidebar.Dispose();
            }
        }
    }
}
