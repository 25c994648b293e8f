using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Roughneck.Uploader
{
    /// <summary>
    /// Controls used for an upload row.
    /// </summary>
    public class WorkFlowDialogItemRowControls
    {
        /// <summary>
        /// The description.
        /// </summary>
        private readonly TextBox m_Description = new TextBox { AutoSize = false, Dock = DockStyle.Fill };

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description text box.</value>
        public TextBox DescriptionTextBox
        {
            get
            {
                return m_Description;
            }
        }

        /// <summary>
        /// Adds the controls to the specified list.
        /// </summary>
        /// <param name="controls">The list.</param>
        public void AddControls(ICollection<Control> controls)
        {
            ArgumentValidator.ValidateNotNull(controls, "controls");

            // The single text box is added each time this is called, so the same control can be
            // put into several lists.
            controls.Add(m_Description);
        }
    }
}
