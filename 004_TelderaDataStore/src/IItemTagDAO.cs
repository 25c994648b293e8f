/*
 * Declares a disposable contract for linking items to tags: attaching and detaching tags in bulk,
 * checking one tag-item pair, and looking up links in either direction.
 */
using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Search;

namespace Teldera.DataStore
{
	public interface IItemTagDAO : IDisposable
	{
		void AttachTagsToItems(IDictionary<Item, IList<Tag>> itemTags);
		void DetachTagsFromAllItems(IEnumerable<Tag> tags);
		void DetachItemsFromAllTags(IEnumerable<Item> items);
		void DetachTagsFromItems(IDictionary<Item, IList<Tag>> itemTags);
		bool IsTagAttachedToItem(Tag tag, Item item);
		/// <summary>
		/// Both lookups take a CompositionType that governs how matches across several inputs are
		/// combined into one list.
		/// </summary>
		IList<Tag> GetAttachedTags(IEnumerable<Item> items, CompositionType compositionType);
		IList<Item> GetAttachedItems(IEnumerable<Tag> tags, CompositionType compositionType);
	}
}
