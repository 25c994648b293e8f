using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// A row of one of the item lists: the item's icon and its text, with the search word
	/// highlighted. Pressing the row selects it; double-clicking raises <see cref="DoubleClick"/>.
	/// </summary>
	public abstract class BaseSectionViewRow<TItem> : BaseLightweightListViewRow<TItem>
		where TItem : BaseSectionViewItem
	{
		/// <summary>Index of the icon column.</summary>
		public const int ICON_COLUMN_INDEX = 1;

		/// <summary>Index of the text column.</summary>
		public const int TEXT_COLUMN_INDEX = 2;

		private readonly Color backColor;
		private readonly Image defaultIcon;

		protected BaseSectionViewRow(int index, ToolTip toolTip, IList<ListViewColumn> columns, Color backColor, Image defaultIcon)
			: base(index, toolTip, columns)
		{
			this.backColor = backColor;
			this.defaultIcon = defaultIcon;

			RowControl.MouseDown += (sender, args) =>
			{
				// A right press on a selected row keeps the selection, so a context menu acts on it.
				if (args.Button == MouseButtons.Left || !IsSelected)
				{
					OnSelectClick(EventArgs.Empty);
				}
			};
			RowControl.MouseDoubleClick += (sender, args) => OnDoubleClick(EventArgs.Empty);

			SetColor(backColor);
			foreach (var divider in Dividers)
			{
				divider.Cursor = null;
			}

			TextLabel.SelectionColor = Colors.GenericListView.RowSelection;
			TextLabel.KeyWordColor = Colors.GenericListView.TextHightlight;
		}

		/// <summary>Raised when the row is double-clicked.</summary>
		public event EventHandler DoubleClick;

		public LightweightImageControl IconBox
		{
			get { return ColumnControls[ICON_COLUMN_INDEX] as LightweightImageControl; }
		}

		/// <summary>The label showing the item's text.</summary>
		protected LightweightRichLabel TextLabel
		{
			get { return ColumnControls[TEXT_COLUMN_INDEX] as LightweightRichLabel; }
		}

		public override TItem Item
		{
			set
			{
				ArgumentValidator.ValidateNotNull(value, "value");
				if (Item != null)
				{
					Item.IconChanged -= OnIconChanged;
				}

				base.Item = value;
				TextLabel.Text = GetText(value);
				TextLabel.ToolTipText = TextLabel.Text;
				value.IconChanged += OnIconChanged;
				OnIconChanged(null, null);
			}
		}

		public override bool IsSelected
		{
			set
			{
				if (IsSelected != value)
				{
					base.IsSelected = value;
					TextLabel.Selected = value;
					TextLabel.Font = value ? Fonts.PrimaryBold : Fonts.Primary;
					SetColor(value ? Colors.GenericListView.RowSelection : backColor);
				}
			}
		}

		public override void Dispose()
		{
			if (!IsDisposed && Item != null)
			{
				Item.IconChanged -= OnIconChanged;
			}

			base.Dispose();
		}

		/// <summary>The text the row shows for the item.</summary>
		protected abstract string GetText(TItem item);

		protected virtual void OnDoubleClick(EventArgs e)
		{
			if (DoubleClick != null)
			{
				DoubleClick(this, e);
			}
		}

		private void SetColor(Color color)
		{
			RowControl.BackColor = color;
			foreach (var control in ColumnControls)
			{
				control.BackColor = color;
			}

			foreach (var divider in Dividers)
			{
				divider.BackColor = color;
			}
		}

		private void OnIconChanged(object sender, EventArgs e)
		{
			IconBox.Image = Item.Icon ?? defaultIcon;
		}
	}
}
