/*
 * Runs drag-and-drop uploads into a SharePoint folder. Upload picks the first matching upload rule
 * set, shows a wait dialog while the dropped data is read into a workflow dialog, and, if the user
 * confirms, registers each resulting item with the progress controller and queues one Uploader per
 * item on a task scheduler. Init must be called before uploads are queued, because it hooks the
 * scheduler's TaskStart event that actually runs each Uploader. Dispose cancels every item still
 * known to the progress controller before tearing the scheduler and progress controller down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Teldera.Entities;
using Teldera.DataStore;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.UI;
using Teldera.Search;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;
using Teldera.Utility;
using Teldera.Plugin.Uploader;
using log4net;
using System.Collections;

namespace Teldera.Plugin.DataSource.SharePoint {
	public class UploadController : BaseController {
		public const string NAME = "SharePoint.UploadController";
		private readonly ConfigurationController configurationController;
		private readonly Crawler crawler;
		private readonly DataStoreManager dataStoreManager;
		private readonly TaskScheduler<Uploader> uploaders = new TaskScheduler<Uploader>();
		private readonly BaseProgressFormController progressController = new BaseProgressFormController();
		/// <summary>
		/// Never null after construction: it is either parsed from the rules file or an empty list.
		/// </summary>
		private readonly IList<UploadRuleSet> ruleSets;

		public UploadController(DataStoreManager dataStoreManager, ConfigurationController configurationController, Crawler crawler)
			: base(NAME) {
			ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
			ArgumentValidator.ValidateNotNull(configurationController, "configurationController");
			ArgumentValidator.ValidateNotNull(crawler, "crawler");

			this.dataStoreManager = dataStoreManager;
			this.configurationController = configurationController;
			this.crawler = crawler;
			// The rules file is optional; when it is missing, or fails to load or parse, the error
			// is logged and the empty list below is used.
			string rulesFile = Path.Combine(ApplicationPaths.PluginsFolder, "PluginRuleSet.xml");
			if (File.Exists(rulesFile)) {
				try {
					XmlDocument doc = new XmlDocument();
					doc.Load(rulesFile);
					this.ruleSets = UploadRuleSetParser.ParseXml(doc.SelectSingleNode("RuleSets"));
				}
				catch (Exception exc) {
					log.Error("Could not load upload plugin rules.", exc);
				}
			}
			if (this.ruleSets == null) {
				this.ruleSets = new List<UploadRuleSet>();
			}
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(UploadController));

		public override void Init(Model model, View view, IDictionary<string, IController> controllers) {
			base.Init(model, view, controllers);
			// The progress controller shares this controller's model, view and controller map.
			this.progressController.Init(model, view, controllers);
			// Without this subscription queued uploaders would never run, since the handler is
			// what calls Uploader.Upload.
			this.uploaders.TaskStart += new EventHandler<TaskStartEventArgs<Uploader>>(uploaders_TaskStart);
		}

		public override void Dispose() {
			if (!this.Disposed) {
				// Raising the cancel event lets each running Uploader cancel its web request
				// before the scheduler is disposed.
				foreach (BaseUploadItem item in this.progressController.UploadItems) {
					item.RaiseUserCancelled();
				}
				this.uploaders.TaskStart -= new EventHandler<TaskStartEventArgs<Uploader>>(uploaders_TaskStart);
				this.uploaders.Dispose();
				this.progressController.ClearUploads();
				this.progressController.Dispose();
			}
			base.Dispose();
		}

		void uploaders_TaskStart(object sender, TaskStartEventArgs<Uploader> e) {
			e.Parameter.Upload();
		}


		public void Upload(SharePointEntity destinationFolder, IDataObject dataObject) {
			#region Load some important variables

			SiteConfiguration configuration = this.configurationController.GetSiteConfiguration(destinationFolder.RootSiteUrl);
			SharePointDocumentLibrary library = destinationFolder.GetDocumentLibrary();
			SharePointSite site = destinationFolder.GetSite();

			#region Look for a valid set of upload rules

			// Rule sets are tried in file order and the first hit wins. An empty Site or Library
			// matches anything, and names are compared ignoring case. Example: with sets {Site
			// "HR", Library ""} then {Site "", Library ""}, any library on site "hr" gets the
			// first; every other site gets the second. With no match the empty rule set is used.
			UploadRuleSet ruleSet = UploadRuleSet.EmptyRuleSet;
			foreach (UploadRuleSet rs in this.ruleSets) {
				if (String.IsNullOrEmpty(rs.Site) || String.Equals(rs.Site, site.Name, StringComparison.OrdinalIgnoreCase)) {
					if (String.IsNullOrEmpty(rs.Library) || String.Equals(rs.Library, library.Name, StringComparison.OrdinalIgnoreCase)) {
						ruleSet = rs;
						break;
					}
				}
			}

			#endregion

			#endregion

			WaitDialog modelWaitDialog = new WaitDialog(Messages.TreeView_Rules_LoadingMessage, Messages.TreeView_Rules_LoadingMessageBody);
			WorkFlowDialogController formController = new WorkFlowDialogController(this.dataStoreManager, destinationFolder, configuration, ruleSet);
			// Reads the dropped data while the wait dialog is shown. The dialog is hidden and
			// disposed in the finally block whether or not reading throws.
			modelWaitDialog.ForegroundThread += delegate(object sender, EventArgs e) {
				try {
					if (DragDropHelper.IsFileDrop(dataObject)) {
						string[] files = DragDropHelper.ConvertFileDrop(dataObject);
						// A file drop counts as an email drop only if every path is a non-folder
						// .msg file; the loop stops at the first path that is not. An empty file
						// list leaves the flag true.
						bool isEmailDrop = true;
						foreach (string path in files) {
							if (FileUtility.IsFolder(path)) {
								isEmailDrop = false;
								break;
							}
							else if (!String.Equals(FileUtility.GetExtension(path), ".msg", StringComparison.OrdinalIgnoreCase)) {
								isEmailDrop = false;
								break;
							}
						}
						if (isEmailDrop) {
							// Dropped .msg files are read as mail items, and DeleteEmails is
							// switched off for them.
							formController.DeleteEmails = false;
							formController.SetItems(OutlookAccessorHelper.Instance.GetMailItems(files));
						}
						else {
							formController.SetItems(files);
						}
					}
					else if (DragDropHelper.IsOutlookEmailDrop(dataObject)) {
						IList<MailItemInfo> mail = OutlookAccessorHelper.Instance.GetMailItems();
						if (mail != null) {
							formController.SetItems(mail);
						}
					}
					else {
						// Anything that is neither a file drop nor an Outlook email drop is
						// treated as an Outlook attachment drop; a null result leaves the dialog
						// with no items.
						IList<MailAttachment> attachments = DragDropHelper.ConvertOutlookAttachmentDrop(dataObject);
						if (attachments != null) {
							formController.SetItems(attachments);
						}
					}
				}
				finally {
					modelWaitDialog.Hide();
					modelWaitDialog.Dispose();
				}
			};

			modelWaitDialog.ShowDialog();
			if (formController.ShowDialog(this.View.Sidebar) == DialogResult.OK) {
				// Every item is registered with the progress controller before any upload task is
				// queued. The cast assumes the dialog produces UploadItem instances.
				IList<UploadItem> items = new List<UploadItem>();
				foreach (BaseUploadItem item in formController.UploadItems) {
					this.progressController.AddUpload(item);
					items.Add((UploadItem)item);
				}

				foreach (UploadItem item in items) {
					this.uploaders.AddTask(new Uploader(this.dataStoreManager, this.crawler, item));
				}
			}
			// Reached after either dialog result, so the workflow dialog is disposed whether or
			// not anything was queued.
			formController.Dispose();
		}
	}
}
