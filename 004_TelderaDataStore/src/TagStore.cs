using System;
using System.Collections.Generic;
using System.Linq;

using Teldera.Entities;
using Teldera.Utility;
using Teldera.Search;

namespace Teldera.DataStore
{
	/// <summary>
	/// A data store for tags only.
	/// </summary>
	/// 
	public class TagStore : IDisposable
	{
		/// <summary>
		/// Creates a new instance of <see cref="TagStore"/>.
		/// </summary>
		/// 
		/// <param name="tagDAO">The underlying <see cref="ITagDAO"/> to use.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tagDAO"/> is <c>null</c>.
		/// </exception>
		/// 
		public TagStore (ITagDAO tagDAO)
		{
			// Fails before the field is set, so tagDAO is never null afterwards.
			ArgumentValidator.ValidateNotNull (tagDAO, "tagDAO");

			this.tagDAO = tagDAO;
		}

		/// <summary>
		/// Occurs when tags are added to the persistent store.
		/// </summary>
		/// 
		/// <remarks>
		/// This event is raised by this instance of <see cref="TagStore"/>
		/// and by other instances referring to the same database.
		/// 
		/// This event is never raised before <see cref="TagStore"/> exits
		/// a creation method.
		/// </remarks>
		/// 
		/// <seealso cref="TagsCreatedEventArgs"/>
		/// 
		public event EventHandler<TagsCreatedEventArgs> TagsCreated
		{
			// Handlers are attached to the DAO itself, so they also receive events from other
			// stores that use the same DAO. Disposing this store does not detach them.
			add { tagDAO.TagsCreated += value; }
			remove { tagDAO.TagsCreated -= value; }
		}

		/// <summary>
		/// Occurs when tags are changed in the persistent store.
		/// </summary>
		/// 
		/// <remarks>
		/// This event is raised by this instance of <see cref="TagStore"/>
		/// and by other instances referring to the same database.
		/// 
		/// This event is never raised before <see cref="TagStore"/> exits
		/// an update method.
		/// </remarks>
		/// 
		/// <seealso cref="TagsUpdatedEventArgs"/>
		/// 
		public event EventHandler<TagsUpdatedEventArgs> TagsUpdated
		{
			add { tagDAO.TagsUpdated += value; }
			remove { tagDAO.TagsUpdated -= value; }
		}

		/// <summary>
		/// Occurs when tags are removed from the persistent store.
		/// </summary>
		/// 
		/// <remarks>
		/// This event is raised by this instance of <see cref="TagStore"/>
		/// and by other instances referring to the same database.
		/// 
		/// This event is never raised before <see cref="TagStore"/> exits
		/// a deletion method.
		/// </remarks>
		/// 
		/// <seealso cref="TagsDeletedEventArgs"/>
		/// 
		public event EventHandler<TagsDeletedEventArgs> TagsDeleted
		{
			add { tagDAO.TagsDeleted += value; }
			remove { tagDAO.TagsDeleted -= value; }
		}

		/// <summary>
		/// Creates a tag in the underlying persistent storage. If another
		/// tag with the given name already exists, the new tag is still created.
		/// </summary>
		/// 
		/// <remarks>
		/// The tag is considered to have been created if <see cref="Tag.WasPersisted"/>
		/// is <c>true</c> afterwards.
		/// 
		/// The tag name cannot be the empty string. It is treated as <c>null</c>,
		/// which means that the tag is considered not to have been created afterwards
		/// if it had no name before.
		/// </remarks>
		/// 
		/// <param name="tag">The tag to create.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tag"/> is <c>null</c>.
		/// </exception>
		/// 
		public void CreateTag (Tag tag)
		{
			ArgumentValidator.ValidateNotNull (tag, "tag");
			// A null name is rejected here as an argument error. The single-tag path checks the
			// name, but CreateTags leaves that to the DAO.
			ArgumentValidator.ValidateNotNullArgumentException(tag.Name, "tag.Name");

			tagDAO.CreateTags (new Tag[] { tag });
		}

		/// <summary>
		/// Creates a collection of tags in the underlying persistent storage.
		/// If another tag with any of the generated tags' name already exists,
		/// the new tag is still created.
		/// </summary>
		/// 
		/// <remarks>
		/// Tags are considered to have been created if <see cref="Tag.WasPersisted"/>
		/// is <c>true</c> afterwards.
		/// 
		/// Tags without a key are considered created
		/// if <see cref="Tag.WasPersisted"/> is <c>true</c> afterwards.
		/// 
		/// Tag names cannot be the empty string. They are treated as <c>null</c>,
		/// which means that the corresponding tags are considered not to have been created afterwards
		/// if they had no name before.
		/// </remarks>
		/// 
		/// <param name="tags">The tags to create.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="tags"/> is empty.
		/// </exception>
		/// 
		public void CreateTags (IEnumerable<Tag> tags)
		{
			tagDAO.CreateTags (tags);
		}
		
		/// <summary>
		/// Gets a tag specified by an ID.
		/// </summary>
		/// 
		/// <param name="id">The tag's ID.</param>
		/// 
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="id"/> is negative.
		/// </exception>
		/// 
		/// <returns>A tag or <c>null</c> if a tag with ID <paramref name="id"/>
		/// was not found in the underlying persistent storage.</returns>
		/// 
		public Tag GetTag (long id)
		{
			// The id is checked here, before the DAO is called, so a negative id fails fast in the
			// single-tag path.
			ArgumentValidator.ValidateNonNegative(id, "id");

			IList<Tag> tags = tagDAO.GetTags (new long [] { id });
			if (tags.Count >= 1) {
				// Returns the first tag the DAO gives back. The loop is only a way to read an
				// IList item without indexing it.
				foreach (Tag tag in tags) {
					return tag;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a collection of tags specified by IDs.
		/// </summary>
		/// 
		/// <param name="ids">The IDs of tags to return.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="ids"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentOutOfRangeException">
		/// Some <paramref name="ids"/> are negative.
		/// </exception>
		/// 
		/// <returns>
		/// A collection of tags from the underlying persistent storage.
		/// If no tags were found for the specified IDs,
		/// an empty collection.
		/// </returns>
		/// 
		public IList<Tag> GetTags (IEnumerable<long> ids)
		{
			return tagDAO.GetTags (ids);
		}
		
		/// <summary>
		/// Gets a tag specified by a name. If more than one tag has
		/// the given name, any one tag is returned.
		/// </summary>
		/// 
		/// <param name="name">The tag's name.</param>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="name"/> is <c>null</c> or empty.
		/// </exception>
		/// 
		/// <returns>A tag or <c>null</c> if a tag with name <paramref name="name"/>
		/// was not found in the underlying persistent storage.</returns>
		/// 
		public Tag GetTagByName (string name)
		{
			// Null and empty names are both rejected before the DAO lookup.
			ArgumentValidator.ValidateNotNullAndEmpty(name, "name");

			IList<Tag> tags = tagDAO.GetTagsByName (new string [] { name });
			if (tags.Count >= 1) {
				foreach (Tag tag in tags) {
					// When several tags share the name, the DAO's order decides which one is
					// returned.
					return tag;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns tags from the underlying persistent storage matching any of the given names.
		/// </summary>
		/// 
		/// <param name="names">The tag names to match.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="names"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// Some <paramref name="names"/> are <c>null</c> or empty.
		/// </exception>
		/// 
		/// <returns>
		/// A collection of tags matching any of <paramref name="names"/>.
		/// If no matching tags were found, an empty collection.
		/// </returns>
		///
		public IList<Tag> GetTagsByName (IEnumerable<string> names)
		{
			return tagDAO.GetTagsByName (names);
		}

		/// <summary>
		/// Returns tags whose names, when matched against a filter, yield a positive match.
		/// </summary>
		/// 
		/// <param name="filter">The filter.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="filter"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="filter"/> is not a valid filter.
		/// </exception>
		/// 
		/// <returns>A filtered collection of tags.</returns>
		/// 
		public IList<Tag> GetTagsByFilter (StringFilter filter)
		{
			return tagDAO.GetTagsByFilter (filter);
		}

		/// <summary>
		/// Returns all tags.
		/// </summary>
		/// 
		/// <returns>A collection of all tags.</returns>
		/// 
		public IList<Tag> GetAllTags ()
		{
			return tagDAO.GetAllTags ();
		}

		/// <summary>
		/// Updates properties of a tag in the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// If more than one tag with the given name exists, an exception is thrown.
		/// </remarks>
		/// <param name="oldTag">The original updated tag.</param>
		/// 
		/// <param name="newTag">The new properties of the updated tag.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="oldTag"/> or <paramref name="newTag"/> is <c>null</c>.
		/// </exception>
		public void UpdateTag (Tag oldTag, Tag newTag)
		{
			ArgumentValidator.ValidateNotNull (oldTag, "oldTag");
			ArgumentValidator.ValidateNotNull (newTag, "newTag");

			// Each tag is wrapped in a one-element array, and the two arrays are matched by
			// position in the batch update.
			tagDAO.UpdateTags (new Tag [] { oldTag }, new Tag [] { newTag });
		}

		/// <summary>
		/// Updates properties of tags in the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// If more than one tag with a given name exists, an exception is thrown.
		/// </remarks>
		/// 
		/// <param name="oldTags">The original updated tags.</param>
		/// 
		/// <param name="newTags">The new properties of the updated tags.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="oldTags"/> or <paramref name="newTags"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="oldTags"/> or <paramref name="newTags"/> is empty.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// A collection <paramref name="oldTags"/> or <paramref name="newTags"/>
		/// contains a <c>null</c> value. 
		/// </exception>
		/// 
		public void UpdateTags (IEnumerable<Tag> oldTags, IEnumerable<Tag> newTags)
		{
			tagDAO.UpdateTags (oldTags,newTags);
		}

		/// <summary>
		/// Deletes a tag from the underlying persistent storage.
		/// If a tag does not exist, the method does nothing.
		/// </summary>
		/// 
		/// <param name="tag">The tag to delete.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tag"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DeleteTag (Tag tag)
		{
			ArgumentValidator.ValidateNotNull (tag, "tag");

			// A missing tag is passed to the DAO like any other; the documented contract says
			// nothing happens in that case.
			tagDAO.DeleteTags (new Tag[] { tag });
		}

		/// <summary>
		/// Deletes a collection of tags from the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// If a tag does not exist, the method does nothing.
		/// </remarks>
		/// 
		/// <param name="tags">The tags to delete.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="tags"/> is empty.
		/// </exception>
		public void DeleteTags (IEnumerable<Tag> tags)
		{
			tagDAO.DeleteTags (tags);
		}

		/// <summary>
		/// Returns a value indicating whether a tag with a given name exists.
		/// </summary>
		/// 
		/// <param name="tagName">The name of the tag.</param>
		/// 
		/// <returns><value>true</value> if a tag with the given name exists,
		///<value>false</value> otherwise.</returns>
		/// 
		public bool ExistTag(string tagName)
		{
			// This inherits GetTagByName's checks, so a null or empty name throws instead of
			// returning false.
			return GetTagByName(tagName) != null;
		}

		/// <summary>
		/// The underlying DAO, never <c>null</c>.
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
			// The store owns its DAO, and disposing the store disposes it. Event handlers attached
			// through this store live on the DAO.
			tagDAO.Dispose ();
		}
		#endregion
	}
}
