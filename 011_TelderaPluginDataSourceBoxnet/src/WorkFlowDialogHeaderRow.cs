using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;
using Teldera.UI.Resources;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Header labels in the same column order as WorkFlowDialogItemRowControls.AddControls.
    /// </summary>
    public class WorkFlowDialogHeaderRow : BaseWorkFlowDialogHeaderRow
    {
        Label _tagsHeader;
        Label _folderHeader;
        Label _descriptionHeader;

        public WorkFlowDialogHeaderRow()
        {
            // Appends to the base header's text rather than replacing it.
            Name.Text += Resources.PhraseAndFileName;
            _tagsHeader = CreateDefaultLabel(Resources.TableHeaderTags);
            _folderHeader = CreateDefaultLabel(Resources.TableHeaderFolder);
            _descriptionHeader = CreateDefaultLabel(Resources.TableHeaderDescription);
        }

        public override IList<Control> Controls
        {
            get
            {
                IList<Control> result = base.Controls;
                // Placeholders keep the headers lined up with the conflict and button columns.
                result.Add(new Control()); // NameConflictLabel doesn't have a column header, so we'll use a dummy control
                result.Add(_tagsHeader);
                result.Add(_folderHeader);
                result.Add(new Control()); // FolderControl doesn't have a column header, so we'll use a dummy control
                result.Add(_descriptionHeader);
                return result;
            }
        }
    }
}
