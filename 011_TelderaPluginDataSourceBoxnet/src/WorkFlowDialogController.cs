/*
 * Drives the Box.net upload dialog. It builds the header, shared and per-item rows, routes every
 * folder button to one shared folder chooser, and flags names that would clash with existing
 * entries. The constructor takes a snapshot of stored items under the default folder into _dict,
 * keyed by path and then by description, and that snapshot becomes the lookup for file conflicts.
 * Folder uploads are checked against the crawler's last crawled tree instead. Conflicts are
 * recomputed once the dialog is shown and again whenever any item row raises
 * DestinationPathChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.Uploader;
using Teldera.UI.Controllers;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class WorkFlowDialogController : BaseWorkFlowDialogController
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WorkFlowDialogController));

        /// <summary>
        /// One style per table column, in the order the row controls are added. The percent columns
        /// sum to 100 (24 + 3 × 20.5 + 14.5), and the conflict and button columns are fixed at 20
        /// and 28 pixels.
        /// </summary>
        private static readonly ColumnStyle[] _columnStyles = new[]
			{
				new ColumnStyle(SizeType.Percent, 24), // item time/file
				new ColumnStyle(SizeType.Percent, 20.5f),
				new ColumnStyle(SizeType.Absolute, 20), // conflict
				new ColumnStyle(SizeType.Percent, 20.5f),
                new ColumnStyle(SizeType.Percent, 20.5f),
                new ColumnStyle(SizeType.Absolute, 28), // choose folder button
				new ColumnStyle(SizeType.Percent, 14.5f)
			};



        readonly IList<string> _allTags;
        readonly BoxnetChooseFolderController _chooseFolderController;
        readonly BoxnetFolder _defaultFolder;
        /// <summary>
        /// Maps a path to the set of descriptions stored under it; the values are always null, so
        /// each inner dictionary acts only as a set.
        /// </summary>
        readonly IDictionary<string, IDictionary<string, Object>> _dict;

        readonly Crawler _crawler;

        public WorkFlowDialogController(DataStoreManager dataStoreManager, Rectangle dialogBounds, IList<string> allTags, BoxnetChooseFolderController chooseFolderController
            , Crawler crawler, BoxnetFolder defaultFolder, string authToken)
            : base(dataStoreManager, dialogBounds)
        {

            // defaultFolder must be non-null, because its Id is read here first.
            Log.DebugFormat("{0} is our defaultFolder", defaultFolder.Id);
            _allTags = allTags;
            _chooseFolderController = chooseFolderController;
            _defaultFolder = defaultFolder;
            _crawler = crawler;

            Dialog.Text = Resources.PhraseSendFileToBoxNet;

            _dict = new Dictionary<string, IDictionary<string, Object>>();
            // Items are loaded once, for the default folder's full path only; folders chosen later
            // are checked against this same snapshot.
            IList<Item> items = DataStoreManager.Item.GetItems(_defaultFolder.GetFullPath(), null, null);
            foreach (Item item in items)
            {
                if (!_dict.ContainsKey(item.Path))
                    _dict[item.Path] = new Dictionary<string, Object>();
                // The item's Description is what RecalculateConflicts matches against a row's
                // name; a duplicate description just overwrites the same null entry.
                _dict[item.Path][item.Description] = null;
            }

            // The first conflict check waits until the dialog is shown.
            Dialog.Shown += Dialog_Shown;
        }

        void Dialog_Shown(object sender, EventArgs e)
        {
            RecalculateConflicts();
        }

        /// <summary>
        /// Hides the base property and casts each item, which works because this plugin's item rows
        /// build an UploadItem in GetUploadItem.
        /// </summary>
        public new IList<UploadItem> UploadItems
        {
            get
            {
                IList<UploadItem> result = new List<UploadItem>();
                foreach (BaseUploadItem item in base.UploadItems)
                    result.Add((UploadItem)item);

                return result;
            }
        }

        protected override BaseWorkFlowDialogHeaderRow CreateHeaderRow()
        {
            return new WorkFlowDialogHeaderRow();
        }

        protected override BaseWorkFlowDialogCommonRow CreateCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows)
        {
            WorkFlowDialogCommonRow result = new WorkFlowDialogCommonRow(itemRows, _allTags);
            result.RowControls.ChooseFolderClick += ChooseFolderClick;
            // The folder box's Tag is how ChooseFolderClick gets from the controls object it
            // receives back to the row that owns it.
            result.RowControls.FolderTextBox.Tag = result;
            return result;
        }

        protected override BaseWorkFlowDialogItemRow CreateItemRowForFile(string filename)
        {
            // Every new row starts at the default folder.
            WorkFlowDialogItemRow result = new WorkFlowDialogItemRow(filename, _defaultFolder, _allTags, Dialog.ToolTip);
            InitItemRow(result);
            return result;
        }

        protected override BaseWorkFlowDialogItemRow CreateItemRowForEmail(MailItemInfo mailItem)
        {
            WorkFlowDialogItemRow result = new WorkFlowDialogItemRow(mailItem, _defaultFolder, _allTags, Dialog.ToolTip);
            InitItemRow(result);
            return result;
        }

        protected override BaseWorkFlowDialogItemRow CreateItemRowForAttachment(MailAttachment attachment)
        {
            WorkFlowDialogItemRow result = new WorkFlowDialogItemRow(attachment, _defaultFolder, _allTags, Dialog.ToolTip);
            InitItemRow(result);
            return result;
        }

        protected override void InitItemRow(BaseWorkFlowDialogItemRow itemRow)
        {
            base.InitItemRow(itemRow);
            var itemRow2 = (WorkFlowDialogItemRow) itemRow;
            // Any folder or valid name change in one row re-runs the conflict check across all
            // rows.
            itemRow2.DestinationPathChanged += delegate
            {
                RecalculateConflicts();
            };
            itemRow2.RowControls.ChooseFolderClick += ChooseFolderClick;
            itemRow2.RowControls.FolderTextBox.Tag = itemRow2;
        }

        /// <summary>
        /// The sender is the WorkFlowDialogItemRowControls that raised the click. If its folder box
        /// Tag is an item row, only that row gets the folder; otherwise the Tag is the shared row,
        /// which passes the folder on to every item row. A null result changes nothing.
        /// </summary>
        void ChooseFolderClick(object sender, EventArgs e)
        {
            BoxnetFolder newFolder = _chooseFolderController.ChooseFolder(Dialog);
            if (newFolder != null)
            {
                var rowControls = (WorkFlowDialogItemRowControls)sender;
                if (rowControls.FolderTextBox.Tag is WorkFlowDialogItemRow)
                    ((WorkFlowDialogItemRow)rowControls.FolderTextBox.Tag).Folder = newFolder;
                else
                    ((WorkFlowDialogCommonRow)rowControls.FolderTextBox.Tag).Folder = newFolder;
            }
        }

        protected override void InitializeTable(TableLayoutPanel table)
        {
            // Clears any existing column styles and adds a fresh copy of each of the 7 entries in
            // _columnStyles.
            table.ColumnCount = 7;
            table.ColumnStyles.Clear();
            for (int i = 0; i < table.ColumnCount; ++i)
                table.ColumnStyles.Add(new ColumnStyle(_columnStyles[i].SizeType, _columnStyles[i].Width));
        }

        /// <summary>
        /// Folder uploads look up the row's folder by ID in the last crawled tree and compare the
        /// row's name with the folder's direct subfolder names. File uploads need the row's folder
        /// text to be a key in _dict and the row's name to be one of that key's descriptions.
        /// </summary>
        void RecalculateConflicts()
        {
            foreach (BaseWorkFlowDialogItemRow child in ItemRows)
            {
                var itemRow = ((WorkFlowDialogItemRow)child);

                if (FileUtility.IsFolder(itemRow.UploadItem.Path))
                {
                    BoxnetFolder folder = _crawler.LastCrawledFolder.FindFolderByID(itemRow.Folder.Id);
                    Log.DebugFormat("folder == null = {0}",(folder==null));
                    // Hidden first, so the label shows only on a match below; an ID missing from
                    // the crawled tree leaves it hidden.
                    itemRow.RowControls.NameConflictLabel.Visible = false;
                    if (folder != null)
                    {
                        foreach (BoxnetFolder subFolder in folder.SubFolders)
                        {
                            // String == is an exact, case-sensitive ordinal comparison.
                            if (subFolder.Name == itemRow.Name.Text)
                            {
                                Log.DebugFormat("AlreadyExists: {0}", subFolder.Name);
                                itemRow.RowControls.NameConflictLabel.Visible = true;
                                break;
                            }
                        }
                    }
                }
                else
                {

                    // Both lookups are exact, and the folder text always ends in '/', so it
                    // matches only keys stored in that same form.
                    itemRow.RowControls.NameConflictLabel.Visible
                    = _dict.ContainsKey(itemRow.RowControls.FolderTextBox.Text)
                    && _dict[itemRow.RowControls.FolderTextBox.Text].ContainsKey(itemRow.Name.Text);
                }
            }
        }
    }
}
