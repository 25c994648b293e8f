/*
 * Declares a disposable, generic contract for Record subtypes: creating or dropping a table per
 * type, then creating, reading, updating and deleting records.
 */
using System;
using System.Collections.Generic;
using Teldera.Entities;

namespace Teldera.DataStore
{
	public interface IRecordDAO : IDisposable
	{
		bool CreateTable<T>(bool dropExisting) where T : Record;
		bool DropTable<T>() where T : Record;

		void CreateRecords<T>(IEnumerable<T> records) where T : Record;
		IList<T> GetRecords<T>(IEnumerable<long> keys) where T : Record;
		/// <summary>
		/// Reads and deletes select records either by long keys or by a params list of searchable
		/// field strings.
		/// </summary>
		IList<T> GetRecords<T>(params string[] searchableFields) where T : Record;
		void UpdateRecords<T>(IEnumerable<T> records) where T : Record;
		void DeleteRecords<T>(IEnumerable<T> records) where T : Record;
		void DeleteRecords<T>(params string[] searchableFields) where T : Record;
	}
}
