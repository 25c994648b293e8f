using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;
using System;

namespace Teldera.DataStore
{
	/// <summary>
	/// Represents event data for tag events.
	/// </summary>
	/// 
	/// <remarks>
	/// Values of the <see cref="Tags"/> property provided by this instance
	/// are available in any dispatch method of an event that subclasses this class.
	/// </remarks>
	/// 
	public abstract class TagsEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="TagsEventArgs"/>.
		/// </summary>
		/// 
		/// <param name="tags">The affected tags.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		protected TagsEventArgs (IList<Tag> tags)
		{
			// Null is rejected here, which keeps the Tags promise of never returning null.
			ArgumentValidator.ValidateNotNull(tags, "tags");

			this.tags = tags;
		}

		/// <summary>
		/// Gets the affected tags.
		/// </summary>
		/// 
		/// <value>Never <c>null</c>.</value>
		/// 
		public IList<Tag> Tags
		{
			// Each read returns a fresh copy, so a handler that changes the list cannot affect
			// other handlers or the stored list.
			get { return new List<Tag>(tags); }
		}

		/// <summary>
		/// The collection of affected tags, never <c>null</c>.
		/// </summary>
		/// 
		private readonly IList<Tag> tags;
	}
}
