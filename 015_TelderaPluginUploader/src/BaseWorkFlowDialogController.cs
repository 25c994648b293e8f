/*
 * Fills a WorkFlowDialog with one header table and one item table per UploadItemType, and reports
 * which items are checked for upload. The SetItems overloads create rows through the abstract
 * factory methods, lay each type out with UpdateTable and choose which type is shown.
 * UpdateUploadButtonState enables Upload only when a type is chosen, at least one row is checked
 * and every checked row has a non-empty name. It runs before showing, on a type change and
 * whenever a row hooked by InitItemRow changes. Subclasses supply the column setup and the row
 * types.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.UI.Controls;
using Teldera.UI.Framework;
using Teldera.Utility;
using log4net;

namespace Teldera.Plugin.Uploader
{
	public abstract class BaseWorkFlowDialogController : IDisposable
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(BaseWorkFlowDialogController));
		private readonly DataStoreManager _dataStoreManager;
		
		protected static readonly RowStyle DIVIDER_ROW_STYLE = new RowStyle(SizeType.Absolute, 9);
		protected static readonly RowStyle DEFAULT_ROW_STYLE = new RowStyle(SizeType.Absolute, 24);
		/// <summary>
		/// Fallback position used when the saved location would put the dialog's top-left off
		/// screen.
		/// </summary>
		private static readonly Point startLocation = new Point(300, 300);
		private readonly WorkFlowDialog _dialog = new WorkFlowDialog();

		protected BaseWorkFlowDialogController(DataStoreManager dataStoreManager, Rectangle dialogBounds)
		{
			_dataStoreManager = dataStoreManager;
			_dialog.Location = dialogBounds.Location;
			if (!FormUtility.IsTopLeftOnScreen(_dialog))
			{
				_dialog.Location = startLocation;
			}
			// A width of 0 means no saved size, so the dialog keeps its default size.
			if (dialogBounds.Width != 0) _dialog.Size = dialogBounds.Size;
			_dialog.UploadItemTypeChanged += _dialog_UploadItemTypeChanged;
		}
		
		public virtual IList<BaseUploadItem> UploadItems
		{
			get
			{
				// Built fresh on each call from the checked rows of the current type, in row
				// order.
				IList<BaseUploadItem> uploadItems = new List<BaseUploadItem>();
				IList<BaseWorkFlowDialogItemRow> itemRows = this._dialog[_dialog.UploadItemType].ItemRows;
				foreach (BaseWorkFlowDialogItemRow itemRow in itemRows)
				{
					if (itemRow.Upload.Checked)
					{
						uploadItems.Add(itemRow.UploadItem);
					}
				}
				return uploadItems;
			}
		}

		public WorkFlowDialog Dialog
		{
			get { return _dialog; }
		}

		protected DataStoreManager DataStoreManager
		{
			get { return _dataStoreManager; }
		}

		protected IList<BaseWorkFlowDialogItemRow> ItemRows
		{
			get { return _dialog[_dialog.UploadItemType].ItemRows; }
		}
		
		protected abstract void InitializeTable(TableLayoutPanel table);
		protected abstract BaseWorkFlowDialogHeaderRow CreateHeaderRow();
		protected abstract BaseWorkFlowDialogCommonRow CreateCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows);
		protected abstract BaseWorkFlowDialogItemRow CreateItemRowForFile(string filename);
		protected abstract BaseWorkFlowDialogItemRow CreateItemRowForEmail(MailItemInfo mailItem);
		protected abstract BaseWorkFlowDialogItemRow CreateItemRowForAttachment(MailAttachment attachment);
		
		public void SetItems(IList<string> filenames)
		{
			ArgumentValidator.ValidateListStrings(filenames, "filenames");
			foreach (string filename in filenames)
			{
				BaseWorkFlowDialogItemRow itemRow = CreateItemRowForFile(filename);
				_dialog[UploadItemType.File].ItemRows.Add(itemRow);
			}
			UpdateTable(UploadItemType.File);
			_dialog.UploadItemType = UploadItemType.File;
			_dialog.UploadChoicesShown = false;
		}
		
		public void SetItems(IList<MailItemInfo> mailItems)
		{
			ArgumentValidator.ValidateList(mailItems, "mailItems");
			foreach (MailItemInfo mailItem in mailItems)
			{
				// Each mail gets two separate row objects, one per table, because a WinForms
				// control can have only one parent.
				_dialog[UploadItemType.Email].ItemRows.Add(CreateItemRowForEmail(mailItem));
				_dialog[UploadItemType.EmailAndAttachment].ItemRows.Add(CreateItemRowForEmail(mailItem));
				foreach (KeyValuePair<string, string> attachment in mailItem.Attachments)
				{
					MailAttachment mailAttachment = new MailAttachment(mailItem.Subject, mailItem.SenderEmailAddress, attachment.Value, attachment.Key);
					_dialog[UploadItemType.Attachment].ItemRows.Add(CreateItemRowForAttachment(mailAttachment));
					_dialog[UploadItemType.EmailAndAttachment].ItemRows.Add(CreateItemRowForAttachment(mailAttachment));	
				}
			} 
			UpdateTable(UploadItemType.Email);
			// With attachments present, three layouts exist and no type is preselected (None). The
			// Upload button then stays disabled until the user picks one.
			if (_dialog[UploadItemType.Attachment].ItemRows.Count > 0)
			{
				UpdateTable(UploadItemType.Attachment);
				UpdateTable(UploadItemType.EmailAndAttachment);
				_dialog.UploadItemType = UploadItemType.None;
				_dialog.UploadChoicesShown = true;
			}
			else
			{
				_dialog.UploadItemType = UploadItemType.Email;
				_dialog.UploadChoicesShown = false;
			}
		}
		
		public void SetItems(IList<MailAttachment> mailAttachments)
		{
			foreach (MailAttachment attachment in mailAttachments)
			{
				_dialog[UploadItemType.Attachment].ItemRows.Add(CreateItemRowForAttachment(attachment));
			} 
			UpdateTable(UploadItemType.Attachment);
			_dialog.UploadItemType = UploadItemType.Attachment;
			_dialog.UploadChoicesShown = false;
		}
		
		public DialogResult ShowDialog(IWin32Window owner)
		{
			// The button state is computed before showing, since rows may have been added without
			// any change event.
			UpdateUploadButtonState();
			return _dialog.ShowDialog(owner);
		}

		public virtual void Dispose()
		{
			_dialog.UploadItemTypeChanged -= _dialog_UploadItemTypeChanged;
		}

		/// <summary>
		/// Subclasses call this for each row they create so edits to a row's checkbox or name
		/// refresh the Upload button.
		/// </summary>
		protected virtual void InitItemRow(BaseWorkFlowDialogItemRow row)
		{
			row.UploadChanged += _dialog_dataGrid_Changed;
			row.NameChanged += _dialog_dataGrid_Changed;
		}

		protected virtual void UpdateUploadButtonState()
		{
			// Starts false only when choices are shown and none is picked. For example, with 3
			// rows, 2 checked and one of those nameless, the result is false; with 0 checked it is
			// also false.
			bool atLeastOneFilled = !_dialog.UploadChoicesShown || !(_dialog.UploadItemType == UploadItemType.None);
			if (atLeastOneFilled)
			{
				int checkedCount = 0;
				foreach (BaseWorkFlowDialogItemRow itemRow in ItemRows)
				{
					if (itemRow.Upload.Checked)
					{
						checkedCount++;
						if (itemRow.Name.Text.Length == 0)
						{
							atLeastOneFilled = false;
							break;
						}
					}
				}
				atLeastOneFilled &= (checkedCount > 0);
			}
			_dialog.UploadBtn.Enabled = atLeastOneFilled;
		}

		private void _dialog_dataGrid_Changed(object sender, EventArgs e)
		{
			UpdateUploadButtonState();
		}

		private void UpdateRow(TableLayoutPanel table, IList<Control> controls, ref int tabIndex)
		{
			// Grows RowCount first and fills the new last row. The caller must add a matching row
			// style. tabIndex is passed by ref so tab order runs on across the header and item
			// tables.
			table.RowCount++;
			int rowIndex = table.RowCount - 1;
			for (int i = 0; i < controls.Count; i++)
			{
				controls[i].TabIndex = tabIndex++;
				table.Controls.Add(controls[i], i, rowIndex);
			}
		}
		
		private void AddDividerRow(TableLayoutPanel table)
		{
			table.RowCount++;
			int rowIndex = table.RowCount - 1;
			Label divider = new Label
			                	{
			                		Dock = DockStyle.Fill,
			                	};
			divider.Paint += divider_Paint;
			table.Controls.Add(divider, 0, rowIndex);
			// The divider spans every column of the table.
			table.SetColumnSpan(divider, table.ColumnCount);
		}

		private void divider_Paint(object sender, PaintEventArgs e)
		{
			Label divider = (Label)sender;
			// Draws a gray line across the divider at half its height; in the 9 px divider row
			// that is y = 4.
			e.Graphics.DrawLine(Pens.Gray, 0, divider.Height / 2, divider.Width - 1, divider.Height / 2);
		}

		private void UpdateTable(UploadItemType type)
		{
			int tabIndex = 0;
			UploadControlCollection uploadControls = _dialog[type];
			// InitializeTable runs first, then row styles and count are reset so rows are rebuilt
			// from zero.
			InitializeTable(uploadControls.HeaderTable);
			uploadControls.HeaderTable.RowStyles.Clear();
			uploadControls.HeaderTable.RowCount = 0;
			uploadControls.HeaderTable.RowStyles.Add(new RowStyle(DEFAULT_ROW_STYLE.SizeType, DEFAULT_ROW_STYLE.Height));
			BaseWorkFlowDialogHeaderRow headerRow = CreateHeaderRow();
			headerRow.Item.Text = WorkFlowDialog.UploadItemCaptions[type];
			UpdateRow(uploadControls.HeaderTable, headerRow.Controls, ref tabIndex);
			// The "all" row appears only for two or more items. A single item gives a header table
			// of just the header row and the divider.
			if (uploadControls.ItemRows.Count > 1)
			{
				BaseWorkFlowDialogCommonRow commonRow = CreateCommonRow(uploadControls.ItemRows);
				uploadControls.HeaderTable.RowStyles.Add(new RowStyle(DEFAULT_ROW_STYLE.SizeType, DEFAULT_ROW_STYLE.Height));
				UpdateRow(uploadControls.HeaderTable, commonRow.Controls, ref tabIndex);
			}
			uploadControls.HeaderTable.RowStyles.Add(new RowStyle(DIVIDER_ROW_STYLE.SizeType, DIVIDER_ROW_STYLE.Height));
			AddDividerRow(uploadControls.HeaderTable);
			InitializeTable(uploadControls.ItemsTable);
			uploadControls.ItemsTable.RowStyles.Clear();
			uploadControls.ItemsTable.RowCount = 0;
			foreach (BaseWorkFlowDialogItemRow itemRow in uploadControls.ItemRows)
			{
				uploadControls.ItemsTable.RowStyles.Add(new RowStyle(DEFAULT_ROW_STYLE.SizeType, DEFAULT_ROW_STYLE.Height));
				UpdateRow(uploadControls.ItemsTable, itemRow.Controls, ref tabIndex);
			}
		}
		
		#region Container event handlers

		void _dialog_UploadItemTypeChanged(object sender, EventArgs e)
		{
			UpdateUploadButtonState();
		}

		#endregion
	}
}
