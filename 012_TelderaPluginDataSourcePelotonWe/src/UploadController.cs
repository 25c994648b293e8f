/*
 * Drives uploads to a WellView database. Each Upload overload validates its input, fills a
 * workflow dialog with files, mail items or attachments, and hands the resulting upload items to
 * the progress form and the task scheduler only if the user confirms with OK. The dialog's bounds
 * are saved and the dialog disposed whatever the result. A WellView IO object in a wrapper is
 * created under a lock from the current configuration. It is released under the same lock on
 * configuration change or disposal, but only while no upload is queued or uploading.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Plugin.Uploader;
using Teldera.UI.Controls;
using Teldera.UI.Controllers;
using Teldera.UI.Framework;
using Teldera.Utility;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public partial class UploadController : BaseController
	{
		public const String NAME = "UploadController";

		private static readonly ILog m_log = LogManager.GetLogger(typeof(UploadController));

		private readonly DataStoreManager m_dataStoreManager;

		private readonly ConfigurationController m_configController;

		private readonly WellViewIOWrapper m_wellViewIOWrapper;

		private readonly object m_wellViewIOLock = new Object();

		private readonly BaseProgressFormController m_progressFormController = new ProgressFormController();

		/// <summary>
		/// Receives each confirmed upload item; its TaskStart event is handled by
		/// OnUploadTaskStart, subscribed in the constructor.
		/// </summary>
		private readonly TaskScheduler<UploadItem> m_taskScheduler = new TaskScheduler<UploadItem>(1);

		private readonly Crawler m_crawler;

		public UploadController(DataStoreManager dataStoreManager, ConfigurationController configController, Crawler crawler)
			: base(NAME)
		{
			ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");
			ArgumentValidator.ValidateNotNull(configController, "configController");
			ArgumentValidator.ValidateNotNull(crawler, "crawler");

			m_dataStoreManager = dataStoreManager;
			m_configController = configController;
			m_crawler = crawler;

			m_wellViewIOWrapper = new WellViewIOWrapper();
			m_taskScheduler.TaskStart += OnUploadTaskStart;

			// A configuration change drops the current IO object so a later CreateWellViewIOObject
			// call builds one from the new parameters; the release is skipped while uploads are
			// pending.
			configController.ConfigurationChanged += OnConfigurationChanged;
		}

		#region Event Handling

		private void OnConfigurationChanged(Object sender, ConfigurationChangedEventArgs e)
		{
			ReleaseWellViewIOObject();
		}

		#endregion

		/// <summary>
		/// Reads the connection string, user name and password from the configuration as it stands
		/// at call time, and asks the wrapper for an object of the given version.
		/// </summary>
		private void CreateWellViewIOObject(WellViewVersion version)
		{
			ConfigurationProperties configProps = m_configController.ConfigurationProperties;

			lock (m_wellViewIOLock)
			{
				m_wellViewIOWrapper.CreateWellViewIOObject(WellViewDatabaseUtility.GetConnectionString(
					configProps.ConnectionParameters), configProps.ConnectionParameters.Username,
					configProps.ConnectionParameters.Password, version);
			}
		}

		#region Init, Dispose

		public override void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			base.Init(model, view, controllers);

			m_progressFormController.Init(model, view, controllers);
		}

		#endregion Init, Dispose

		#region WorkflowDialog

		public void Upload(IWin32Window owner, string wellId, IList<string> filenames, WaitDialog pleaseWaitDialog)
		{
			ArgumentValidator.ValidateListStrings(filenames, "filepaths");

			var workflow = new WorkFlowDialogController(m_dataStoreManager, m_crawler, wellId);
			workflow.SetItems(filenames);

			if (workflow.ShowDialog(owner) == DialogResult.OK)
			{
				InitUploadItems(workflow);
			}

			SaveUploadDialogSize(workflow);
		}

		public void Upload(IWin32Window owner, string wellId, IList<MailItemInfo> mailItems, WaitDialog pleaseWaitDialog)
		{
			ArgumentValidator.ValidateList(mailItems, "mailItems");

			var workflow = new WorkFlowDialogController(m_dataStoreManager, m_crawler, wellId);
			workflow.SetItems(mailItems);

			if (workflow.ShowDialog(owner) == DialogResult.OK)
			{
				InitUploadItems(workflow);
			}

			SaveUploadDialogSize(workflow);
		}

		public void Upload(IWin32Window owner, string wellId, IList<MailAttachment> mailAttachments, WaitDialog pleaseWaitDialog)
		{
			ArgumentValidator.ValidateList(mailAttachments, "mailAttachments");

			var workflow = new WorkFlowDialogController(m_dataStoreManager, m_crawler, wellId);
			workflow.SetItems(mailAttachments);

			if (workflow.ShowDialog(owner) == DialogResult.OK)
			{
				InitUploadItems(workflow);
			}

			SaveUploadDialogSize(workflow);
		}

		#endregion

		public override void Dispose()
		{
			if (!Disposed)
			{
				// This must run before ClearUploads because it inspects the progress form's upload
				// list; with that list cleared it would see nothing pending and always release.
				ReleaseWellViewIOObject();
				m_taskScheduler.Dispose();
				m_wellViewIOWrapper.Dispose();
				m_progressFormController.ClearUploads();
				m_progressFormController.Dispose();
			}

			base.Dispose();
		}

		private void InitUploadItems(WorkFlowDialogController workflow)
		{
			foreach (UploadItem uploadItem in workflow.UploadItems)
			{
				// The handler only moves a Queued item to Cancelled, so an item already uploading
				// keeps its status.
				uploadItem.UserCancelled += delegate(Object sender, EventArgs dea)
				{
					var anotherUploadItem = (BaseUploadItem)sender;
					if (anotherUploadItem.Status == UploadStatus.Queued)
					{
						anotherUploadItem.Status = UploadStatus.Cancelled;
					}
				};

				m_progressFormController.AddUpload(uploadItem);
				m_taskScheduler.AddTask(uploadItem);
			}
		}

		private void SaveUploadDialogSize(WorkFlowDialogController workflow)
		{
			// Any exception from storing the bounds is swallowed so the workflow is still disposed
			// afterwards.
			try
			{
				m_dataStoreManager.UserData.SetUserData("uploaddialogsize", workflow.Dialog.Bounds);
			}
			catch (Exception)
			{
			}

			workflow.Dispose();
		}

		private void ReleaseWellViewIOObject()
		{
			bool release = true;
			// Keeps the IO object if any item is Queued or Uploading; for example, with one
			// Cancelled and one Queued item nothing is released.
			foreach (BaseUploadItem uploadItem in m_progressFormController.UploadItems)
			{
				if (uploadItem.Status == UploadStatus.Queued || uploadItem.Status == UploadStatus.Uploading)
				{
					release = false;
					break;
				}
			}

			if (release)
			{
				lock (m_wellViewIOLock)
				{
					m_wellViewIOWrapper.DisposeWellViewIOObject();
				}
			}
		}
	}
}
