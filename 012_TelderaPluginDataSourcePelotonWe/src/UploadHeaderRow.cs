/*
 * Header row of the upload table that adds a "Delete?" check box to the table's last column. Its
 * tooltip explains that the local copy is deleted after uploading, and the box is disposed with
 * the row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class UploadHeaderRow : BaseUploadHeaderRow
	{
		private readonly CheckBox m_deleteCheckBox = new CheckBox
		{
			AutoSize = false,
			CheckAlign = ContentAlignment.MiddleLeft,
			Dock = DockStyle.Fill,
			TextAlign = ContentAlignment.MiddleLeft,
			Text = "Delete?",
		};

		public const String TOOL_TIP_TEXT = "Delete the local copy of the file after uploading";

		public UploadHeaderRow(ToolTip toolTip)
		{
			toolTip.SetToolTip(m_deleteCheckBox, TOOL_TIP_TEXT);	
		}

		public CheckBox DeleteCheckBox
		{
			get { return m_deleteCheckBox; }
		}

		public override void AddToTable(TableLayoutPanel table)
		{
			base.AddToTable(table);

			// This is added after the base row so it lands in the last column of row 0.
			table.Controls.Add(m_deleteCheckBox, table.ColumnCount - 1, 0);
		}

		public override void Dispose()
		{
			m_deleteCheckBox.Dispose();

			base.Dispose();
		}
	}
}
