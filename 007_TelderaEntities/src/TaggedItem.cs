/*
 * Pairs an item with an optional tag list and serializes both. Every assignment of tags through a
 * constructor or the Tags setter goes through SetTags. SetTags copies the input into a new list
 * wrapped read-only, so later changes to the caller's collection do not show here.
 */
using System;
using System.Collections.Generic;
using Teldera.Utility;
using Wintellect.PowerCollections;

namespace Teldera.Entities
{
	[Serializable]
	public class TaggedItem : System.Runtime.Serialization.ISerializable
	{
		private Item item;
		private IList<Tag> tags;

		public TaggedItem(Item item)
			: this(item, null)
		{
		}

		public TaggedItem(Item item, IEnumerable<Tag> tags)
		{
			ArgumentValidator.ValidateNotNull(item, "item");

			this.item = item;
			SetTags(tags);
		}

		protected TaggedItem(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			this.item = (Item)info.GetValue("item", typeof(Item));
			// The stored list is restored as it was written, without passing through SetTags.
			this.tags = (IList<Tag>)info.GetValue("tags", typeof(IList<Tag>));
		}
		
		public Item Item
		{
			get { return item; }
			set { item = value; }
		}

		public IList<Tag> Tags
		{
			get { return tags; }
			set { SetTags(value); }
		}

		#region ISerializable Members

		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue("item", this.item);
			info.AddValue("tags", this.tags);
		}

		private void SetTags(IEnumerable<Tag> value)
		{
			if (value != null)
			{				
				ArgumentValidator.ValidateList<Tag>(value, "tags");
				// A null argument leaves Tags null rather than empty, so readers must check for
				// null.
				this.tags = Algorithms.ReadOnly<Tag>(new List<Tag>(value));
			}
			else
			{
				this.tags = null;
			}
		}
		#endregion
	}
}
