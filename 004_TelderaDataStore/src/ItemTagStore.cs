using System;
using System.Collections.Generic;
using System.Linq;

using Teldera.Entities;
using Teldera.Utility;
using Teldera.DataStore.Locking;
using Wintellect.PowerCollections;
using Teldera.Search;

namespace Teldera.DataStore
{
	/// <summary>
	/// A data store for item-tag attachments only.
	/// </summary>
	/// 
	public class ItemTagStore : IDisposable
	{
		/// <summary>
		/// Creates a new instance of <see cref="ItemTagStore"/>.
		/// </summary>
		/// 
		/// <param name="itemTagDAO">The underlying <see cref="IItemTagDAO"/> to use.</param>
		/// <param name="lockingManager">The underlying <see cref="LockingManager"/> to use.</param>
		/// <param name="tagDAO">The underlying <see cref="ITagDAO"/> to use.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="itemTagDAO"/>, <paramref name="tagDAO"/>,
		/// or <paramref name="lockingManager"/> is <c>null</c>.
		/// </exception>
		/// 
		public ItemTagStore (IItemTagDAO itemTagDAO, LockingManager lockingManager, ITagDAO tagDAO)
		{
			// All three dependencies are checked before any field is set, so a failed check leaves
			// no half-built store behind.
			ArgumentValidator.ValidateNotNull (itemTagDAO, "itemTagDAO");
			ArgumentValidator.ValidateNotNull (tagDAO, "tagDAO");
			ArgumentValidator.ValidateNotNull (lockingManager, "lockingManager");

			this.itemTagDAO = itemTagDAO;
			this.tagDAO = tagDAO;
			this.lockingManager = lockingManager;
		}

		/// <summary>
		/// Picks out the tags that have not been stored yet (WasPersisted is false); these are the
		/// ones that must be created before they can be linked. An empty input gives an empty list.
		/// </summary>
		private static IList<Tag> GetCreatedTags (IEnumerable<Tag> tags)
		{
			IList<Tag> createdTags = new List<Tag> ();
			foreach (Tag tag in tags) {
				if (!tag.WasPersisted) {
					createdTags.Add (tag);
				}
			}
			return createdTags;
		}

		/// <summary>
		/// Occurs when items are attached to or detached from tags.
		/// </summary>
		/// 
		/// <remarks>
		/// This event is never raised before <see cref="ItemTagStore"/> exits
		/// an attachment method.
		/// </remarks>
		/// 
		/// <seealso cref="ItemTagAttachmentsChangedEventArgs"/>
		/// 
		public event EventHandler<ItemTagAttachmentsChangedEventArgs> ItemTagAttachmentsChanged;

		/// <summary>
		/// Returns items attached to a tag.
		/// </summary>
		/// 
		/// <param name="tag">The tag that needs to be attached to the items.</param>
		/// 
		/// <returns>A collection of items attached to <paramref name="tag"/>.</returns>
		/// 
		public IList<Item> GetAttachedItems (Tag tag)
		{
			// A single tag is wrapped in a one-element array, so And and Or give the same result
			// here.
			return itemTagDAO.GetAttachedItems (new Tag[] { tag }, CompositionType.And);
		}

		/// <summary>
		/// Returns items attached to tags that satisfy a search query.
		/// </summary>
		/// 
		/// <param name="tags">The tags that need to be attached to the items.</param>
		/// <param name="compositionType"><see cref="CompositionType.And"/> to return 
		/// items that are attached to every tag in <paramref name="tags"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="tags"/> is empty.
		/// </exception>
		/// 
		/// <returns>
		/// A collection of items that are attached to tags that satisfy a search query.
		/// If no tag satisfies <paramref name="tags"/>, the collection is empty.
		/// </returns>
		/// 
		public IList<Item> GetAttachedItems (IEnumerable<Tag> tags, CompositionType compositionType)
		{
			return itemTagDAO.GetAttachedItems (tags, compositionType);
		}

		/// <summary>
		/// Gets the tags attached to an item.
		/// </summary>
		/// 
		/// <param name="item">The item to check for tags.</param>
		/// 
		/// <returns>
		/// A collection of tags attached to an item,
		/// ordered by the tags' IDs. If no tags are attached to
		/// <paramref name="item"/>, the collection is empty.
		/// </returns>
		/// 
		public IList<Tag> GetAttachedTags (Item item)
		{
			// A one-element array with And returns exactly the tags of this one item.
			return itemTagDAO.GetAttachedTags (new Item[] { item }, CompositionType.And);
		}

		/// <summary>
		/// Returns the tags attached to a set of items.
		/// </summary>
		/// 
		/// <param name="items">The items to check for tags.</param>
		/// <param name="compositionType"><see cref="CompositionType.And"/> to return 
		/// tags that are attached to every items in <paramref name="items"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="items"/> is empty.
		/// </exception>
		/// 
		/// <returns>
		/// A collection of tags attached to an item,
		/// ordered by the tags' IDs. If no tags are attached to
		/// <paramref name="items"/>, the collection is empty.
		/// </returns>
		/// 
		public IList<Tag> GetAttachedTags (IEnumerable<Item> items, CompositionType compositionType)
		{
			return itemTagDAO.GetAttachedTags (items, compositionType);
		}

		/// <summary>
		/// Returns a dictionary containing items associated with
		/// their tags for each item in <paramref name="items"/>.
		/// </summary>
		/// 
		/// <param name="items">The items to check for tags.</param>
		/// <returns>A dictionary of items associated with their attached tags.</returns>
		/// 
		public IDictionary<Item, IList<Tag> >
				GetAttachedTags (IEnumerable<Item> items)
		{
			// The list is validated up front so that a null or empty argument fails before any
			// lookup runs.
			ArgumentValidator.ValidateList (items, "items");

			IDictionary<Item, IList<Tag> > attachedTags =
				new Dictionary<Item, IList<Tag> > ();
			// Each item costs one DAO call. A duplicate item in the input overwrites its earlier
			// entry with the same result, so the dictionary holds one entry per distinct item.
			foreach (Item item in items) {
				attachedTags [item] = GetAttachedTags (item);
			}

			return attachedTags;
		}

		/// <summary>
		/// Gets a value indicating whether an item is attached to a tag.
		/// </summary>
		/// 
		/// <param name="tag">The tag to check.</param>
		/// <param name="item">The item to check.</param>
		/// 
		/// <returns><value>true</value> if <paramref name="item"/> is attached to
		/// <paramref name="tag"/>; otherwise, <value>false</value>.</returns>
		/// 
		public bool IsItemAttached (Tag tag, Item item)
		{
			return itemTagDAO.IsTagAttachedToItem (tag, item);
		}

		/// <summary>
		/// Attaches items to tags. If a tag has not been created yet,
		/// it is first automatically created. If a tag is already attached
		/// to an item, an exception is <i>not</i> thrown.
		/// </summary>
		/// 
		/// <param name="items">
		/// The collection of items that need to be attached to <paramref name="tags"/>.
		/// </param>
		/// 
		/// <param name="tags">
		/// The collection of tags that should be attached to <paramref name="items"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="items"/> or <paramref name="tags"/> is empty.
		/// </exception>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> or <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		public void AttachItemsToTags (IEnumerable<Item> items, IList<Tag> tags)
		{
			// Each item gets its own copy of the tag list, so later changes to the caller's list
			// or to one item's entry do not leak into the others.
			IDictionary<Item
					, IList<Tag> > itemTags = new Dictionary<Item
								, IList<Tag> > ();
			// An empty items sequence leaves the dictionary empty, and the dictionary overload is
			// then called with an empty map.
			foreach (Item item in items) {
				itemTags[item] = new List<Tag> (tags);
			}
			AttachItemsToTags (itemTags);
		}

		/// <summary>
		/// Attaches items to a tag. If the tag has not been created yet,
		/// it is first automatically created. If a tag is already attached
		/// to an item, an exception is <i>not</i> thrown.
		/// </summary>
		/// 
		/// <param name="items">The collection of items that need to be attached to
		/// <paramref name="tag"/>.</param>
		/// 
		/// <param name="tag">The tag that should be attached to <paramref name="items"/>.</param>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="items"/> is empty.
		/// </exception>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> or <paramref name="tag"/> is <c>null</c>.
		/// </exception>
		/// 
		public void AttachItemsToTag (IEnumerable<Item> items, Tag tag)
		{
			// All items share the tag, but each one gets its own one-element array.
			IDictionary<Item
						, IList<Tag> > itemTags = new Dictionary<Item
						, IList<Tag> > ();
			foreach (Item item in items) {
				itemTags[item] = new Tag[] { tag };
			}
			AttachItemsToTags (itemTags);
		}

		/// <summary>
		/// Attaches an item to tags. If a tag has not been created yet,
		/// it is first automatically created. If a tag is already attached
		/// to an item, an exception is <i>not</i> thrown.
		/// </summary>
		/// 
		/// <param name="item">
		/// The item that needs to be attached to <paramref name="tags"/>.
		/// </param>
		/// 
		/// <param name="tags">
		/// The collection of tags that should be attached to <paramref name="item"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> or <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		public void AttachItemToTags (Item item, IEnumerable<Tag> tags)
		{
			IDictionary<Item
						, IList<Tag> > itemTags =
				new Dictionary<Item
						, IList<Tag> > ();

			// The tags are copied so the caller's sequence is read exactly once, here.
			itemTags[item] = new List<Tag> (tags);
			AttachItemsToTags (itemTags);
		}

		/// <summary>
		/// Attaches an item to a tag. If the tag has not been created yet,
		/// it is first automatically created. If a tag is already attached
		/// to an item, an exception is <i>not</i> thrown.
		/// </summary>
		/// 
		/// <param name="item">The item that needs to be attached to <paramref name="tag"/>.</param>
		/// 
		/// <param name="tag">The tag that should be attached to <paramref name="item"/>.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> or <paramref name="tag"/> is <c>null</c>.
		/// </exception>
		/// 
		public void AttachItemToTag (Item item, Tag tag)
		{
			IDictionary<Item
						, IList<Tag> > itemTags = new Dictionary<Item
						, IList<Tag> > ();
			itemTags [item] = new Tag [] { tag };
			AttachItemsToTags (itemTags);
		}

		/// <summary>
		/// Attaches items to a collection of tags.
		/// </summary>
		/// 
		/// <param name="itemTags">A collection containing items associated with their tags.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="itemTags"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="itemTags"/> is empty.
		/// </exception>
		/// 
		public void AttachItemsToTags (IDictionary<Item
					, IList<Tag> > itemTags)
		{
			// Save current attached tags
			IDictionary<Item
			, IList<Tag> > oldAttachedTags = GetAttachedTags (itemTags.Keys);

			// Ensure the tags are created and attach
			AttachItemsToTagsInternal (itemTags);

			// Save new attached tags
			IDictionary<Item
			, IList<Tag> > newAttachedTags = GetAttachedTags (itemTags.Keys);

			// Fire event
			OnItemTagAttachmentsChanged (oldAttachedTags, newAttachedTags);
		}

		/// <summary>
		/// Creates any tags that are not yet stored, then links them. The set removes duplicates,
		/// so a new tag named under several items is created only once.
		/// </summary>
		private void AttachItemsToTagsInternal (IDictionary<Item
					, IList<Tag> > itemTags)
		{
			// Save all tags to a set
			Set<Tag> tags = new Set<Tag> ();
			foreach (KeyValuePair<Item
						, IList<Tag> > row
									in itemTags) {
				// Only tags with WasPersisted false are added. Tags that already exist go through
				// no creation step.
				CollectionsUtility.Add (tags, GetCreatedTags (row.Value));
			}

			// Since creating items changes the DAO's
			// repository, we must ensure all tags
			// are created first
			if (tags.Count > 0) {
				// Creating the tags and linking them share one transaction, so a failed link does
				// not leave new tags behind without links. The tags are created first because the
				// links need the stored tags to exist.
				using (Transaction transaction = CreateTransaction ()) {
					tagDAO.CreateTags (tags);

					// This runs after CreateTags, which is expected to mark the new tags as
					// stored, so the link step can see them.
					itemTagDAO.AttachTagsToItems (itemTags);

					// It's OK to call commit in any case.
					transaction.Commit ();
				}
			} else {
				// When every tag already exists, nothing is created and no transaction is opened.
				// The links are written directly.
				itemTagDAO.AttachTagsToItems (itemTags);
			}
		}

		/// <summary>
		/// Detaches items from tags.
		/// </summary>
		/// 
		/// <param name="items">The items to detach.</param>
		/// <param name="tags">
		/// The tags from which to detach <paramref name="items"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> or <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachItemsFromTags (IEnumerable<Item> items, IList<Tag> tags)
		{
			// Each item gets its own copy of the tag list, as in the attach overloads.
			IDictionary<Item
					, IList<Tag> > itemTags =
				new Dictionary<Item
					, IList<Tag> > ();

			foreach (Item item in items) {
				itemTags[item] = new List<Tag> (tags);
			}

			DetachItemsFromTags (itemTags);
		}

		/// <summary>
		/// Detaches items from a tag. Does not throw an exception if
		/// items are not attached to the given tag or if the tag
		/// does not exist.
		/// </summary>
		/// 
		/// <param name="items">The items to detach.</param>
		/// <param name="tag">
		/// The tag from which to detach <paramref name="items"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachItemsFromTag (IEnumerable<Item> items, Tag tag)
		{
			IDictionary<Item
						, IList<Tag> > itemTags = new Dictionary<Item
						, IList<Tag> > ();
			foreach (Item item in items) {
				itemTags[item] = new Tag[] { tag };
			}
			DetachItemsFromTags (itemTags);
		}

		/// <summary>
		/// Detaches an item from a tag. Does not throw an exception if
		/// items are not attached to the given tag or if the tag
		/// does not exist.
		/// </summary>
		/// 
		/// <param name="item">The item to detach.</param>
		/// <param name="tag">
		/// The tag from which to detach <paramref name="item"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> or <paramref name="tag"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachItemFromTag (Item item, Tag tag)
		{
			IDictionary<Item
						, IList<Tag> > itemTags = new Dictionary<Item
						, IList<Tag> > ();
			itemTags[item] = new Tag[] { tag };
			DetachItemsFromTags (itemTags);
		}

		/// <summary>
		/// Detaches an item from a collection of tags. Does not throw an exception
		/// if the item is not attached to a tag or if a tag does not exist.
		/// </summary>
		/// 
		/// <param name="item">The item to detach.</param>
		/// <param name="tags">
		/// The tags from which to detach <paramref name="item"/>.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> or <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachItemFromTags (Item item, IEnumerable<Tag> tags)
		{
			IDictionary<Item
						, IList<Tag> > itemTags = new Dictionary<Item
						, IList<Tag> > ();
			itemTags[item] = new List<Tag> (tags);
			DetachItemsFromTags (itemTags);
		}

		/// <summary>
		/// Detaches a collection of items from all tags.
		/// </summary>
		/// 
		/// <param name="items">The items to detach.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachItemsFromAllTags (IEnumerable<Item> items)
		{
			// This bypasses the snapshot-and-notify path, so ItemTagAttachmentsChanged is not
			// raised for detach-all calls.
			itemTagDAO.DetachItemsFromAllTags (items);
		}

		/// <summary>
		/// Detaches an item from all tags.
		/// </summary>
		/// 
		/// <param name="item">The item to detach.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="item"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachItemsFromAllTags (Item item)
		{
			itemTagDAO.DetachItemsFromAllTags (new Item[] { item });
		}

		/// <summary>
		/// Detaches a collection of tags from all items.
		/// </summary>
		/// 
		/// <param name="tags">The tags to detach.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachTagsFromAllItems (IEnumerable<Tag> tags)
		{
			// No ItemTagAttachmentsChanged event is raised here either. The change goes straight
			// to the DAO.
			itemTagDAO.DetachTagsFromAllItems (tags);
		}

		/// <summary>
		/// Detaches a tag from all items.
		/// </summary>
		/// 
		/// <param name="tag">The tag to detach.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tag"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachTagsFromAllItems (Tag tag)
		{
			itemTagDAO.DetachTagsFromAllItems (new Tag[] { tag });
		}

		/// <summary>
		/// Detaches items from tags.
		/// </summary>
		/// 
		/// <param name="itemTags">
		/// A collection containing items associated with their tags.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="itemTags"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DetachItemsFromTags (IDictionary<Item
					, IList<Tag>> itemTags)
		{
			// Save current attached tags
			IDictionary<Item
						, IList<Tag> > oldAttachedTags = GetAttachedTags (itemTags.Keys);

			// The snapshots before and after this call let listeners compare each item's tags.
			// Detaching links that do not exist still leads to an event, with old and new values
			// equal.
			itemTagDAO.DetachTagsFromItems (itemTags);

			// Save new attached tags
			IDictionary<Item
						, IList<Tag> > newAttachedTags = GetAttachedTags (itemTags.Keys);

			// The event is raised only after the DAO call returns, which keeps the promise that it
			// never fires while an attachment method is still running.
			OnItemTagAttachmentsChanged (oldAttachedTags, newAttachedTags);
		}

		/// <summary>
		/// Atomically detaches items from tags and then attaches to the same tags.
		/// This operation firstly detaches items from tags regardless of whether they
		/// are actually attached, and then attaches them to the same tags. Unlike
		/// a combination of DetachItemsFromTags followed by AttachItemsToTags,
		/// this operation performs these operations atomically, i.e. no events are
		/// thrown in-between detaches and attaches occur.
		/// </summary>
		/// 
		/// <param name="itemTags">
		/// A collection containing items associated with their tags.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="itemTags"/> is <c>null</c>.
		/// </exception>
		/// 
		public void ReattachItemsToTags (IDictionary<Item
					, IList<Tag> > itemTags)
		{
			// Save current attached tags
			IDictionary<Item
						, IList<Tag> > oldAttachedTags = GetAttachedTags (itemTags.Keys);

			// Detach and attach run one after the other with no event between them. A single event
			// then reports the difference between the first and last snapshots.
			itemTagDAO.DetachTagsFromItems (itemTags);

			// Ensure the tags are created and attach
			AttachItemsToTagsInternal (itemTags);

			// Save new attached tags
			IDictionary<Item
						, IList<Tag> > newAttachedTags = GetAttachedTags (itemTags.Keys);

			// Fire events
			OnItemTagAttachmentsChanged (oldAttachedTags, newAttachedTags);
		}

		/// <summary>
		/// Creates and returns a transaction object.
		/// </summary>
		/// 
		/// <returns>A transaction object.</returns>
		/// 
		private Transaction CreateTransaction ()
		{
			return lockingManager.CreateTransaction ();
		}

		/// <summary>
		/// Creates and returns an events lock.
		/// </summary>
		/// 
		/// <returns>An events lock.</returns>
		/// 
		private IDisposable CreateEventsLock ()
		{
			return lockingManager.CreateEventsLock ();
		}

		/// <summary>
		/// Raises the <see cref="ItemTagAttachmentsChanged"/> event.
		/// </summary>
		/// 
		/// <param name="oldTags">
		/// The attached tags before the event, filled with items.
		/// </param>
		/// 
		/// <param name="newTags">
		/// The attached tags after the event, filled with items.
		/// </param>
		/// 
		private void OnItemTagAttachmentsChanged (IDictionary<Item, IList<Tag> > oldTags,
				IDictionary<Item, IList<Tag> > newTags)
		{
			// With no subscribers, the field is null and no event args are built.
			if (ItemTagAttachmentsChanged != null) {
				ItemTagAttachmentsChanged (this
						, new ItemTagAttachmentsChangedEventArgs (oldTags, newTags));
			}
		}

		/// <summary>
		/// The underlying DAO, never <c>null</c>.
		/// </summary>
		/// 
		private readonly IItemTagDAO itemTagDAO;

		/// <summary>
		/// The locking manager, never <c>null</c>.
		/// </summary>
		/// 
		private readonly LockingManager lockingManager;

		/// <summary>
		/// The tag DAO, never <c>null</c>.
		/// </summary>
		/// 
		private readonly ITagDAO tagDAO;
		#region IDisposable Members

		/// <summary>
		/// Disposes this instance, making it invalid.
		/// </summary>
		/// 
		/// <remarks>
		/// Call this method when the collection is no longer needed.
		/// This method does not need to be explicitly called
		/// if this instance is used in a using block.
		/// </remarks>
		/// 
		public void Dispose ()
		{
		}
		#endregion
	}
}
