using System;
using System.Collections.Generic;
using System.Linq;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.DataStore
{
	/// <summary>
	/// A data store for marker records only.
	/// </summary>
	/// 
	public class RecordStore : IDisposable
	{
		/// <summary>
		/// Creates a new instance of <see cref="RecordStore"/>.
		/// </summary>
		/// 
		/// <param name="recordDAO">The underlying <see cref="IRecordDAO"/> to use.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="recordDAO"/> is <c>null</c>.
		/// </exception>
		/// 
		public RecordStore (IRecordDAO recordDAO)
		{
			// Fails before the field is set, so recordDAO is never null afterwards.
			ArgumentValidator.ValidateNotNull (recordDAO, "recordDAO");

			this.recordDAO = recordDAO;
		}

		/// <summary>
		/// Drops and optionally re-creates the underlying table used for storing records.
		/// </summary>
		/// 
		/// <param name="dropExisting">
		/// <value>true</value> to drop the table if it already exist,
		/// <value>false</value> to leave the existing table.
		/// </param>
		/// 
		/// <returns>
		/// <value>true</value> if the table was re-created,
		/// <value>false</value> if the table did not exist and was not re-created.</returns>
		/// 
		public bool CreateTable<T> (bool dropExisting) where T : Record
		{
			return recordDAO.CreateTable<T> (dropExisting);
		}

		/// <summary>
		/// Drops the underlying table used for storing records.
		/// </summary>
		/// 
		/// <returns>
		/// <value>true</value> if the table existed and was dropped,
		/// <value>false</value> if the table did not exist.</returns>
		/// 
		public bool DropTable<T> () where T : Record
		{
			return recordDAO.DropTable<T> ();
		}

		/// <summary>
		/// Creates a record in the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// The record is considered to have been created
		/// if <see cref="Record.WasPersisted"/> is <c>true</c> afterwards.
		/// </remarks>
		/// 
		/// <param name="record">The record to create.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="record"/> is <c>null</c>.
		/// </exception>
		/// 
		public void CreateRecord<T> (T record) where T : Record
		{
			// A single record is wrapped in an array so it goes through the same DAO path as the
			// batch methods.
			recordDAO.CreateRecords<T> (new T [] { record });
		}

		/// <summary>
		/// Creates a collection of records in the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// Records without a key are considered created
		/// if <see cref="Record.WasPersisted"/> is <c>true</c> afterwards.
		/// </remarks>
		/// 
		/// <param name="records">The records to create.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="records"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="records"/> is empty.
		/// </exception>
		/// 
		public void CreateRecords<T> (IEnumerable<T> records) where T : Record
		{
			recordDAO.CreateRecords<T> (records);
		}

		/// <summary>
		/// Gets a record specified by a key.
		/// </summary>
		/// 
		/// <param name="key">The record's key.</param>
		/// 
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="key"/> is negative.
		/// </exception>
		/// 
		/// <returns>A record or <c>null</c> if a record with key <paramref name="key"/>
		/// was not found in the underlying persistent storage.</returns>
		/// 
		public T GetRecord<T> (long key) where T : Record
		{
			// Looks up one key. An empty result maps to null rather than an exception. If the DAO
			// returned more than one record, only the first would be used.
			IList<T> records = recordDAO.GetRecords<T> (new long [] { key });
			return (records.Count >= 1 ? records [0] : null);
		}

		/// <summary>
		/// Gets a collection of records specified by keys.
		/// </summary>
		/// 
		/// <param name="keys">The keys of records to return.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="keys"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentOutOfRangeException">
		/// Some <paramref name="keys"/> are negative.
		/// </exception>
		/// 
		/// <returns>
		/// A collection of records from the underlying persistent storage.
		/// If no records were found for the specified keys,
		/// an empty collection.
		/// </returns>
		/// 
		public IList<T> GetRecords<T> (IEnumerable<long> keys) where T : Record
		{
			return recordDAO.GetRecords<T> (keys);
		}

		/// <summary>
		/// Returns records based on the strings given in <paramref name="searchableFields"/>.
		/// </summary>
		/// 
		/// <remarks>
		/// Returns records that have <i>any</i> of the strings given in <paramref name="searchableFields"/>
		/// in their searchable fields. Cannot be used to return all records, use GetAllRecords method
		/// for that.
		/// </remarks>
		/// 
		/// <param name="searchableFields">
		/// The strings based on which to search, cannot contain any <value>null</value> strings.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="searchableFields"/> is <value>null</value>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="searchableFields"/> contains a <value>null</value> string or is empty.
		/// </exception>
		/// 
		/// <returns>
		/// A collection of <see cref="Record"/>s.
		/// </returns>
		/// 
		/// <seealso cref="GetAllRecords"/>
		/// 
		public IList<T> GetRecords<T> (params string [] searchableFields) where T : Record
		{
			// Passing no strings to params gives an empty array, which the documented contract
			// rejects. The parameterless GetAllRecords is the way to fetch everything.
			return recordDAO.GetRecords<T> (searchableFields);
		}

		/// <summary>
		/// Returns all records.
		/// </summary>
		/// 
		/// <remarks>
		/// This operation can affect performance when used on a high-volume collection of records.
		/// Returns every record in this instance of <see cref="RecordStore"/>.
		/// To search for records, use the <see cref="GetRecords"/> method instead.
		/// </remarks>
		/// 
		/// <returns>A collection of <see cref="Record"/>s.</returns>
		/// 
		/// <seealso cref="GetRecords"/>
		/// 
		public IList<T> GetAllRecords<T> () where T : Record
		{
			// This call selects the DAO overload that takes no search strings, which returns every
			// record.
			return recordDAO.GetRecords<T> ();
		}

		/// <summary>
		/// Updates properties of a record in the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// Record must have a nonnegative key.
		/// </remarks>
		/// 
		/// <param name="record">The updated record.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="record"/> is <c>null</c>.
		/// </exception>
		/// 
		public void UpdateRecord<T> (T record) where T : Record
		{
			// Wrapped in a one-element array so the DAO's batch rule about an empty input cannot
			// be triggered from here.
			recordDAO.UpdateRecords<T> (new T [] { record });
		}

		/// <summary>
		/// Updates properties of a collection of records in the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// All records must have a nonnegative key.
		/// </remarks>
		/// 
		/// <param name="records">The collection of updated records.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="records"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="records"/> is empty.
		/// </exception>
		/// 
		public void UpdateRecords<T> (IEnumerable<T> records) where T : Record
		{
			recordDAO.UpdateRecords<T> (records);
		}

		/// <summary>
		/// Deletes a record from the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// Record must have a key. Does <i>not</i> throw an exception if the record
		/// was not found.
		/// </remarks>
		/// 
		/// <param name="record">The record to delete.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="record"/> is <c>null</c>.
		/// </exception>
		/// 
		public void DeleteRecord<T> (T record) where T : Record
		{
			// A one-element batch, so a record that is missing is ignored in the same way as in
			// DeleteRecords.
			recordDAO.DeleteRecords<T> (new T [] { record });
		}

		/// <summary>
		/// Deletes a collection of records from the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// Records must have a key. Does <i>not</i> throw an exception if a record
		/// was not found.
		/// </remarks>
		/// 
		/// <param name="records">The records to delete.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="records"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="records"/> is empty.
		/// </exception>
		/// 
		public void DeleteRecords<T> (IEnumerable<T> records) where T : Record
		{
			recordDAO.DeleteRecords<T> (records);
		}

		/// <summary>
		/// Deletes records based on the strings given in <paramref name="searchableFields"/>
		/// from the underlying persistent storage.
		/// </summary>
		/// 
		/// <param name="searchableFields">The strings based on which to delete.</param>
		/// 
		public void DeleteRecords<T>(params string [] searchableFields) where T : Record
		{
			// The searchable-field strings pass straight to the DAO; this method adds no check of
			// its own.
			recordDAO.DeleteRecords<T>(searchableFields);
		}

		/// <summary>
		/// The underlying DAO, never <c>null</c>.
		/// </summary>
		/// 
		private readonly IRecordDAO recordDAO;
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
			// The store owns its DAO: disposing the store also disposes the DAO, so the DAO must
			// not be shared with other live users.
			recordDAO.Dispose ();
		}
		#endregion
	}
}
