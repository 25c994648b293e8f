using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    /// <summary>
    /// A panel which adds and keeps track of a WorkFlowCommonRow and its controls.
    /// </summary>
    public class WorkFlowDialogCommonRow : BaseWorkFlowDialogCommonRow
    {
        /// <summary>
        /// Controls used by this row.
        /// </summary>
        private readonly WorkFlowDialogItemRowControls m_RowControls = new WorkFlowDialogItemRowControls();

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkFlowDialogCommonRow"/> class.
        /// </summary>
        /// <param name="itemRows">The item rows.</param>
        public WorkFlowDialogCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows) : base(itemRows)
        {
            // Tie controls
            IList<Control> itemRowDescriptionControls = new List<Control>();
            // Every item row is assumed to be a WorkFlowDialogItemRow; any other row type throws
            // an invalid cast here.
            foreach (WorkFlowDialogItemRow itemRow in itemRows)
            {
                itemRowDescriptionControls.Add(itemRow.RowControls.DescriptionTextBox);
            }

            // The controller links the common description box to each row's description box; it is
            // not stored, so it lives as long as the event handlers it attaches.
            new CommonRowTextController(m_RowControls.DescriptionTextBox, itemRowDescriptionControls, "Description:");
        }

        /// <summary>
        /// Gets the controls this row uses.
        /// </summary>
        /// <value>The row controls.</value>
        public WorkFlowDialogItemRowControls RowControls
        {
            get
            {
                return m_RowControls;
            }
        }

        /// <summary>
        /// Gets the controls to add to the panel.
        /// </summary>
        /// <value>The controls.</value>
        public override IList<Control> Controls
        {
            get
            {
                // The description box is appended after the base controls so it lands in the
                // column after them.
                IList<Control> controls = base.Controls;

                // The same control instance is added each time the property is read.
                m_RowControls.AddControls(controls);

                return controls;
            }
        }
    }
}
