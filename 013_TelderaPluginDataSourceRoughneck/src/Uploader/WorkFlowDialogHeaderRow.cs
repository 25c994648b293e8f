using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    /// <summary>
    /// A panel which adds and keeps track of a WorkFlowHeaderRow and its controls.
    /// </summary>
    public class WorkFlowDialogHeaderRow : BaseWorkFlowDialogHeaderRow
    {
        /// <summary>
        /// The label heading the description column.
        /// </summary>
        private Label m_SubTargetLbl;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkFlowDialogHeaderRow"/> class.
        /// </summary>
        public WorkFlowDialogHeaderRow()
        {
            // The name column also heads the description box, which comes directly after it in the
            // item rows.
            Name.Text += " / Description";
            // A blank label fills the extra column so the header keeps the same cell count as the
            // item rows.
            m_SubTargetLbl = CreateDefaultLabel(" ");
        }

        /// <summary>
        /// Gets the controls to add to the panel.
        /// </summary>
        /// <value>The controls.</value>
        public override IList<Control> Controls
        {
            get
            {
                IList<Control> controls = base.Controls;

                controls.Add(m_SubTargetLbl);

                return controls;
            }
        }
    }
}
