using System;
using System.IO;
using Teldera.Utility;

namespace Teldera.DataStore
{
	/// <summary>
	/// A generic data store for arbitrary user data.
	/// </summary>
	/// 
	/// <remarks>
	/// An instance of this class uses a user data DAO specified
	/// at creation time.
	/// </remarks>
	///
	public class UserDataStore : IDisposable
	{
		/// <summary>
		/// Creates a new instance of <see cref="UserDataStore"/>.
		/// </summary>
		/// 
		/// <param name="userDataDAO">The underlying <see cref="IUserDataDAO"/> to use.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="userDataDAO"/> is <c>null</c>.
		/// </exception>

		public UserDataStore (IUserDataDAO userDataDAO)
		{
			// Fails before the field is set, so userDataDAO is never null afterwards.
			ArgumentValidator.ValidateNotNull (userDataDAO, "userDataDAO");

			this.userDataDAO = userDataDAO;
		}

		/// <summary>
		/// Occurs when user data with a certain key is set.
		/// </summary>
		/// 
		/// <remarks>
		/// This event is raised by this instance of <see cref="UserDataStore"/>
		/// and by other instances referring to the same database.
		/// 
		/// The event is never raised before the <see cref="SetUserData"/>
		/// method exits. If user data is deleted, the event is raised with
		/// <see cref="UserDataSetEventArgs.UserData"/> instance set to <c>null</c>.
		/// </remarks>
		/// 
		/// <seealso cref="UserDataSetEventArgs"/>
		/// 
		public event EventHandler<UserDataSetEventArgs> UserDataSet
		{
			// Handlers are attached straight to the DAO, which is the one that raises the events,
			// including those for changes made through other instances.
			add { userDataDAO.UserDataSet += value; }
			remove { userDataDAO.UserDataSet -= value; }
		}

		/// <summary>
		/// Gets user data with a certain key.
		/// </summary>
		/// 
		/// <remarks>
		/// Unlike <see cref="GetUserData"/> method, does not throw
		/// <see cref="UserDataNotFoundException"/> if there is no user data with the given key.
		/// In such case returns <c>null</c>.
		/// </remarks>
		/// 
		/// <param name="key">The data key.</param>
		/// 
		/// <returns>User data.</returns>
		/// 
		public object TryGetUserData (string key)
		{
			Object userData;
			// The value is read as Object, so any stored type comes back without a cast.
			bool found = userDataDAO.TryGetUserData<Object> (key, out userData);
			// A missing key gives null. A key that exists but holds null gives null too, so
			// callers cannot tell the two apart here; TryGetUserData<T> can.
			if (!found) {
				return null;
			}
			return userData;
		}
		
		/// <summary>
		/// Gets user data with a certain key.
		/// </summary>
		/// 
		/// <remarks>
		/// If there is no user data with the given key, the method returns false.
		/// Else data is the matching user data and the method returns true.
		/// </remarks>
		/// 
		/// <param name="key">The data key.</param>
		/// <param name="data">The matching user data.</param>
		/// 
		/// <returns>True if successful, false otherwise.</returns>
		/// 
		// Because TryGetUserData without a wildcard <T> parameter doesn't
		// conform to tryRead(key, out value) pattern
		public bool TryGetUserData<T> (string key, out T data)
		{
			// The found flag is passed through as is, so a stored null value still returns true.
			return userDataDAO.TryGetUserData<T> (key, out data);
		}

		/// <summary>
		/// Gets user data with a certain key.
		/// </summary>
		/// 
		/// <param name="key">The data key.</param>
		/// 
		/// <exception cref="UserDataNotFoundException">
		/// No user data with key <paramref name="key"/> was found.
		/// </exception>
		/// 
		/// <returns>User data.</returns>
		/// 
		public object GetUserData (string key)
		{
			Object userData;
			// The same lookup as TryGetUserData, but a missing key throws instead of returning
			// null.
			bool found = userDataDAO.TryGetUserData<Object> (key, out userData);
			if (!found) {
				// The key goes into the exception so that callers can report which key is missing.
				throw new UserDataNotFoundException ("No user data was found for key.", key);
			}
			return userData;
		}

		/// <summary>
		/// Returns a value indicating whether a user data with a certain key exists.
		/// </summary>
		/// 
		/// <param name="key">The data key.</param>
		/// 
		/// <returns><value>true</value> if user data with the given key exists,
		/// <value>false</value> otherwise.</returns>
		/// 
		public bool IsUserDataStored (string key)
		{
			return userDataDAO.IsUserDataStored (key);
		}
		
		/// <summary>
		/// Sets user data with a certain key.
		/// </summary>
		/// 
		/// <remarks>
		/// If there is any user data with the same key, it is overwritten.
		/// If <paramref name="data"/> is <c>null</c>, existing user data with key
		/// <paramref name="key"/> is deleted. For performance reasons, prefer
		/// to use <see cref="DeleteUserData"/> instead of setting <c>null</c>.
		/// </remarks>
		/// 
		/// <param name="key">The data key.</param>
		/// <param name="data">The user data to set.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="key"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="System.IO.IOException">
		/// A serialization exception occured.
		/// </exception>
		/// 
		public void SetUserData (string key, Object data)
		{
			// A null data value goes to the DAO as is; the documented contract treats it as a
			// delete.
			userDataDAO.SetUserData (key, data);
		}

		/// <summary>
		/// Deletes a user data with a certain key.
		/// </summary>
		/// 
		/// <remarks>
		/// This method does nothing if user data with key <paramref name="key"/>
		/// does not exist.
		/// </remarks>
		/// 
		/// <param name="key">The data key.</param>
		/// 
		/// <returns><value>true</value> if user data existed and was deleted,
		/// <value>false</value> if user data for key <paramref name="key"/>
		/// did not exist.</returns>
		/// 
		public bool DeleteUserData (string key)
		{
			return userDataDAO.DeleteUserData (key);
		}

		/// <summary>
		/// The underlying DAO, never <c>null</c>.
		/// </summary>
		/// 
		private readonly IUserDataDAO userDataDAO;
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
			// Disposing the store also disposes its DAO.
			userDataDAO.Dispose ();
		}

		#endregion
	}
}
