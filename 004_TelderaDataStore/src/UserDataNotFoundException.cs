using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.DataStore
{
	/// <summary>
	/// The exception that is thrown when user data with a certain key
	/// could not be found in the data store.
	/// </summary>
	/// 
	/// <seealso cref="DataStoreException"/>
	/// 
	[Serializable]
	public class UserDataNotFoundException : DataStoreException
	{
		/// <summary>
		/// Creates a new instance of <see cref="UserDataNotFoundException"/>.
		/// </summary>
		/// 
		/// <param name="key">The missing data key.</param>
		/// 
		public UserDataNotFoundException (string key)
		{
			// The key is stored without a check and may be null.
			this.key = key;
		}

		/// <summary>
		/// Creates a new instance of <see cref="UserDataNotFoundException"/>.
		/// </summary>
		/// 
		/// <param name="message">The exception error message.</param>
		/// <param name="key">The missing data key.</param>
		/// 
		public UserDataNotFoundException (string message, string key) : base(message)
		{
			this.key = key;
		}

		/// <summary>
		/// Creates a new instance of <see cref="UserDataNotFoundException"/>.
		/// </summary>
		/// 
		/// <param name="message">The exception error message.</param>
		/// <param name="innerException">The inner exception.</param>
		/// <param name="key">The missing data key.</param>
		/// 
		public UserDataNotFoundException (string message, Exception innerException
					, string key) :
				base(message, innerException)
		{
			this.key = key;
		}

		/// <summary>
		/// Intializes a new instance of the <see cref="UserDataNotFoundException"/> class
		/// with the specified serialized data.
		/// </summary>
		/// <param name="info">The object that holds the serialized object data.</param>
		/// <param name="context">The contextual information about the source or destination.</param>
		/// 
		protected UserDataNotFoundException (SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Restores the key written by GetObjectData under the name "key". The two names must
			// match.
			key = info.GetString("key");
		}

		/// <summary>
		/// The missing data key.
		/// </summary>
		/// 
		private readonly string key;

		/// <summary>
		/// Gets the missing data key.
		/// </summary>
		public string Key
		{
			get { return key; }
		}

		/// <summary>
		/// Sets the <see cref="SerializationInfo"/> with information about the exception.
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
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// info is checked before the base call so that a null argument fails with this store's
			// own validation.
			ArgumentValidator.ValidateNotNull (info, "info");

			base.GetObjectData(info, context);

			// The name "key" must match the one read in the serialization constructor.
			info.AddValue("key", key);
		}
	}
}
