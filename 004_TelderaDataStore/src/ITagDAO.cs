/*
 * Declares a disposable tag store that raises events on create, update and delete, and finds tags
 * by id, name, string filter or all at once.
 */
using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Search;

namespace Teldera.DataStore
{
	public interface ITagDAO : IDisposable
	{
		event EventHandler<TagsCreatedEventArgs> TagsCreated;
		event EventHandler<TagsUpdatedEventArgs> TagsUpdated;
		event EventHandler<TagsDeletedEventArgs> TagsDeleted;

		void CreateTags(IEnumerable<Tag> tags);
		IList<Tag> GetTags(IEnumerable<long> ids);
		IList<Tag> GetTagsByName(IEnumerable<string> names);
		IList<Tag> GetTagsByFilter(StringFilter filter);
		IList<Tag> GetAllTags();
		/// <summary>
		/// Takes the old and new tags as two separate sequences.
		/// </summary>
		void UpdateTags(IEnumerable<Tag> oldTags, IEnumerable<Tag> newTags);
		void DeleteTags(IEnumerable<Tag> tags);
	}
}
