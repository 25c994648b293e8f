using System;
using Teldera.Utility;

namespace Teldera.DataStore
{
	/// <summary>
	/// Represents event data for user data set events.
	/// </summary>
	/// 
	/// <seealso cref="UserDataStore.UserDataSet"/>
	/// 
	public class UserDataSetEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a new instance of <see cref="UserDataSetEventArgs"/>.
		/// </summary>
		/// 
		/// <param name="key">The data key.</param>
		/// <param name="userData">The user data that was set.</param>
		/// <param name="isUserDataDeleted">
		/// <value>true</value> if the user data was deleted, <value>false</value> otherwise.
		/// </param>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="key"/> is <c>null</c> or empty.
		/// </exception>
		/// 
		public UserDataSetEventArgs (string key, object userData, bool isUserDataDeleted)
		{
			// The key is checked first, so a handler never sees an empty key. userData is not
			// checked and may be null, for example when data is deleted.
			ArgumentValidator.ValidateNotNullAndEmpty (key, "key");

			this.key = key;
			// The deleted flag and userData are stored on their own. This class does not require
			// null data and true to go together.
			this.isUserDataDeleted = isUserDataDeleted;
			this.userData = userData;
		}

		/// <summary>
		/// Gets a value indicating whether the user data was deleted.
		/// </summary>
		/// 
		public bool IsUserDataDeleted
		{
			get { return isUserDataDeleted; }
		}

		/// <summary>
		/// Gets the user data that was set.
		/// </summary>
		/// 
		public object UserData
		{
			get { return userData; }
		}

		/// <summary>
		/// Gets the data key.
		/// </summary>
		/// 
		public string Key
		{
			get { return key; }
		}

		/// <summary>
		/// The data key, never <c>null</c> or empty.
		/// </summary>
		/// 
		private readonly string key;

		/// <summary>
		/// The user data that was set.
		/// </summary>
		/// 
		private readonly object userData;

		/// <summary>
		/// Whether the user data was deleted.
		/// </summary>
		/// 
		private readonly bool isUserDataDeleted;
	}
}
