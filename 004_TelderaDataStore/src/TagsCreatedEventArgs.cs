using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;
using System;

namespace Teldera.DataStore
{
	/// <summary>
	/// Represents event data for tag creation events.
	/// </summary>
	/// 
	/// <remarks>
	/// Values of the properties provided by this instance are available after
	/// <see cref="TagStore"/> exits the create method.
	/// </remarks>
	/// 
	/// <seealso cref="TagStore.TagsCreated"/>
	/// 
	public class TagsCreatedEventArgs : TagsEventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="TagsCreatedEventArgs"/>.
		/// </summary>
		/// 
		/// <param name="tags">The created tags.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="tags"/> is <c>null</c>.
		/// </exception>
		/// 
		public TagsCreatedEventArgs (IList<Tag> tags)
			: base (tags)
		{
		}
	}
}
