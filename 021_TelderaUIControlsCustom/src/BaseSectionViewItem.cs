using System;
using System.Drawing;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// An item of the data store as a row of one of the item lists (files, mails, contacts) shows
	/// it. The items' own order is the data store items' order.
	/// </summary>
	public abstract class BaseSectionViewItem : IComparable<BaseSectionViewItem>
	{
		private readonly Item dataStoreItem;
		private Image icon;

		protected BaseSectionViewItem(Item dataStoreItem)
		{
			ArgumentValidator.ValidateNotNull(dataStoreItem, "dataStoreItem");
			this.dataStoreItem = dataStoreItem;
		}

		/// <summary>
		/// The item of the data store.
		/// </summary>
		public Item DataStoreItem
		{
			get { return dataStoreItem; }
		}

		/// <summary>
		/// The icon a data source set for the item, or null for the row's default icon.
		/// </summary>
		public Image Icon
		{
			get { return icon; }
			set
			{
				if (!ReferenceEquals(icon, value))
				{
					icon = value;
					OnIconChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Raised when <see cref="Icon"/> changes.
		/// </summary>
		public event EventHandler IconChanged;

		public int CompareTo(BaseSectionViewItem other)
		{
			if (other == null)
			{
				return 1;
			}

			return dataStoreItem.CompareTo(other.dataStoreItem);
		}

		protected virtual void OnIconChanged(EventArgs e)
		{
			if (IconChanged != null)
			{
				IconChanged(this, e);
			}
		}
	}
}
