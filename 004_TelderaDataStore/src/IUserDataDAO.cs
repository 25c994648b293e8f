/*
 * Declares a disposable store of arbitrary objects under string keys, raising an event when data
 * is set.
 */
using System;

namespace Teldera.DataStore
{
	public interface IUserDataDAO : IDisposable
    {
		event EventHandler<UserDataSetEventArgs> UserDataSet;

		bool IsUserDataStored(string key);
		void SetUserData(string key, object data);
		bool TryGetUserData<T>(string key, out T data);
		bool DeleteUserData(string key);
	}
}
