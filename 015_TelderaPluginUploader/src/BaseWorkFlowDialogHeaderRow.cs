/*
 * Builds the column header row: two bold labels in column order. The first is the item caption,
 * which the controller fills from UploadItemCaptions and which carries a 20 px left margin. The
 * second reads "Name". Subclasses can add more columns by overriding Controls and creating labels
 * through CreateDefaultLabel.
 */
using System;
using System.Windows.Forms;
using Teldera.Utility;
using System.Collections.Generic;

namespace Teldera.Plugin.Uploader
{
	public class BaseWorkFlowDialogHeaderRow
	{
		private static Padding leftLabelMargins = new Padding(20, 0, 0, 0);

		private Label _item;
		private Label _name;

		protected BaseWorkFlowDialogHeaderRow()
		{
			_item = CreateDefaultLabel(String.Empty);
			_item.Margin = leftLabelMargins;
			_name = CreateDefaultLabel("Name");
		}

		public virtual IList<Control> Controls
		{
			get { return new List<Control> { _item, _name }; }
		}

		public Label Item
		{
			get { return _item; }
		}

		protected Label Name
		{
			get { return _name; }
		}

		protected virtual Label CreateDefaultLabel(string text)
		{
			Label label = new Label
			              	{
			              		AutoSize = false,
			              		AutoEllipsis = true,
			              		Dock = DockStyle.Fill,
			              		Text = text,
			              		TextAlign = System.Drawing.ContentAlignment.MiddleLeft
			              	};
			// Takes the label's current font and makes a bold copy of it.
			label.Font = new System.Drawing.Font(label.Font, System.Drawing.FontStyle.Bold);
			return label;
		}
	}
}
