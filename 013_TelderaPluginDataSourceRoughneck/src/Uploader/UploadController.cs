/*
 * Runs uploads into Roughneck from two paths. In the drag-and-drop path, Upload gathers the
 * dropped data behind a wait dialog, lets the user confirm it in a workflow dialog, lists each
 * chosen item in the progress form and queues an Uploader on the first scheduler. In the sync-file
 * path, SyncFileController raises an event; the handler copies the file, builds an UploadItem and
 * an UploadTask, queues the task on the second scheduler and tracks it in a locked list until it
 * finishes and reports back. Init must run first, because it wires the scheduler handlers and
 * looks up the SyncFileController.
 */
using System;
using System.Collections.Generic;
using Teldera.UI.Framework;
using Teldera.Plugin.DataSource.Roughneck.Configuration;
using Teldera.DataStore;
using Teldera.Utility;
using Teldera.UI.Controllers;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.Plugin.DataSource.Roughneck.Data;
using Peldetix.Roughneck.Entities;
using Teldera.Plugin.Uploader;
using Teldera.Entities;

using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    public class UploadController: BaseController
    {
        public const string NAME = "Roughneck.UploadController";

        private readonly ConfigurationController configurationController;
        private SyncFileController syncFileController;
        /// <summary>
        /// Runs Uploader tasks from the drag-and-drop path; each task is started through
        /// Scheduler_TaskStart.
        /// </summary>
        private readonly TaskScheduler<Uploader> scheduler = new TaskScheduler<Uploader>();
        /// <summary>
        /// Runs sync-file UploadTasks; each task is started through Controller_TaskStart, which
        /// also reports the result back to the sync event.
        /// </summary>
        private readonly TaskScheduler<UploadTask> scheduler2 = new TaskScheduler<UploadTask>();
        /// <summary>
        /// Holds sync tasks that are queued or running. Every access locks the list, because it is
        /// filled by the sync event handler and emptied when a task starts running.
        /// </summary>
        private readonly IList<UploadTask> u2s = new List<UploadTask>();
        private readonly Crawler crawler;
        private readonly BaseProgressFormController progForm = new BaseProgressFormController();
        private readonly DataStoreManager dataStoreManager;

        public UploadController(DataStoreManager dataStoreManager, ConfigurationController configurationController, Crawler crawler)
            : base(NAME)
        {
            ArgumentValidator.ValidateNotNull(dataStoreManager, StringLibrary.Parameter_DataStoreManager);
            ArgumentValidator.ValidateNotNull(configurationController, StringLibrary.Parameter_AdminConfigurationController);
            ArgumentValidator.ValidateNotNull(crawler, StringLibrary.Parameter_Crawler);

            this.dataStoreManager = dataStoreManager;
            this.configurationController = configurationController;
            this.crawler = crawler;
        }

        public override void Init(Model model, View view, IDictionary<string, IController> controllers)
        {
            base.Init(model, view, controllers);
            progForm.Init(model, view, controllers);

            scheduler.TaskStart += new EventHandler<TaskStartEventArgs<Uploader>>(Scheduler_TaskStart);
            scheduler2.TaskStart += new EventHandler<TaskStartEventArgs<UploadTask>>(Controller_TaskStart);

            // Throws if the controllers dictionary has no entry under that name, or if the entry
            // is not a SyncFileController.
            syncFileController = (SyncFileController)controllers[SyncFileController.NAME];
            syncFileController.UploadSyncFile += new EventHandler<UploadSyncFileEventArgs>(UploadController_UploadSyncFile);
            syncFileController.ShowUploadDialog += new EventHandler<EventArgs>(UploaderController_ShowUploadDialog);
        }

        public override void Dispose()
        {
            // The guarded block runs only once, but base.Dispose is called on every call.
            if (!Disposed)
            {
                // Every upload listed in the progress form is told it was cancelled before the
                // schedulers are torn down.
                foreach (var item in progForm.UploadItems)
                {
                    item.RaiseUserCancelled();
                }

                scheduler.TaskStart -= Scheduler_TaskStart;
                scheduler.Dispose();
                scheduler2.TaskStart -= Controller_TaskStart;
                scheduler2.Dispose();
                progForm.ClearUploads();
                progForm.Dispose();

                syncFileController.UploadSyncFile -= UploadController_UploadSyncFile;
                syncFileController.ShowUploadDialog -= UploaderController_ShowUploadDialog;
            }

            base.Dispose();
        }

        public void Upload(RoughneckItem destinationItem, IDataObject dataObject)
        {
            IDataObject draggedData = dataObject;
            WaitDialog initDialog = new WaitDialog(StringLibrary.LoadingDialog_Title, StringLibrary.LoadingDialog_Text);
            WorkFlowDialogController uploadDialog = new WorkFlowDialogController(dataStoreManager, destinationItem);
            // This handler fills the workflow dialog while the wait dialog is shown. The finally
            // block hides and disposes the wait dialog even if reading the dropped data throws.
            initDialog.ForegroundThread += (e, t) =>
                {
                    try
                    {
                        if (draggedData.IsFileDrop())
                        {
                            var filePaths = draggedData.ConvertFileDrop();
                            uploadDialog.SetItems(filePaths);
                        }
                        else if (draggedData.IsOutlookEmailDrop())
                        {
                            // For an Outlook email drop, the mail items are read from the Outlook
                            // helper rather than from the dropped data. A null result leaves the
                            // workflow dialog without items.
                            var mailItems = OutlookAccessorHelper.Instance.GetMailItems();
                            if (mailItems != null)
                                uploadDialog.SetItems(mailItems);
                        }
                        else
                        {
                            var mailAttachments = draggedData.ConvertOutlookAttachmentDrop();

                            if (mailAttachments != null)
                                uploadDialog.SetItems(mailAttachments);
                        }
                    }
                    finally
                    {
                        initDialog.Hide();
                        initDialog.Dispose();
                    }
                };

            // Blocks until the wait dialog closes, so the workflow dialog is shown only after its
            // items have been set.
            initDialog.ShowDialog();

            if (uploadDialog.ShowDialog(View.Sidebar) == DialogResult.OK)
            {
                // All confirmed items are listed in the progress form before any is scheduled. The
                // cast throws if an upload item is not an UploadItem.
                var upInfos = new List<UploadItem>();
                foreach (var item in uploadDialog.UploadItems)
                {
                    progForm.AddUpload(item);
                    upInfos.Add((UploadItem)item);
                }

                foreach (var upload in upInfos)
                {
                    scheduler.AddTask(new Uploader(crawler, configurationController, upload));
                }
            }

            uploadDialog.Dispose();
        }
        #region private methods
        private void Scheduler_TaskStart(object e, TaskStartEventArgs<Uploader> t)
        {
            // The drag-and-drop upload runs only when the scheduler starts the task.
            t.Parameter.Upload();
        }

        private void UploadController_UploadSyncFile(object e, UploadSyncFileEventArgs t)
        {
            //ensure that the item being synced is Roughneck-based
            if (t.SyncFile.FileItem.Source == PluginInfo.PLUGIN_NAME)
            {
                t.BeginUpload();

                Teldera.Entities.Item fileItem = t.SyncFile.FileItem;

                // The upload works on a copy of the file; DeleteOnCompletion is set on the item
                // below.
                string sPath = t.CreateCopy();

                string destination = String.Empty;

                // The destination is the display text of the parent location, equipment or work
                // order from the local repository. It stays empty when the parent is not found or
                // the parent type is none of these three.
                switch (Helper.ParseParentType(fileItem))
                {
                    case AttachmentParentType.Location:
                        LocationLocal location = crawler.DataRepository.GetLocation(Helper.ParseParentId(fileItem));
                        if (location != null)
                        {
                            destination = Helper.GenerateDisplayText(location);
                        }
                        break;
 
                    case AttachmentParentType.Equipment:
                        EquipmentLocal equipment = crawler.DataRepository.GetEquipment(Helper.ParseParentId(fileItem));
                        if (equipment != null)
                        {
                            destination = Helper.GenerateDisplayText(equipment);
                        }
                        break;
 
                    case AttachmentParentType.WorkOrder:
                        WorkOrderLocal workOrder = crawler.DataRepository.GetWorkOrder(Helper.ParseParentId(fileItem));
                        if (workOrder != null)
                        {
                            destination = Helper.GenerateDisplayText(workOrder);
                        }
                        break;
                }

                var info = new UploadItem()
                {
                    RelatedAccount = Helper.ParseAccountName(fileItem),
                    Name = fileItem.Description,
                    Description = fileItem.Description,
                    Destination = destination,
                    CanBeCancelled = true,
                    ParentType = Helper.ParseParentType(fileItem),
                    ParentId = Helper.ParseParentId(fileItem),
                    RelatedFileItem = fileItem,
                    Path = sPath,
                    DeleteOnCompletion = true,
                };

                var uploader = new Uploader(crawler, configurationController, info);

                // IsCancelledBeforeExit starts as SyncFileController's IsUploadingBeforeExit. When
                // that is true, the upload is listed in the progress form right away.
                var task = new UploadTask()
                {
                    SyncFileEventArgs = t,
                    Uploader = uploader,
                    Info = info,
                    IsCancelledBeforeExit = syncFileController.IsUploadingBeforeExit,
                };

                if (task.IsCancelledBeforeExit)
                {
                    AddUploadToProgForm(info);
                }

                scheduler2.AddTask(task);

                lock (u2s)
                {
                    u2s.Add(task);
                }
            }
        }

        void UploaderController_ShowUploadDialog(object sender, EventArgs e)
        {
            // The progress form is made modal before the pending uploads are examined.
            SetProgFormModal(true);

            List<UploadTask> list = null;
            lock (u2s)
            {
                // A snapshot is taken under the lock so the loop below does not hold the lock
                // while it works.
                list = new List<UploadTask>(u2s);
            }

            bool anyUploads = false;

            // While uploads are running before exit, each tracked task not yet listed is flagged
            // and added to the progress form, so no task is added twice.
            if (syncFileController.IsUploadingBeforeExit == true)
            {
                foreach (var task in list)
                {
                    if (task.IsCancelledBeforeExit == false)
                    {
                        task.IsCancelledBeforeExit = true;
                        AddUploadToProgForm(task.Info);
                        anyUploads = true; ;
                    }
                }
            }

            // Shows the form explicitly only when tasks exist but none were newly added by the
            // loop above.
            if (anyUploads == false && list.Count > 0)
            {
                ShowProgForm();
            }
        }

        private void Controller_TaskStart(object e, TaskStartEventArgs<UploadTask> t)
        {
            UploadTask info = t.Parameter;

            try
            {
                // The finally block runs even if the upload throws, so the task always leaves the
                // list and the sync event is ended. Success is reported only when the item's
                // status is Completed, along with the uploader's new file item.
                info.Uploader.Upload();
            }
            finally
            {
                lock (u2s)
                {
                    u2s.Remove(info);
                }

                info.SyncFileEventArgs.EndUpload(info.Info.Status == UploadStatus.Completed, info.Uploader.NewFileItem);
            }
        }

        private void AddUploadToProgForm(UploadItem uploadInfo)
        {
            ((Control)View.Sidebar).BeginInvoke(new EventHandler(delegate
            {
                progForm.AddUpload(uploadInfo);
            }));
        }

        private void SetProgFormModal(bool value)
        {
            // The value is captured into a local so the queued delegate uses it when it runs on
            // the UI thread.
            bool modal = value;

            ((Control)View.Sidebar).BeginInvoke(new EventHandler(delegate
            {
                progForm.SetProgressFormModal(modal);
            }));
        }

        private void ShowProgForm()
        {
            ((Control)View.Sidebar).BeginInvoke(new EventHandler(delegate
            {
                progForm.ShowProgressForm();
            }));
        }
        #endregion

        #region nested types
        /// <summary>
        /// Carries one sync-file upload: the event arguments to end, the uploader that runs, the
        /// item shown in the progress form, and whether it has already been listed there.
        /// </summary>
        private sealed class UploadTask
        {
            public UploadSyncFileEventArgs SyncFileEventArgs { get; set; }

            public Uploader Uploader { get; set; }

            public UploadItem Info { get; set; }

            public bool IsCancelledBeforeExit { get; set; }
        }
        #endregion

    }
}
