/*
 * Stores arbitrary objects in the UserData table, one row per string key, as BinaryFormatter
 * bytes, and raises UserDataSet after a successful write or delete. Each public method opens a
 * connection, works under a DAO lock, and closes the connection in finally. Reads take a plain
 * lock. Writes take a transaction lock and commit before the lock is disposed. Any failure is
 * logged and rethrown as DataStoreException. On reads, a private SerializationBinder rewrites
 * stored type and assembly names so they resolve to types that can be loaded now.
 */
using System;
using System.IO;
using System.Data;

using log4net;

using Teldera.SQLite;

using Teldera.DataStore;
using Teldera.DataStore.Locking;

using Teldera.Utility;

using Teldera.Entities;

using Teldera.Search;

using Teldera.Utility.Entities;

using DbType = System.Data.DbType;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

namespace Teldera.DataStore.SQLite
{
	public class SQLiteUserDataDAO : SQLiteDAOBase, IUserDataDAO
	{	
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(SQLiteUserDataDAO));

		public SQLiteUserDataDAO(SQLiteConnectionManager connectionManager, LockingManager lockingManager):base(connectionManager, lockingManager)
		{
		}

		public event EventHandler<UserDataSetEventArgs> UserDataSet;

		/// <summary>
		/// Returns false only when no row has the key. A row whose Data is NULL returns true with
		/// data set to default(T). If the stored object is not a T, the cast throws, and the catch
		/// below rethrows that as DataStoreException.
		/// </summary>
		public bool TryGetUserData<T>(string key, out T data)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(key, "key");

			IDbConnection connection = GetConnection();
			try
			{
				using (CreateDbLock())
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT Data FROM UserData WHERE Key = ?";

					// add parameters
					SQLUtility.AddParameter(command, null, key, DbType.String);

					// Execute the command
					using (IDataReader reader = command.ExecuteReader())
					{
						// Notice if we don't have any results, we return false
						if (reader.Read())
						{
							if (reader.IsDBNull(0))
								data = default(T);
							else
							{
								// The bytes go through UserDataTypeBinder, so names recorded at
								// serialization time are remapped before types are resolved.
								byte[] datab = (byte[])reader.GetValue(0);
								using (Stream stream = new MemoryStream(datab))
								{
									var bf = new BinaryFormatter();
									bf.Binder = new UserDataTypeBinder();
									data = (T)bf.Deserialize(stream);
								}
							}

							return true;
						}
					}

					data = default(T);
					return false;
				}
			}
			catch (Exception e)
			{
				_Logger.Error("SQLiteUserDataDAO.TryGetUserData", e);
				throw new DataStoreException("SQLiteUserDataDAO.TryGetUserData", e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}


		/// <summary>
		/// Returns true only if a row was actually removed. The event fires only then, with null
		/// data and the deletion flag set.
		/// </summary>
		public bool DeleteUserData(string key)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(key, "key");

			IDbConnection connection = GetConnection();
			try
			{
				bool returnVal;
				// Commit runs only after ExecuteNonQuery succeeds, so an exception skips it and
				// leaves disposal of the lock to end the transaction.
				using (DbTransactionLock transactionLock = CreateDbTransactionLock(connection))
				using (IDbCommand command = connection.CreateCommand())
				{
					// Enlist in the transaction
					ApplyTransaction(transactionLock, command);

					command.CommandText = "DELETE FROM UserData WHERE Key = ?";

					// add parameters
					SQLUtility.AddParameter(command, null, key, DbType.String);

					returnVal = command.ExecuteNonQuery() > 0;
					Commit(transactionLock);
				}
				// The event is raised outside the lock but inside try, so an exception from a
				// handler is also logged and wrapped as DataStoreException.
				if (returnVal)
					OnUserDataSetEvent(new UserDataSetEventArgs(key, null, true));
				return returnVal;
			}
			catch (Exception e)
			{
				_Logger.Error("SQLiteUserDataDAO.DeleteUserData", e);
				throw new DataStoreException("SQLiteUserDataDAO.DeleteUserData", e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		/// <summary>
		/// Checks only that a row exists, so a key stored with null data still returns true.
		/// </summary>
		public bool IsUserDataStored(string key)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(key, "key");

			IDbConnection connection = GetConnection();
			try
			{
				using (CreateDbLock())
				using (IDbCommand command = connection.CreateCommand())
				{
					command.CommandText = "SELECT Data FROM UserData WHERE Key = ?";

					// add parameters
					SQLUtility.AddParameter(command, null, key, DbType.String);

					// Execute the command
					using (IDataReader reader = command.ExecuteReader())
					{
						return reader.Read();
					}
				}
			}
			catch (Exception e)
			{
				_Logger.Error("SQLiteUserDataDAO.IsUserDataStored", e);
				throw new DataStoreException("SQLiteUserDataDAO.IsUserDataStored", e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		public void SetUserData(string key, object data)
		{
			ArgumentValidator.ValidateNotNullAndEmpty(key, "key");

			IDbConnection connection = GetConnection();
			try
			{
				using (DbTransactionLock transactionLock = CreateDbTransactionLock(connection))
				using (IDbCommand command = connection.CreateCommand())
				{
					// Enlist in the transaction
					ApplyTransaction(transactionLock, command);

					// "insert or replace" makes the key an upsert: a second SetUserData with the
					// same key overwrites the first row rather than failing.
					command.CommandText = "insert or replace into UserData (Key, Data) values (?, ?)";

					// Null data is passed to the parameter as a null byte array. TryGetUserData
					// then reads that row as default(T) if the column holds NULL.
					byte[] datab = null;

					if (data != null)
					{
						using (var stream = new MemoryStream())
						{
							new BinaryFormatter().Serialize(stream, data);
							datab = stream.ToArray();
						}
					}

					// add parameters
					SQLUtility.AddParameter(command, null, key, DbType.String);
					SQLUtility.AddParameter(command, null, datab, DbType.Binary);

					command.ExecuteNonQuery();

					// Commit the transaction
					Commit(transactionLock);
				}
				OnUserDataSetEvent(new UserDataSetEventArgs(key, data, false));
			}
			catch (Exception e)
			{
				_Logger.Error("SQLiteUserDataDAO.SetUserData", e);
				throw new DataStoreException("SQLiteUserDataDAO.SetUserData", e);
			}
			finally
			{
				CloseConnection(connection);
			}
		}

		/// <summary>
		/// Lets external code raise UserDataSet with prepared arguments. Any other EventArgs type
		/// throws ArgumentException, with the type's full name as the parameter name.
		/// </summary>
		public override void Invoke(EventArgs eventArgs)
		{
			if (eventArgs is UserDataSetEventArgs)
				OnUserDataSetEvent((UserDataSetEventArgs) eventArgs);
			else
				throw new ArgumentException("Event Argument given a type other than UserDataSetEventArgs.", eventArgs.GetType().FullName);
		}

		private void OnUserDataSetEvent(UserDataSetEventArgs eventArgs)
		{
			// Copying the delegate to a local means a handler removed on another thread between
			// the null check and the call cannot cause a null invocation.
			var userDataSetEvent = UserDataSet;
			if (userDataSetEvent != null)
				userDataSetEvent(this, eventArgs);
		}

		private sealed class UserDataTypeBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Assembly names beginning with "Teldera." are redirected to
				// Teldera.DataSerializer, and a "Teldera." type prefix moves under it, so
				// "Teldera.A.B" binds as "Teldera.DataSerializer.A.B".
				if (StringUtility.BeginsWith(assemblyName, @"Teldera.") || StringUtility.BeginsWith(assemblyName, @"Teldera.Serialization"))
				{
					assemblyName = "Teldera.DataSerializer";
					if (StringUtility.BeginsWith(typeName, @"Teldera."))
					{
						typeName = "Teldera.DataSerializer." + StringUtility.SafeSubstring(typeName, @"Teldera.".Length, -1);
					}
				}
				// Strips everything after the comma from a full TagLib-Sharp display name, so that
				// version or token parts no longer take part in the lookup.
				if (StringUtility.BeginsWith(assemblyName, @"TagLib-Sharp,"))
				{
					assemblyName = @"TagLib-Sharp";
				}
				// Only one of these three renames applies, and the Ogg case is tested first. For
				// example, "TagLib.Ogg.Metadata" becomes "TagLib.Ogg.Tag" through the first
				// branch, not through the general ".Metadata" replacement.
				if (StringUtility.BeginsWith(typeName, @"TagLib.Ogg.Metadata"))
				{
					typeName = "TagLib.Ogg.Tag" + StringUtility.SafeSubstring(typeName, @"TagLib.Ogg.Metadata".Length, -1);
				}
				else if (typeName.Contains(".VorbisCommentsTag"))
				{
					typeName = typeName.Replace(".VorbisCommentsTag", ".MutableVorbisCommentsTag");
				}
				else if (typeName.Contains(".Metadata"))
				{
					typeName = typeName.Replace(".Metadata", ".Tag");
				}

				if (assemblyName.Contains(@"assemblies/TagLib-Sharp.dll"))
				{
					assemblyName = assemblyName.Replace(@"assemblies/TagLib-Sharp.dll", @"TagLib-Sharp");
				}
				if (typeName.Contains(@"assemblies/TagLib-Sharp.dll"))
				{
					typeName = typeName.Replace(@"assemblies/TagLib-Sharp.dll", @"TagLib-Sharp");
				}
				// Any "Dictionary`2" in the name, including inside generic arguments, is replaced
				// by PropertyDictionary.
				if (typeName.Contains("Dictionary`2"))
				{
					typeName = typeName.Replace("Dictionary`2", @"PropertyDictionary");
				}
				// If Type.GetType throws, the error is logged and null is returned instead of
				// propagating.
				Type typeToDeserialize = null;
				try
				{
					// Get the type using the typeName and assemblyName
					typeToDeserialize = Type.GetType(System.String.Format("{0}, {1}", typeName, assemblyName), true);
				}
				catch (Exception e)
				{
					_Logger.Error("VersionDeserializationBinder.BindToType", e);
				}
				return typeToDeserialize;
			}
		}
	}
}
