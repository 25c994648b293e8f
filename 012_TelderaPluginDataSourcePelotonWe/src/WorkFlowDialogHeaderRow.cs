/*
 * Header labels for the dialog table. The base name label gets " *", and starred Well, Type and
 * Date labels are added after the base labels, in the same order the rows add their UWI, type and
 * date inputs.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.Plugin.Uploader;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class WorkFlowDialogHeaderRow : BaseWorkFlowDialogHeaderRow
	{
		#region Controls

		private Label wellLabel;

		private Label typeLabel;

		private Label dateLabel;

		#endregion

		#region Constructors

		public WorkFlowDialogHeaderRow()
		{
			Name.Text += " *";

			wellLabel = CreateDefaultLabel("Well *");

			typeLabel = CreateDefaultLabel("Type *");

			dateLabel = CreateDefaultLabel("Date *");
		}

		#endregion

		#region Getters

		public override IList<Control> Controls
		{
			get
			{
                var result = base.Controls;

				result.Add(wellLabel);
				result.Add(typeLabel);
				result.Add(dateLabel);

				return result;
			}
		}

		#endregion
	}
}
