/*
 * Top row of the attachment dialog, whose UWI, type and date inputs act on every item row under
 * it. The constructor loads the UWI and type autocomplete choices from the repositories and shows
 * gray placeholder text when no default UWI is given. It then links two CommonRowTextController
 * instances and a date handler so edits made here reach the item rows. Controls adds this row's
 * three inputs after the base row's controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;
using Teldera.Utility;
using Wintellect.PowerCollections;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class WorkFlowDialogCommonRow : BaseWorkFlowDialogCommonRow
	{
		#region Fields

		private readonly IList<WorkFlowDialogItemRow> itemRows;

		private readonly WorkFlowDialogItemRowControls rowControls = new WorkFlowDialogItemRowControls();

		#endregion

		#region Constructors

		public WorkFlowDialogCommonRow(IList<BaseWorkFlowDialogItemRow> itemRows, AttachmentTypeRepository typeRepository,
			WellRepository wellRepository, string defaultUwi)
			: base(itemRows)
		{
			// Every row passed in must be a WorkFlowDialogItemRow; any other type throws while the
			// list is built.
			this.itemRows = new List<WorkFlowDialogItemRow>(Algorithms.Convert(itemRows, e => (WorkFlowDialogItemRow)e));

			rowControls.UwiTextBox.AllChoices = wellRepository.GetAllTagNames();

			if (StringUtility.IsNullOrEmpty(defaultUwi))
			{
				rowControls.UwiTextBox.ForeColor = GRAY;
				rowControls.UwiTextBox.SetTextSilent("UWI");
			}
			else
			{
				rowControls.UwiTextBox.ForeColor = BLACK;
				rowControls.UwiTextBox.SetTextSilent(defaultUwi);
			}

			var typeNames = typeRepository.GetAllTagNames();
			// Adds the N/A choice so a row can be uploaded with no type.
			typeNames.Add(WorkFlowDialogItemRowControls.UNSPECIFIED_TYPE);
			rowControls.TypeTextBox.AllChoices = typeNames;

			rowControls.TypeTextBox.SetTextSilent("Type");

			rowControls.DatePicker.ValueChanged += HandleDateTimePickerValueChanged;

			//Handles auto completion in the top row.
			var uwiControls = new List<Control>();
			var typeControls = new List<Control>();

			foreach (WorkFlowDialogItemRow itemRow in itemRows)
			{
				uwiControls.Add(itemRow.RowControls.UwiTextBox);
				typeControls.Add(itemRow.RowControls.TypeTextBox);
			}

			// The placeholder text passed here matches the text set above, so the controller can
			// tell a placeholder from a real entry.
			new CommonRowTextController(rowControls.UwiTextBox, uwiControls, "UWI");

			new CommonRowTextController(rowControls.TypeTextBox, typeControls, "Type");
		}

		#endregion

		#region Getters

		/// <summary>
		/// Base controls come first, then UWI, type and date, matching the header's column order.
		/// </summary>
		public override IList<Control> Controls
		{
			get
			{
				var result = base.Controls;

				rowControls.AddControls(result);

				return result;
			}
		}

		public WorkFlowDialogItemRowControls RowControls
		{
			get { return rowControls; }
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Copies the new date into every item row, overwriting any date picked in a row.
		/// </summary>
		private void HandleDateTimePickerValueChanged(object sender, EventArgs e)
		{
			var selectedDate = rowControls.DatePicker.Value;

			foreach (var itemRow in itemRows)
			{
				itemRow.RowControls.DatePicker.Value = selectedDate;
			}
		}

		#endregion
	}
}
