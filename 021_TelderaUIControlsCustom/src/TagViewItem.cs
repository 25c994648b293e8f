using System;
using System.Drawing;
using Teldera.Entities;
using Teldera.UI.Resources;
using Teldera.Utility;

namespace Teldera.UI.Controls.Custom
{
	/// <summary>
	/// The item shown by a <see cref="TagViewRow"/>: a tag and its icon. Two items are equal when
	/// their tags are, and they sort like their tags.
	/// </summary>
	public class TagViewItem : IComparable<TagViewItem>, IComparable
	{
		private Icon icon = GeneralResources.Tag;

		public TagViewItem(Tag tag)
		{
			ArgumentValidator.ValidateNotNull(tag, "tag");
			Tag = tag;
		}

		public event EventHandler IconChanged;

		public Tag Tag { get; private set; }

		public Icon Icon
		{
			get { return icon; }
			set
			{
				if (icon != value)
				{
					icon = value;
					if (IconChanged != null)
					{
						IconChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public int CompareTo(TagViewItem other)
		{
			return other == null ? 1 : Tag.CompareTo(other.Tag);
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo(obj as TagViewItem);
		}

		public override bool Equals(object obj)
		{
			TagViewItem other = obj as TagViewItem;
			return other != null && Tag.Equals(other.Tag);
		}

		public override int GetHashCode()
		{
			return Tag.GetHashCode();
		}

		public override string ToString()
		{
			return Tag.Name;
		}
	}
}
