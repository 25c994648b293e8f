/*
 * Extends the base progress form by adding a 70-pixel delete column to the header and upload
 * tables, and keeps a header delete checkbox in step with the per-row ones. Checking the header
 * copies its state to every visible row box, and a row change recomputes the header as checked,
 * unchecked or indeterminate. Each handler detaches the other handler while it writes, so the two
 * do not set each other off. headerRow is assigned only in CreateHeaderRow, yet AddUpload and both
 * handlers dereference it.
 */
using System;
using Teldera.Plugin.Uploader;
using System.Windows.Forms;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class ProgressFormController : BaseProgressFormController
	{
		private UploadHeaderRow headerRow;

		public ProgressFormController()
		{
		}

		/// <summary>
		/// After the base adds the row, the header box is shown only if at least one row box is
		/// visible, and its state is then recomputed as if a row had changed.
		/// </summary>
		public override void AddUpload(BaseUploadItem uploadItem)
		{
			base.AddUpload(uploadItem);

			bool canDelete = false;
			// Rows come from CreateRow, which always builds UploadRow instances.
			foreach (UploadRow row in UploadRows)
			{
				if (row.DeleteCheckBox.Visible == true)
				{
					canDelete = true;
					break;
				}
			}
			headerRow.DeleteCheckBox.Visible = canDelete;
			if (canDelete == true)
			{
				DeleteCheckBox_CheckedChanged(null, null);
			}
		}

		protected override void SetHeaderTableColumns()
		{
			base.SetHeaderTableColumns();

			// The column count and its style are added together so the extra column gets the fixed
			// 70-pixel width.
			ProgressForm.HeaderTableLayoutPanel.ColumnCount += 1;
			ProgressForm.HeaderTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
		}

		protected override void SetUploadTableColumns()
		{
			base.SetUploadTableColumns();

			ProgressForm.UploadTableLayoutPanel.ColumnCount += 1;
			ProgressForm.UploadTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70));
		}

		protected override BaseUploadHeaderRow CreateHeaderRow()
		{
			headerRow = new UploadHeaderRow(ProgressForm.ToolTip);
			headerRow.DeleteCheckBox.CheckedChanged += new EventHandler(HeaderDeleteCheckBox_CheckedChanged);
			return headerRow;
		}

		protected override BaseUploadRow CreateRow(BaseUploadItem uploadItem)
		{
			// The cast requires an UploadItem; any other BaseUploadItem throws
			// InvalidCastException.
			UploadRow row = new UploadRow((UploadItem)uploadItem, ProgressForm.ToolTip);
			row.DeleteCheckBox.CheckedChanged += new EventHandler(DeleteCheckBox_CheckedChanged);
			return row;
		}

		private void HeaderDeleteCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			UploadRow row;
			foreach (BaseUploadRow baseRow in UploadRows)
			{
				row = (UploadRow)baseRow;
				if (row.DeleteCheckBox.Visible)
				{
					// Detaching prevents each assignment from running the row handler, which would
					// rewrite the header in the middle of the loop.
					row.DeleteCheckBox.CheckedChanged -= new EventHandler(DeleteCheckBox_CheckedChanged);
					row.DeleteCheckBox.Checked = headerRow.DeleteCheckBox.Checked;
					row.DeleteCheckBox.CheckedChanged += new EventHandler(DeleteCheckBox_CheckedChanged);
				}
			}
		}

		/// <summary>
		/// Only visible boxes count: checked and unchecked rows give Indeterminate, all checked
		/// gives Checked, and all unchecked or no visible rows give unchecked.
		/// </summary>
		private void DeleteCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			bool foundCheckedTrue = false;
			bool foundCheckedFalse = false;
			UploadRow row;

			foreach (BaseUploadRow baseRow in UploadRows)
			{
				row = (UploadRow)baseRow;
				if (row.DeleteCheckBox.Visible)
				{
					foundCheckedTrue |= row.DeleteCheckBox.Checked;
					foundCheckedFalse |= !row.DeleteCheckBox.Checked;
				}
			}

			// Detached so the header's own handler does not push this computed state back onto the
			// rows.
			headerRow.DeleteCheckBox.CheckedChanged -= new EventHandler(HeaderDeleteCheckBox_CheckedChanged);
			if (foundCheckedTrue && foundCheckedFalse)
			{
				headerRow.DeleteCheckBox.CheckState = CheckState.Indeterminate;
			}
			else
			{
				headerRow.DeleteCheckBox.Checked = foundCheckedTrue;
			}
			headerRow.DeleteCheckBox.CheckedChanged += new EventHandler(HeaderDeleteCheckBox_CheckedChanged);
		}
	}
}
