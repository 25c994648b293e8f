using System;
using System.Drawing;
using System.Windows.Forms;
using Teldera.UI.Resources;
using Teldera.Utility;
using System.Collections.Generic;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// Represents a row in the <see cref="TagViewRowCollection"/>.
	/// </summary>
	public class TagViewRow : BaseLightweightListViewRow<TagViewItem>
	{
		#region Fields

		private readonly Color backColor;
		private readonly IconImageCache iconImageCache;
		private EventHandler onClick;
		private EventHandler onDoubleClick;

		#endregion

		#region Construction

		/// <summary>
		/// Creates a new instance of <see cref="TagViewRow"/>.
		/// </summary>
		public TagViewRow(int index, ToolTip toolTip, IList<ListViewColumn> columns,
			Color backColor, IconImageCache iconImageCache)
			: base(index, toolTip, columns)
		{
			ArgumentValidator.ValidateNotNull(iconImageCache, "iconImageCache");
			this.backColor = backColor;
			this.iconImageCache = iconImageCache;

			RowControl.MouseDown += (e, args) =>
			{
				// Left presses always select; other buttons select only a row that is not already
				// selected, so a right-click on a selected row keeps the current selection.
				if (args.Button == MouseButtons.Left || !IsSelected)
				{
					OnSelectClick(EventArgs.Empty);
				}
			};

			RowControl.MouseDoubleClick += (e, args) =>
			{
				OnDoubleClick(EventArgs.Empty);
			};

			RowControl.Click += (e, args) =>
			{
				OnClick(EventArgs.Empty);
			};

			foreach (var sib in ColumnControls)
			{
				sib.BackColor = backColor;
			}

			foreach (var sib in Dividers)
			{
				sib.BackColor = backColor;
				// Clearing the cursor stops dividers showing a resize cursor, since these rows are
				// not resizable.
				sib.Cursor = null;
			}

			NameLabel.SelectionColor = Colors.GenericListView.RowSelection;
			NameLabel.KeyWordColor = Colors.GenericListView.TextHightlight;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the icon image box control.
		/// </summary>
		public LightweightImageControl IconBox
		{
			get
			{
				// Index 1 matches ICON_COLUMN_INDEX in the collection's column layout; a different
				// layout makes this return null.
				return ColumnControls[1] as LightweightImageControl;
			}
		}

		/// <summary>
		/// Gets the name label control.
		/// </summary>
		public LightweightRichLabel NameLabel
		{
			get
			{
				return ColumnControls[2] as LightweightRichLabel;
			}
		}

		/// <summary>
		/// Gets or sets the content of this row.
		/// </summary>
		public override TagViewItem Item
		{
			set
			{
				ArgumentValidator.ValidateNotNull(value, "value");
				// Detach from the previous item before replacing it, or the old item keeps raising
				// IconChanged into this row and keeps it alive.
				UnregisterItem();
				base.Item = value;

				NameLabel.Text = Item.Tag.Name;

				Item.IconChanged += this.OnIconChanged;
				// Shows the new item's current icon at once instead of waiting for its first
				// IconChanged.
				OnIconChanged(null, null);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the row is selected.
		/// </summary>
		public override bool IsSelected
		{
			set
			{
				// Skipping unchanged values avoids restyling every column on repeated selection
				// updates.
				if (IsSelected != value)
				{
					base.IsSelected = value;
					NameLabel.Selected = IsSelected;
					NameLabel.Font = (IsSelected)
						? Fonts.PrimaryBold
						: Fonts.Primary;

					// Deselecting restores the back colour fixed at construction, not the
					// collection's current BackColor.
					var color = (IsSelected) ? Colors.GenericListView.RowSelection : backColor;
					foreach (var sib in ColumnControls)
					{
						sib.BackColor = color;
					}

					foreach (var sib in Dividers)
					{
						sib.BackColor = color;
					}

					RowControl.BackColor = color;
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// When the row is clicked.
		/// </summary>
		public event EventHandler Click
		{
			add { onClick += value; }
			remove { onClick -= value; }
		}

		/// <summary>
		/// When the row is double clicked.
		/// </summary>
		public event EventHandler DoubleClick
		{
			add { onDoubleClick += value; }
			remove { onDoubleClick -= value; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Disposes the row.
		/// </summary>
		public override void Dispose()
		{
			if (!IsDisposed)
			{
				// Only the first Dispose detaches from the item; base.Dispose runs on every call.
				UnregisterItem();
			}

			base.Dispose();
		}

		/// <summary>
		/// Raises the <see cref="Click"/> event.
		/// </summary>
		protected virtual void OnClick(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");

			if (onClick != null)
			{
				onClick(this, e);
			}
		}

		/// <summary>
		/// Raises the <see cref="DoubleClick"/> event.
		/// </summary>
		protected virtual void OnDoubleClick(EventArgs e)
		{
			ArgumentValidator.ValidateNotNull(e, "e");

			if (onDoubleClick != null)
			{
				onDoubleClick(this, e);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Safe with no item assigned yet, as in the first Item assignment.
		/// </summary>
		private void UnregisterItem()
		{
			if (Item != null)
			{
				Item.IconChanged -= this.OnIconChanged;
			}
		}

		private void OnIconChanged(object sender, EventArgs e)
		{
			// Icon images come from the cache shared by all rows of one collection.
			IconBox.Image = iconImageCache[Item.Icon];
		}
		#endregion
	}
}
