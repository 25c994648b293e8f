/*
 * Sets up the base upload workflow dialog for WellView: a five-column table, a header row, a
 * common row, and one item row per file, mail item or mail attachment. Every row gets the
 * crawler's type and well repositories and the starting well's tag name as its default UWI.
 * Changes to any item row's UWI, type or upload check box re-check the Upload button. The button
 * stays enabled only when the base allows it and every checked row names at least one well, all of
 * them known, plus a known type or N/A.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.DataStore;
using Teldera.Plugin.Uploader;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class WorkFlowDialogController : BaseWorkFlowDialogController
	{
		#region Fields

		private readonly Crawler crawler;

		/// <summary>
		/// Percent widths totalling 100, one per column. InitializeTable reads them by index, so
		/// the array needs at least ColumnCount entries.
		/// </summary>
		private static readonly ColumnStyle[] TABLE_COLUMN_STYLES = new[]
			{
                new ColumnStyle(SizeType.Percent, 25), 
                new ColumnStyle(SizeType.Percent, 20),
                new ColumnStyle(SizeType.Percent, 20), 
                new ColumnStyle(SizeType.Percent, 20), 
				new ColumnStyle(SizeType.Percent, 15) 
			};

		/// <summary>
		/// Default UWI for every row. It is empty when no well ID was given.
		/// </summary>
		private readonly string wellTagName;

		#endregion

		#region Constructors

		public WorkFlowDialogController(DataStoreManager dataStoreManager, Crawler crawler, string wellId)
			: base(dataStoreManager, new Rectangle(300, 300, 0, 0))
		{
			ArgumentValidator.ValidateNotNull(crawler, "crawler");

			this.crawler = crawler;
			// An empty string is used instead of null because WorkFlowDialogItemRow rejects a null
			// default UWI.
			this.wellTagName = wellId == null ? string.Empty : crawler.WellRepository.GetTagNameByWellID(wellId);
			
			Dialog.Text = "Assign Attachment Details";
		}

		#endregion

		protected override void InitializeTable(TableLayoutPanel table)
		{
			table.ColumnCount = 5;
			table.ColumnStyles.Clear();
			
			for(var i = 0; i < table.ColumnCount; i++)
			{
			    // Each table gets new ColumnStyle objects, so the shared static styles are never
			    // put into a table's collection.
			    table.ColumnStyles.Add(new ColumnStyle(TABLE_COLUMN_STYLES[i].SizeType, TABLE_COLUMN_STYLES[i].Width));
			}
		}

		protected override BaseWorkFlowDialogHeaderRow CreateHeaderRow()
		{
			return new WorkFlowDialogHeaderRow();
		}

		protected override BaseWorkFlowDialogCommonRow CreateCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows)
		{
			var commonRow = new WorkFlowDialogCommonRow(itemRows, crawler.AttachmentTypeRepository, crawler.WellRepository, wellTagName);
			return commonRow;
		}

		protected override BaseWorkFlowDialogItemRow CreateItemRowForFile(string filename)
		{
			var itemRow = new WorkFlowDialogItemRow(filename, crawler.AttachmentTypeRepository, crawler.WellRepository, wellTagName);
			
			InitItemRow(itemRow);
			
			return itemRow;
		}

		protected override BaseWorkFlowDialogItemRow CreateItemRowForEmail(MailItemInfo mailItem)
		{
			var itemRow = new WorkFlowDialogItemRow(mailItem, crawler.AttachmentTypeRepository, crawler.WellRepository, wellTagName);
			
			InitItemRow(itemRow);

			return itemRow;
		}

		protected override BaseWorkFlowDialogItemRow CreateItemRowForAttachment(MailAttachment attachment)
		{
			var itemRow = new WorkFlowDialogItemRow(attachment, crawler.AttachmentTypeRepository, crawler.WellRepository, wellTagName);
			
			InitItemRow(itemRow);

			return itemRow;
		}

		protected override void InitItemRow(BaseWorkFlowDialogItemRow itemRow)
		{
			base.InitItemRow(itemRow);
			
			// Every row this controller creates is a WorkFlowDialogItemRow, so the cast holds for
			// the rows made by the methods above.
			var wellviewItemRow = (WorkFlowDialogItemRow)itemRow;

			wellviewItemRow.UwiChanged += HandleEntryChanged;
			wellviewItemRow.TypeChanged += HandleEntryChanged;
			// UploadChanged is declared on the base row. All three events lead to the same check.
			wellviewItemRow.UploadChanged += HandleEntryChanged;
		}

		protected override void UpdateUploadButtonState()
		{
			base.UpdateUploadButtonState();

			// The check can only disable the button, never enable one the base turned off.
			if (Dialog.UploadBtn.Enabled)
			{
				var result = true;

				foreach (var itemObj in ItemRows)
				{
					var itemRow = (WorkFlowDialogItemRow)itemObj;

					if (itemRow.Upload.Checked)
					{
						var hasWellId = false;

						// With "A1; XYZ" where XYZ is unknown, the IDs are [id, null] and the
						// button is disabled. An empty UWI gives no IDs, so hasWellId stays false
						// and the button is disabled too.
						foreach (var wellID in itemRow.GetWellIds())
						{
							if (wellID == null)
							{
								result = false;
								// This leaves only the inner loop. result is already false, and
								// nothing later sets it back to true.
								break;
							}
							else
							{
								hasWellId = true;
							}
						}

						if (!hasWellId)
						{
							result = false;
							break;
						}
						// The type must be non-empty and either a known tag or N/A.
						if (StringUtility.IsNullOrEmpty(itemRow.RowControls.TypeTextBox.Text) ||
						    (crawler.AttachmentTypeRepository.GetTypeByTagName(itemRow.RowControls.TypeTextBox.Text) == null &&
						     itemRow.RowControls.TypeTextBox.Text != WorkFlowDialogItemRowControls.UNSPECIFIED_TYPE))
						{
							result = false;
							break;
						}
					}
				}

				Dialog.UploadBtn.Enabled = result;
			}
		}

		#region Event Handlers


		/// <summary>
		/// Used by all three row events.
		/// </summary>
		private void HandleEntryChanged(object sender, EventArgs e)
		{
			UpdateUploadButtonState();
		}

		#endregion
	}
}
