using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;
using System;
using System.Runtime.Serialization;

namespace Teldera.DataStore
{
	/// <summary>
	/// The exception that is thrown when one or more tags
	/// could not be found in the data store.
	/// </summary>
	/// 
	/// <seealso cref="DataStoreException"/>
	/// 
	[Serializable]
	public class TagsNotFoundException : DataStoreException
	{
		/// <summary>
		/// Creates a new instance of <see cref="TagsNotFoundException"/>.
		/// </summary>
		/// 
		/// <param name="tags">The missing tags.</param>
		/// 
		public TagsNotFoundException (IList<Tag> tags)
		{
			// The tags list is stored as given, without a check or a copy, so Tags may be null and
			// can reflect later changes made by the caller.
			this.tags = tags;
		}

		/// <summary>
		/// Creates a new instance of <see cref="TagsNotFoundException"/>.
		/// </summary>
		/// 
		/// <param name="message">The exception error message.</param>
		/// <param name="tags">The missing tags.</param>
		/// 
		public TagsNotFoundException (string message, IList<Tag> tags) : base(message)
		{
			this.tags = tags;
		}

		/// <summary>
		/// Creates a new instance of <see cref="TagsNotFoundException"/>.
		/// </summary>
		/// 
		/// <param name="message">The exception error message.</param>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="tags">The missing tags.</param>
		/// 
		public TagsNotFoundException (string message, Exception innerException
					, IList<Tag> tags) : 
				base(message, innerException)
		{
			this.tags = tags;
		}

		/// <summary>
		/// Intializes a new instance of the <see cref="TagsNotFoundException"/> class
		/// with the specified serialized data.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="info"/> parameter is null.
		/// </exception>
		/// <exception cref="SerializationException">
		/// The class name is null or <see cref="Exception.HResult"/> is zero (0).
		/// </exception>
		/// 
		protected TagsNotFoundException (SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the list written by GetObjectData under the same name "tags". The two names
			// must match.
			tags = (IList<Tag>) info.GetValue("tags", typeof(IList<Tag>));
		}

		/// <summary>
		/// The missing tags.
		/// </summary>
		/// 
		private readonly IList<Tag> tags;

		/// <summary>
		/// Gets the missing tags.
		/// </summary>
		public IList<Tag> Tags
		{
			// The stored reference is returned as is, unlike the event args, which return copies.
			get { return tags; }
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="SerializationInfo"/>
		/// with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized
		/// object data about the exception being thrown.</param>
		/// <param name="context">
		/// The <see cref="StreamingContext"/> that contains contextual information about
		/// the source or destination.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="info"/> parameter is a null reference
		/// </exception>
		/// <exception cref="SecurityException">
		/// The caller does not have the required permission.
		/// </exception>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// info is checked before the base call so that a null argument fails with this store's
			// own validation.
			ArgumentValidator.ValidateNotNull (info, "info");

			base.GetObjectData(info, context);

			// The name "tags" must match the one read in the serialization constructor. The list's
			// elements must themselves be serializable, or serialization will fail.
			info.AddValue("tags", tags);
		}
	}
}
