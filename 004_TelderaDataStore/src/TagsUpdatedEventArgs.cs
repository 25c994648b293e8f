using System.Collections.Generic;
using System;
using Teldera.Entities;

namespace Teldera.DataStore
{
	/// <summary>
	/// Represents event data for tag update events.
	/// </summary>
	/// 
	/// <remarks>
	/// Values of the <see cref="OldTags"/> and <see cref="NewTags"/> properties provided by this instance
	/// are available in any dispatch method of a <see cref="TagStore.TagsUpdated"/> event.
	/// </remarks>
	/// 
	/// <seealso cref="System.EventArgs"/>
	/// 
	public class TagsUpdatedEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="TagsUpdatedEventArgs"/>.
		/// </summary>
		/// 
		/// <param name="oldTags">The old, original tags.</param>
		/// 
		/// <param name="newTags">The new, updated tags.</param>
		/// 
		public TagsUpdatedEventArgs (IList<Tag> oldTags, IList<Tag> newTags)
		{
			// Neither list is checked for null. If null is passed, reading OldTags or NewTags
			// throws, because the List constructor does not accept null.
			this.oldTags = oldTags;
			this.newTags = newTags;
		}

		/// <summary>
		/// Gets the old, original tags.
		/// </summary>
		/// 
		public IList<Tag> OldTags
		{
			// A fresh copy on every read keeps handlers from changing the shared list.
			get { return new List<Tag>(oldTags); }
		}

		/// <summary>
		/// Gets the new, updated tags.
		/// </summary>
		/// 
		public IList<Tag> NewTags
		{
			get { return new List<Tag>(newTags); }
		}

		/// <summary>
		/// The collection of old, original tags.
		/// </summary>
		/// 
		private readonly IList<Tag> oldTags;

		/// <summary>
		/// The collection of new, updated tags.
		/// </summary>
		/// 
		private readonly IList<Tag> newTags;
	}
}
