using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;
using System;

namespace Teldera.DataStore
{
	/// <summary>
	/// Represents event data for tag deletion events.
	/// </summary>
	/// 
	/// <remarks>
	/// Values of the <see cref="TagsEventArgs.Tags"/> property provided by this instance
	/// are available in any dispatch method of a <see cref="TagStore.TagsDeleted"/> event.
	/// </remarks>
	/// 
	/// <seealso cref="TagStore.TagsDeleted"/>
	/// 
	public class TagsDeletedEventArgs : TagsEventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="TagsDeletedEventArgs"/>.
		/// </summary>
		/// 
		/// <param name="tags">The deleted tags.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		public TagsDeletedEventArgs (IList<Tag> tags)
			: base (tags)
		{
		}
	}
}
