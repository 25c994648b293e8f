/*
 * Builds the dialog's shared row, whose tags, description and folder boxes sit above the per-item
 * rows. The constructor casts the base item rows to this plugin's row type and fills the shared
 * tag box with the tag list and a placeholder phrase. It then gathers the matching box from every
 * item row and hands each shared box, with its per-row counterparts and placeholder, to a
 * CommonRowTextController. Setting Folder on the shared row assigns that folder to every item row,
 * and each item row then rewrites its folder text and raises DestinationPathChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Plugin.Uploader;
using Teldera.Utility;
using Wintellect.PowerCollections;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class WorkFlowDialogCommonRow : BaseWorkFlowDialogCommonRow
    {
        readonly WorkFlowDialogItemRowControls _rowControls = new WorkFlowDialogItemRowControls();
        readonly IEnumerable<WorkFlowDialogItemRow> _itemRows;

        public WorkFlowDialogCommonRow(IEnumerable<BaseWorkFlowDialogItemRow> itemRows, IList<string> allTags)
            :base(itemRows)
        {
            // Each base row is cast to this plugin's row type, so a row of any other type throws
            // InvalidCastException in the constructor.
            _itemRows = new List<WorkFlowDialogItemRow>(
                Algorithms.Convert(itemRows, delegate(BaseWorkFlowDialogItemRow item) { return (WorkFlowDialogItemRow)item; }));

            _rowControls.TagsTextBox.AllChoices = allTags;
            _rowControls.TagsTextBox.SetTextSilent(Resources.PhraseEnterTagsHere);

            // Filled in item-row order, with one box of each kind per row.
            IList<Control> tagTextBoxes = new List<Control>();
            IList<Control> descriptionTextBoxes = new List<Control>();
            IList<Control> fileNameTextBoxes = new List<Control>();
            foreach (WorkFlowDialogItemRow itemRow in itemRows)
            {
                tagTextBoxes.Add(itemRow.RowControls.TagsTextBox);
                descriptionTextBoxes.Add(itemRow.RowControls.DescriptionTextBox);
                fileNameTextBoxes.Add(itemRow.RowControls.FolderTextBox);
            }

            // No reference to these controllers is kept here.
            new CommonRowTextController(_rowControls.TagsTextBox, tagTextBoxes, Resources.PhraseEnterTagsHere);
            new CommonRowTextController(_rowControls.DescriptionTextBox, descriptionTextBoxes, Resources.PhraseEnterDescriptionHere);
            new CommonRowTextController(_rowControls.FolderTextBox, fileNameTextBoxes, Resources.PhraseEnterDestinationPathHere);
        }

        public override IList<Control> Controls
        {
            get
            {
                // The shared controls are appended after the base controls, in the same order an
                // item row uses, so they fall into the same table columns.
                IList<Control> result = base.Controls;
                _rowControls.AddControls(result);
                return result;
            }
        }

        public WorkFlowDialogItemRowControls RowControls
        {
            get { return _rowControls; }
        }

        public BoxnetFolder Folder
        {
            set
            {
                // A null folder is rejected before any item row is changed.
                ArgumentValidator.ValidateNotNull(value, "Folder");
                foreach (WorkFlowDialogItemRow itemRow in _itemRows)
                    itemRow.Folder = value;
            }
        }
    }
}
