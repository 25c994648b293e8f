/*
 * Table row for one upload item that adds a "Delete?" check box. The box is shown only when the
 * item allows deletion and is tagged with the item's file path. Disposing the row deletes that
 * file if the box is enabled and checked, and reports any failure in an error message box.
 */
using System;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;
using NotSupportedException = System.NotSupportedException;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    public class UploadRow : BaseUploadRow
    {
        #region Variables

        private readonly CheckBox m_deleteCheckBox = new CheckBox
	    {
		    AutoSize = false,
		    CheckAlign = System.Drawing.ContentAlignment.MiddleLeft,
		    Dock = DockStyle.Fill,
		    TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
		    Text = "Delete?",
	    };

        #endregion Variables

        #region Constructor

        public UploadRow(UploadItem uploadItem, ToolTip toolTip)
            : base(uploadItem, toolTip)
        {
            m_deleteCheckBox.Visible = uploadItem.CanDelete;
            m_deleteCheckBox.Tag = uploadItem.Path;

            toolTip.SetToolTip(m_deleteCheckBox, UploadHeaderRow.TOOL_TIP_TEXT);
        }

        #endregion Constructor

        public CheckBox DeleteCheckBox
        {
            get { return m_deleteCheckBox; }
        }

        public override void AddToTable(TableLayoutPanel table)
        {
            base.AddToTable(table);

            // RowCount - 1 relies on the base having already added this row; the box goes in the
            // last column.
            table.Controls.Add(m_deleteCheckBox, table.ColumnCount - 1, table.RowCount - 1);
        }

        public override void Dispose()
        {
            // The deletion happens at disposal, so disposing the rows is what removes files; a
            // failure shows its message and disposal still continues.
            if (m_deleteCheckBox.Enabled && m_deleteCheckBox.Checked)
            {
                try
                {
                    System.IO.File.Delete((String)m_deleteCheckBox.Tag);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Unable to delete file",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            m_deleteCheckBox.Dispose();

            base.Dispose();
        }
    }
}
