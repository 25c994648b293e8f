/*
 * Stores Record objects of each type T in a SQLite table of their own, with up to five string
 * search columns and the record's binary-serialized bytes under an integer key. Each public method
 * opens a connection and takes a lock, then closes the connection in finally: writes and table
 * changes take a transaction lock, and reads take a plain database lock. Any failure is logged and
 * rethrown as a DataStoreException. Writes attach the lock's transaction to the command and commit
 * only after all statements succeed. Table names come from GetTableName and search filters from
 * GetSearchableFieldsConditions, and DeserializeRecords turns rows back into records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using log4net;
using Teldera.DataStore.Locking;
using Teldera.Entities;
using Teldera.SQLite;
using Teldera.Utility;
using Teldera.Utility.Entities;

namespace Teldera.DataStore.SQLite {
    public class SQLiteRecordDAO : SQLiteDAOBase, IRecordDAO {
        private static readonly ILog log = LogManager.GetLogger(typeof(SQLiteItemDAO));


      /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="connectionManager">Connection manager used by the data source to create connections.</param>
    /// <param name="lockingManager">Manages all locks for database operations.</param>
    public SQLiteRecordDAO(SQLiteConnectionManager connectionManager, LockingManager lockingManager)
      : base(connectionManager, lockingManager) {

    }

    /// <summary>
    /// Returns false without changing anything when the table exists and dropExisting is false.
    /// Otherwise it drops any existing table, creates a new one and returns true.
    /// </summary>
    public bool CreateTable<T>(bool dropExisting) where T : Record {
      IDbConnection conn = null;
      try {
        conn = GetConnection();

        using (DbTransactionLock lck = CreateDbTransactionLock(conn)) {
          using (IDbCommand cmd = conn.CreateCommand()) {
            ApplyTransaction(lck, cmd);

            string tableName = GetTableName<T>();

            //Does table exist?
            cmd.CommandText = "select count(*) from sqlite_master where type='table' and name = ?";
            SQLUtility.AddParameter(cmd, null, tableName, DbType.String);

            long c = (long) cmd.ExecuteScalar();
            if (c > 0) {
            //Table exists
              if (!dropExisting) {
                // Nothing has been written; committing keeps an enclosing transaction from being
                // rolled back.
                Commit(lck);
                return false;
              } else {
                // The table name is formatted into the SQL text because an identifier cannot be
                // bound as a parameter; it always comes from GetTableName.
                cmd.CommandText = string.Format("drop table {0}", tableName);
                cmd.ExecuteNonQuery();
              }
            }

            // The key column is declared integer primary key, which makes it SQLite's rowid alias;
            // CreateRecords relies on this to read back keys. The five searchable columns match
            // the limit of five that the insert and search methods enforce.
            cmd.CommandText = string.Format("create table {0} (key integer primary key asc, searchableField0 text, searchableField1 text, searchableField2 text, searchableField3 text, searchableField4 text, itemBytes blob);", tableName);
            cmd.ExecuteNonQuery();

          }
          Commit(lck);
        }
      } catch (Exception e) {
        log.Error("Failed to create SQLiteDataStore table!", e);
        throw new DataStoreException("Failed to create SQLiteDataStore table!", e);
      } finally {
        CloseConnection(conn);
      }

      return true;
    }

    /// <summary>
    /// Returns false, leaving the database unchanged, when no table of that name exists, and true
    /// after dropping it.
    /// </summary>
    public bool DropTable<T>() where T : Record {
      IDbConnection conn = null;
      try {
        conn = GetConnection();

        using (DbTransactionLock lck = CreateDbTransactionLock(conn)) {
          using (IDbCommand cmd = conn.CreateCommand()) {
            ApplyTransaction(lck, cmd);

            string tableName = GetTableName<T>();

            //Does table exist?
            cmd.CommandText = "select count(*) from sqlite_master where type='table' and name = ?";
            SQLUtility.AddParameter(cmd, null, tableName, DbType.String);

            long c = (long) cmd.ExecuteScalar();
            if (c <= 0) {
            //Table does not exist.
              Commit(lck);
              return false;
            }

            cmd.CommandText = string.Format("drop table {0}", tableName);
            cmd.ExecuteNonQuery();

          }
          Commit(lck);
        }
      } catch (Exception e) {
        log.Error("Failed to drop SQLiteDataStore table!", e);
        throw new DataStoreException("Failed to drop SQLiteDataStore table!", e);
      } finally {
        CloseConnection(conn);
      }

      return true;
    }

    /// <summary>
    /// Inserts each record with one reused command, then writes the generated keys back onto the
    /// record objects.
    /// </summary>
    public void CreateRecords<T>(IEnumerable<T> records) where T : Record {

      ArgumentValidator.ValidateList(records, "records");

      EntitiesValidator.CheckRecords(records, false);

      IDbConnection conn = null;
      try {
        conn = GetConnection();

        IList<Record> createdRecords = new List<Record>(); 

        using (DbTransactionLock lck = CreateDbTransactionLock(conn)) {
          using (IDbCommand cmd = conn.CreateCommand()) {
            ApplyTransaction(lck, cmd);

            cmd.CommandText = string.Format("insert into {0} ( searchableField0, searchableField1, searchableField2, searchableField3, searchableField4, itemBytes ) values ( ?, ?, ?, ?, ?, ? )", GetTableName<T>());

            // The sequence is enumerated again here after validation, so it must yield the same
            // items each time.
            foreach (T item in records) {

              cmd.Parameters.Clear();

              string[] fields = item.SearchableFields;

              if ( fields.Length > 5 ) {
                // This is thrown inside the try, so the catch below wraps it in a second
                // DataStoreException. Earlier records were already inserted in this transaction,
                // but Commit is not reached.
                throw new DataStoreException(string.Format("Record can only have a maximum of {0} searchable fields!", 5));
              }
              for ( int i=0;i<5;i++ ) {
                // Missing fields are bound as null. A record with two fields fills
                // searchableField0 and searchableField1 and leaves columns 2 to 4 null.
                SQLUtility.AddParameter(cmd, null, i < fields.Length ? fields[i] : null, DbType.String);
              }
              SQLUtility.AddParameter(cmd, null, SerializeRecord(item), DbType.Binary);

              cmd.ExecuteNonQuery();

              createdRecords.Add(item);
            }

            // Keys are derived from the last inserted rowid on the assumption that the inserts
            // received consecutive keys. With three records and a last id of 12, the last record
            // gets 12, the middle one 11 and the first 10. Keys are assigned only after every
            // insert has run.
            long lastKey = SQLiteUtility.GetLastInsertId(cmd);
            for (int i = 0; i < createdRecords.Count; i++) {
              createdRecords[createdRecords.Count - 1 - i].Key = lastKey - i;
            }
          }

          Commit(lck);
        }
      } catch (Exception e) {
        log.Error("Failed to store records in SQLite DataStore!", e);
        throw new DataStoreException("Failed to store records in SQLite DataStore!", e);
      } finally {
        CloseConnection(conn);
      }
    }

    /// <summary>
    /// Fetches records for the given keys in chunks of at most 50 OR-ed conditions per query and
    /// appends them to one list in the order the rows come back. A key with no row is skipped, and
    /// a key repeated within a chunk yields one record.
    /// </summary>
    public IList<T> GetRecords<T>(IEnumerable<long> keys) where T : Record {

      ArgumentValidator.ValidateList(keys, "keys");

      IDbConnection conn = null;
      try {
        conn = GetConnection();

        IList<T> results = new List<T>();

        using (IDisposable dblck = CreateDbLock())
        {
          using (IDbCommand cmd = conn.CreateCommand())
          {

              int keysCount = GetCount(keys);

              //Should try to call this method by chunks of 50 records.
              IEnumerator<long> e = keys.GetEnumerator();
              // The enumerator is advanced once before the loop and once after each key is bound,
              // so e.Current always holds the key for index j.
              e.MoveNext();
              for (int j = 0; j < keysCount;)
              {
                  // chunkSize is the end index of the chunk, not its length. For 120 keys the
                  // chunks cover indexes 0-49, 50-99 and 100-119.
                  int chunkSize = Math.Min(j + 50, keysCount);

                  StringBuilder sb = new StringBuilder();

                  for (int i = j; i < chunkSize; i++)
                      sb.Append(" key=? or");

                  //Remove last ' or'.
                  sb.Remove(sb.Length - 3, 3);

                  cmd.CommandText = string.Format("select key, itemBytes from {0} where {1}", GetTableName<T>(), sb);
                  cmd.Parameters.Clear();

                  // j advances here, which is why the outer for header has no increment.
                  for (; j < chunkSize; j++)
                  {
                      SQLUtility.AddParameter(cmd, null, e.Current, DbType.UInt64);
                      e.MoveNext();
                  }

                  using (IDataReader reader = cmd.ExecuteReader())
                      DeserializeRecords(reader, results);
              }
          }
        }

        return results;
      } catch (Exception xcp) {
        log.Error("Failed to get records from SQLite DataStore!", xcp);
        throw new DataStoreException("Failed to get records from SQLite DataStore!", xcp);
      }
      finally {
        CloseConnection(conn);
      }

    }

    /// <summary>
    /// Returns records whose searchable columns match the given values by position, and a null
    /// entry puts no condition on its column. An empty array, or one with only nulls, adds no where
    /// clause, so every record of the table is returned.
    /// </summary>
    public IList<T> GetRecords<T>(params string[] searchableFields) where T : Record {

      ArgumentValidator.ValidateNotNull(searchableFields, "searchableFields");
      if (searchableFields.Length > 5)
        throw new DataStoreException(string.Format("Record can only have a maximum of {0} searchable fields!", 5));

      IDbConnection conn = null;
      try {
        conn = GetConnection();

        IList<T> results = new List<T>();

        using (IDisposable dblck = CreateDbLock())
        {
          using (IDbCommand cmd = conn.CreateCommand())
          {

              // This must run before the command executes, because it adds the parameters to cmd
              // while it builds the conditions.
              string sfConditions = GetSearchableFieldsConditions(searchableFields, cmd);

              string sql = string.Format("select key, itemBytes from {0}", GetTableName<T>());
              if (sfConditions != null)
                  sql += string.Format(" where {0}", sfConditions);

              cmd.CommandText = sql;
              
              using (IDataReader reader = cmd.ExecuteReader())
                  DeserializeRecords(reader, results);

          }
        }

        return results;
      } catch (Exception xcp) {
        log.Error("Failed to get records from SQLite DataStore!", xcp);
        throw new DataStoreException("Failed to get records from SQLite DataStore!", xcp);
      }
      finally
      {
        CloseConnection(conn);
      }
    }

    /// <summary>
    /// Rewrites all five search columns and the serialized bytes of each record's row, matched by
    /// Key. Only the first five searchable fields are written; extra ones are not rejected here as
    /// they are in CreateRecords. A key with no row updates nothing and raises no error.
    /// </summary>
    public void UpdateRecords<T>(IEnumerable<T> records) where T : Record {

      ArgumentValidator.ValidateList(records, "records");

      EntitiesValidator.CheckRecords(records, true);


      IDbConnection conn = null;
      try {
        conn = GetConnection();
        
        using (DbTransactionLock lck = CreateDbTransactionLock(conn)) {
          using (IDbCommand cmd = conn.CreateCommand()) {
            ApplyTransaction(lck, cmd);

            cmd.CommandText = string.Format("update {0} set searchableField0=?, searchableField1=?, searchableField2=?, searchableField3=?, searchableField4=?, itemBytes=? where key=?", GetTableName<T>());

            foreach (T item in records) {

              cmd.Parameters.Clear();

              string[] fields = item.SearchableFields;

              for ( int i=0;i<5;i++ ) {
                SQLUtility.AddParameter(cmd, null, i < fields.Length ? fields[i] : null, DbType.String);
              }
              SQLUtility.AddParameter(cmd, null, SerializeRecord(item), DbType.Binary);
              // The key is bound last to match the final ? in where key=?.
              SQLUtility.AddParameter(cmd, null, item.Key, DbType.UInt64);

              cmd.ExecuteNonQuery();

            }
          }

          Commit(lck);
        }
      } catch (Exception e) {
        log.Error("Failed to update records in SQLite DataStore!", e);
        throw new DataStoreException("Failed to update records in SQLite DataStore!", e);
      } finally {
        CloseConnection(conn);
      }

    }

    /// <summary>
    /// Deletes rows by each record's Key in chunks of 50, using the same enumerator pattern as
    /// GetRecords by keys. It then resets every record's Key to Record.KEY_NOT_SET before
    /// committing.
    /// </summary>
    public void DeleteRecords<T>(IEnumerable<T> records) where T : Record {

      ArgumentValidator.ValidateList(records, "records");

      EntitiesValidator.CheckRecords(records, true);

      IDbConnection conn = null;
      try {
        conn = GetConnection();

        using (DbTransactionLock lck = CreateDbTransactionLock(conn)) {
          using (IDbCommand cmd = conn.CreateCommand()) {
            ApplyTransaction(lck, cmd);

            int keysCount = GetCount(records);

            //Should try to call this method by chunks of 50 records.
            IEnumerator<T> e = records.GetEnumerator();
            e.MoveNext();
            for (int j = 0; j < keysCount;) {
              int chunkSize = Math.Min(j + 50, keysCount);

              StringBuilder sb = new StringBuilder();

              for (int i = j; i < chunkSize; i++)
                  sb.Append(" key=? or");

              //Remove last ' or'.
              sb.Remove(sb.Length - 3, 3);

              cmd.CommandText = string.Format("delete from {0} where {1}", GetTableName<T>(), sb);
              cmd.Parameters.Clear();

              for (; j < chunkSize; j++) {
                SQLUtility.AddParameter(cmd, null, e.Current.Key, DbType.UInt64);
                e.MoveNext();
              }

              cmd.ExecuteNonQuery();
            }
          }

          //Clear keys from records as they don't exist anymore
          foreach (T item in records)
            item.Key = Record.KEY_NOT_SET;

          Commit(lck);
        }
      } catch (Exception e) {
        log.Error("Failed to delete records in SQLite DataStore!", e);
        throw new DataStoreException("Failed to delete records in SQLite DataStore!", e);
      } finally {
        CloseConnection(conn);
      }

    }

    /// <summary>
    /// Deletes rows whose searchable columns match by position, as in the search overload of
    /// GetRecords. An empty array, or one with only nulls, adds no where clause, so every row in
    /// the table is deleted.
    /// </summary>
    public void DeleteRecords<T>(params string[] searchableFields) where T : Record {

      ArgumentValidator.ValidateNotNull(searchableFields, "searchableFields");
      if (searchableFields.Length > 5)
        throw new DataStoreException(string.Format("Record can only have a maximum of {0} searchable fields!", 5));

      IDbConnection conn = null;
      try {
        conn = GetConnection();

        using (DbTransactionLock lck = CreateDbTransactionLock(conn)) {
          using (IDbCommand cmd = conn.CreateCommand()) {
            ApplyTransaction(lck, cmd);

            string sfConditions = GetSearchableFieldsConditions(searchableFields, cmd);

            string sql = string.Format("delete from {0}", GetTableName<T>());
            if (sfConditions != null)
                sql += string.Format(" where {0}", sfConditions);

            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();

          }

          Commit(lck);
        }
      } catch (Exception e) {
        log.Error("Failed to get records from SQLite DataStore!", e);
        throw new DataStoreException("Failed to get records from SQLite DataStore!", e);
      } finally {
        CloseConnection(conn);
      }

    }


    /// <summary>
    /// Serializes the whole record with BinaryFormatter, so the record's type must be serializable
    /// by it. In CreateRecords this runs before Key is assigned, so the stored bytes carry the
    /// unset key.
    /// </summary>
    private byte[] SerializeRecord(Record item) {
      byte[] res;
      using (MemoryStream ms = new MemoryStream()) {
        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(ms, item);

        res = ms.ToArray();
      }

      return res;
    }

    /// <summary>
    /// Builds a table name from the type. For example, Teldera.Entities.Foo becomes
    /// entities_record_foo, and a type outside Teldera becomes record_foo. Only the simple name is
    /// used, so same-named types under one second-level namespace share a table.
    /// </summary>
    private static string GetTableName<T>() {
      Type serviceType = typeof(T);
      string name = serviceType.FullName;

      string prefix = string.Empty;
      string telderaRoot = "Teldera.";
      if (name.StartsWith(telderaRoot)) {
        // The second dot marks the end of the segment after the Teldera. prefix. A type directly
        // in the Teldera namespace has no second dot and gets no prefix.
        int secondDotIndex = name.IndexOf('.', telderaRoot.Length);
        if (secondDotIndex >= 0)
          prefix = name.Substring(telderaRoot.Length, secondDotIndex - telderaRoot.Length).ToLower() + "_";
      }

      return prefix + "record_" + typeof(T).Name.ToLower();
    }


    /// <summary>
    /// Counts by walking the whole sequence, so the sequence is enumerated once more here than in
    /// the loops that follow.
    /// </summary>
    private static int GetCount<T>(IEnumerable<T> e) {
      int c = 0;
      foreach (T _ in e)
        c++;
      return c;
    }

    /// <summary>
    /// Returns the conditions joined with and, or null when there is nothing to filter on. For
    /// example, {null, "a", null, "b"} gives conditions for columns 1 and 3 and binds "a" then "b".
    /// </summary>
    private static string GetSearchableFieldsConditions(string[] searchableFields, IDbCommand cmd) {
        List<string> conditions = new List<string>();

        if (searchableFields.Length == 0)
            return null;

        for (int i = 0; i < searchableFields.Length; i++) {
            string sf = searchableFields[i];
            if (sf == null)
                continue;

            // The column follows the field's position in the array (fields[i] is stored in
            // searchableField{i}), so skipped null entries leave gaps. Parameters are added in the
            // same order as the conditions.
            string condition = string.Format(DataSource.CommandTerm.CHAR_ESCAPING_CONDITION, i);
            conditions.Add(condition);

            SQLUtility.AddParameter(cmd, null, sf, DbType.String);
        }

        if (conditions.Count <= 0)
            return null;

        return string.Join(" and ", conditions.ToArray());
    }

    /// <summary>
    /// Reads column 1 as the serialized bytes and column 0 as the key, so queries must select key,
    /// itemBytes in that order. The key from the column overwrites whatever key the bytes held.
    /// </summary>
    private static void DeserializeRecords<T>(IDataReader reader, IList<T> destination) where T : Record {
        while (reader.Read()) {
            byte[] recordBytes = (byte[]) reader.GetValue(1);

            T item;
            using (Stream ms = new MemoryStream(recordBytes)) {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                item = (T) bf.Deserialize(ms);
            }

            item.Key = reader.GetInt64(0);

            destination.Add(item);
        }
    }
  }
}
