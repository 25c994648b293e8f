/*
 * Finds WellView's default database files through a registry path, and reads wells, profiles,
 * attachment types, attachments, deletions and attachment bytes from a WellView database over
 * OleDb. Each reader method builds its own connection string and opens a fresh connection through
 * CreateConnection. It runs its query and closes the reader and connection in a finally block, so
 * no connection is shared between calls. GetConnectionString turns ConnectionParameters into an
 * Access, Oracle or SQL Server OleDb string, while the profile and library queries connect through
 * a UDL file instead. The incremental readers take a since timestamp and return the latest
 * modification time they saw through an out parameter, so that value can serve as the since of a
 * later call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Data.SqlClient;
using System.Data;
using Microsoft.Win32;
using log4net;
using Teldera.Utility;
using Wintellect.PowerCollections;

namespace Teldera.Plugin.DataSource.PelotonWellView {
    public static class WellViewDatabaseUtility {
        private static readonly ILog _log = LogManager.GetLogger(typeof(WellViewDatabaseUtility));
        /// <summary>
        /// Maps the exact text in the first column of WVDBSchemaVersion's first row to a supported
        /// version. Any other text, including extra spaces or a different patch number, leaves the
        /// version Unsupported.
        /// </summary>
        private static readonly IDictionary<string, WellViewVersion> _versions = new Dictionary<string, WellViewVersion>() {
            { "WV_SCHEMA_VERSION_3.0.10", WellViewVersion.WellView300 },
            { "WV_SCHEMA_VERSION_3.1.0", WellViewVersion.WellView310 }
        };

        /// <summary>
        /// Returns the full path of FieldDB.mdb in the Samples folder under the registered
        /// application folder. It returns null when the folder is not registered, when the file is
        /// missing, or when listing the directory throws (for example, a missing Samples
        /// directory); the exception is logged at debug level.
        /// </summary>
        public static string TryGetDefaultDbFilename() {
            string folder = TryGetWellViewAppFolder();
            if (folder == null) return null;
            try {
                string samplesPath = string.Format(@"{0}\WellViewOilField\Samples", folder);
                DirectoryInfo d = new DirectoryInfo(samplesPath);
                FileInfo[] files = d.GetFiles("FieldDB.mdb");
                // An empty result means the directory exists but holds no file of that name.
                if (files.Length == 0) return null;
                return files[0].FullName;
            } catch(Exception e) {
                _log.Debug("", e);
                return null;
            }
        }

        /// <summary>
        /// Unlike TryGetDefaultDbFilename, this checks the path with File.Exists, which returns
        /// false instead of throwing, so no try block is needed for a missing directory.
        /// </summary>
        public static string TryGetDefaultLibraryDbFilename() {
            string folder = TryGetWellViewAppFolder();
            if (folder == null) return null;

            string s = string.Format(@"{0}\WellViewOilField\Samples\LibraryDB.mdb", folder);
            if (!File.Exists(s)) return null;
            return s;
        }

        /// <summary>
        /// Looks in a WellView3.0\Udl subfolder, not in the WellViewOilField\Samples folder that
        /// the two database lookups use.
        /// </summary>
        public static string TryGetDefaultUdlDbFilename() {
            string folder = TryGetWellViewAppFolder();
            if (folder == null) return null;

            string s = string.Format(@"{0}\WellView3.0\Udl\FieldDB.udl", folder);
            if (!File.Exists(s)) return null;
            return s;
        }



        /// <summary>
        /// Reads the AppPath value from the current user's Settings key. A missing key, a missing
        /// value, a value that is empty or only whitespace, or any registry exception all give
        /// null. A non-blank value is returned untrimmed.
        /// </summary>
        public static string TryGetWellViewAppFolder() {
            try {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Peloton\wvOilField\Settings");
                if (key != null) {
                    object value = key.GetValue("AppPath");
                    if (value != null) {
                        string s = value.ToString();
                        if (s.Trim().Length > 0) {
                            return s;
                        }
                    }
                }
            } catch (Exception e) {
                _log.Debug("", e);
                return null;
            }

            return null;
        }
        
        /// <summary>
        /// Builds an OleDb connection string for the three supported back ends. Access uses
        /// Filename as the data source and Oracle uses ConnectionString, both with username and
        /// password. SQL Server uses the server and database names with either a SQL login or, when
        /// TrustedConnection is set, Windows integrated security and no credentials. Values go into
        /// the string exactly as given.
        /// </summary>
        public static string GetConnectionString(ConnectionParameters connectionParameters) {
            ArgumentValidator.ValidateNotNull(connectionParameters, "connectionParameters");
            // Rejects a ConnectionType outside the enum's defined values before the switch; the
            // default branch then throws for any defined constant that has no case here.
            ArgumentValidator.ValidateEnumConstant(connectionParameters.ConnectionType, "connectionStringType");

            switch (connectionParameters.ConnectionType) {
                case ConnectionType.Access:
                    return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Persist Security Info=False;Data Source={0};user id={1};password={2}",
                        connectionParameters.Filename, connectionParameters.Username, connectionParameters.Password);
                
                case ConnectionType.Oracle:
                    return string.Format("Provider=OraOLEDB.Oracle;Persist Security Info=False;Data Source={0};user id={1};password={2}",
                        connectionParameters.ConnectionString, connectionParameters.Username, connectionParameters.Password);

                case ConnectionType.SqlServer:
                    if (!connectionParameters.TrustedConnection) {
                        // Placeholders appear out of order in the text: {0} is the server, {1} the
                        // database, {2} the user and {3} the password, matching the order of the
                        // arguments below.
                        return string.Format("Provider=SQLOLEDB.1;Persist Security Info=False;User ID={2};Password={3};Data Source={0};Initial Catalog={1};",
                            connectionParameters.SqlServer, connectionParameters.SqlServerDatabase, connectionParameters.Username, connectionParameters.Password);

                    } else {
                        return string.Format("Provider=SQLOLEDB.1;Integrated Security=SSPI;Data Source={0};Initial Catalog={1};",
                            connectionParameters.SqlServer, connectionParameters.SqlServerDatabase);
                    }                    
                
                default:
                    throw new System.ArgumentException("not supported", "connectionStringType");
            }
        }

        /// <summary>
        /// Mono has no OleDb: there a new OleDbConnection throws NotImplementedException, and its
        /// finalizer throws again and ends the process. So under Mono none is made; the call
        /// fails at once with NotSupportedException, which the callers handle like any open failure.
        /// </summary>
        private static OleDbConnection CreateConnection(string connectionString) {
            if (Type.GetType("Mono.Runtime") != null) {
                throw new NotSupportedException("OleDb is not available under Mono.");
            }
            return new OleDbConnection(connectionString);
        }

        /// <summary>
        /// Maps an open attempt to a result code. An OleDb failure whose message contains "logon
        /// failure" becomes InvalidLogin, and any other failure, including argument validation
        /// inside GetConnectionString, becomes Other. After a successful open, the schema version
        /// is read on a second connection, giving UnsupportedVersion or NoError. Errors are logged,
        /// not thrown.
        /// </summary>
        public static CheckConnectionResult CheckConnection(ConnectionParameters connectionParameters) {            
            DbConnection dbConnection = null;
            try {
                dbConnection = CreateConnection(GetConnectionString(connectionParameters));
                dbConnection.Open();
            } catch (OleDbException e) {
                _log.Error("", e);
                // The text match is case-sensitive and depends on the provider's wording, so a
                // differently worded logon error is reported as Other.
                if (e.Message.IndexOf("logon failure") >= 0) return CheckConnectionResult.InvalidLogin;
                return CheckConnectionResult.Other;
            } catch (Exception e) {
                _log.Error("", e);
                return CheckConnectionResult.Other;
            } finally {
                try {
                    // Closing here releases the test connection before the version check opens its
                    // own. If creation failed, dbConnection is null and the empty catch swallows
                    // the exception that Close raises.
                    dbConnection.Close();
                } catch (Exception) { 
                }
            }

            // A failure while reading the version also ends as UnsupportedVersion, because
            // GetWellViewVersion returns Unsupported on any exception.
            WellViewVersion version = GetWellViewVersion(connectionParameters);
            if (version == WellViewVersion.Unsupported) {
                return CheckConnectionResult.UnsupportedVersion;
            }
            return CheckConnectionResult.NoError;
        }

        /// <summary>
        /// Reads the first column of the first row of WVDBSchemaVersion and looks the text up in
        /// the version map. A missing table, no rows, unknown text or any connection error all
        /// return Unsupported and are logged. Only the null check on the parameters throws, since
        /// it runs before the try.
        /// </summary>
        public static WellViewVersion GetWellViewVersion(ConnectionParameters connectionParameters) {
            ArgumentValidator.ValidateNotNull(connectionParameters, "connectionParameters");

            DbConnection dbConnection = null;
            DbDataReader dbDataReader = null;
            WellViewVersion schemaVersion = WellViewVersion.Unsupported;
            try {
                dbConnection = CreateConnection(GetConnectionString(connectionParameters));
                dbConnection.Open();
                DbCommand dbCommand = dbConnection.CreateCommand();
                dbCommand.CommandText = "select * from WVDBSchemaVersion";
                dbDataReader = dbCommand.ExecuteReader();
                if (dbDataReader.Read()) {
                    // The column is read by position, so its name does not matter; a NULL value
                    // gives DBNull, whose ToString is an empty string, which is not in the map.
                    string s = dbDataReader.GetValue(0).ToString();
                    _log.DebugFormat("WVDBSchemaVersion: [{0}]", s);
                    if(_versions.ContainsKey(s)) schemaVersion = _versions[s];
                }
                _log.DebugFormat("WellViewVersion [{0}]", schemaVersion);
                return schemaVersion;
            } catch (Exception e) {
                _log.Error("", e);
                return schemaVersion;
            } finally {
                try {
                    if (dbDataReader != null) dbDataReader.Close();
                    // The reader is closed before its connection; failures in either Close are
                    // swallowed.
                    dbConnection.Close();
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Reads WellID, WellName and SWN from every row of the Well table into Well objects, with
        /// NULLs turned into empty strings by GetString. A null abort is replaced by a flag that
        /// stays false. Connection and query failures reach the caller after cleanup, since there
        /// is no catch around the query.
        /// </summary>
        public static IList<Well> GetAllWells(ConnectionParameters connectionParameters, BooleanObject abort) {
            if (abort == null) abort = new BooleanObject();
            IList<Well> wells = new List<Well>();
            DbDataReader dbDataReader = null;
            DbConnection dbConnection = null;
            try {
                dbConnection = CreateConnection(GetConnectionString(connectionParameters));
                dbConnection.Open();
                DbCommand dbCommand = dbConnection.CreateCommand();
                dbCommand.CommandText = "select [WellID],[WellName],[SWN] from Well";
                dbDataReader = dbCommand.ExecuteReader();
                int lineCount = 0;
                // Read runs before the abort check, so an abort set mid-loop still advances the
                // reader once, and that row is dropped.
                while(dbDataReader.Read() && !abort.Value) {
                    // A row that fails to convert is logged and skipped, so one bad row does not
                    // lose the rest of the list.
                    try {
                        string wellID = GetString(dbDataReader, dbDataReader.GetOrdinal("WellID"));
                        string wellName = GetString(dbDataReader, dbDataReader.GetOrdinal("WellName"));
                        string swn = GetString(dbDataReader, dbDataReader.GetOrdinal("SWN"));
                        Well well = new Well(wellID, wellName, swn);
                        wells.Add(well);
                    } catch (Exception e) {
                        _log.Error("", e);
                    }
                    ++lineCount;
                }
            } finally {                       
                if(dbDataReader != null)
                    dbDataReader.Close();
                try {
                    dbConnection.Close();
                } catch (Exception) { }
            }            
            return wells;
        }

        /// <summary>
        /// Lists every row of WVProfile, reading each profile's name, description and library field
        /// link. These columns are read with the reader's own GetString rather than the helper
        /// below, so a NULL in any of them throws and ends the call. Errors reach the caller after
        /// cleanup; only close failures are logged.
        /// </summary>
        public static IList<UdlProfile> GetProfiles(ConnectionParameters connectionParameters) {
            IList<UdlProfile> profiles = new List<UdlProfile>();
            DbConnection dbConnection = null;
            DbDataReader dbDataReader = null;
            try {
                // Connects through the UDL file and its password rather than GetConnectionString,
                // so ConnectionType plays no part here.
                dbConnection = CreateConnection(string.Format("UDL={0};password={1}", connectionParameters.UdlFilename, connectionParameters.UdlPassword));
                dbConnection.Open();
                DbCommand dbCommand = dbConnection.CreateCommand();
                dbCommand.CommandText = "select * from WVProfile";
                dbDataReader = dbCommand.ExecuteReader();
                while(dbDataReader.Read()) {
                    profiles.Add(new UdlProfile() {
                        Name = dbDataReader.GetString(dbDataReader.GetOrdinal("ProfileName")),
                        Description = dbDataReader.GetString(dbDataReader.GetOrdinal("ProfileDescription")),
                        LibraryFieldLink = dbDataReader.GetString(dbDataReader.GetOrdinal("ProfileLibFieldLink"))
                    });
                }

            } finally {
                try {
                    if (dbDataReader != null) dbDataReader.Close();
                    if (dbConnection != null) dbConnection.Close();
                } catch (Exception e) {
                    _log.Error("", e);
                }
            }
            return profiles;
        }

        /// <summary>
        /// Returns the column name and display name of each row of the table named by the profile's
        /// LibraryFieldLink, in SECONDARYKEY order. A null profile returns an empty list without
        /// connecting.
        /// </summary>
        public static IList<KeyValuePair<string, string>> GetAttachmentTypeFields(ConnectionParameters connectionParameters, UdlProfile profile) {
            IList<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            if (profile != null) {
                DbConnection dbConnection = null;
                DbDataReader dbDataReader = null;
                try {
                    dbConnection = CreateConnection(string.Format("UDL={0};password={1}", connectionParameters.UdlFilename, connectionParameters.UdlPassword));
                    dbConnection.Open();
                    DbCommand dbCommand = dbConnection.CreateCommand();
                    // The profile's LibraryFieldLink is placed into the query text as the table
                    // name.
                    dbCommand.CommandText = string.Format("select ColumnName, DisplayName, DataType, Length from {0} order by SECONDARYKEY", profile.LibraryFieldLink);
                    dbDataReader = dbCommand.ExecuteReader();
                    while (dbDataReader.Read()) {
                        string dataType = dbDataReader.GetString(dbDataReader.GetOrdinal("DataType"));
                        string columnName = dbDataReader.GetString(dbDataReader.GetOrdinal("ColumnName"));
                        string displayName = dbDataReader.GetString(dbDataReader.GetOrdinal("DisplayName"));
                        _log.DebugFormat("column name={0}, display name={1}",columnName, displayName);
                        // Any row whose DataType is not exactly TEXT ends the whole call with an
                        // exception once the finally block has closed the reader and connection;
                        // fields collected so far are not returned.
                        if (dataType != "TEXT") throw new Exception("invalid data type");
                        fields.Add(new KeyValuePair<string,string>(columnName, displayName));
                    }

                } finally {
                    try {
                        if (dbDataReader != null) dbDataReader.Close();
                        if (dbConnection != null) dbConnection.Close();
                    } catch (Exception e) {
                        _log.Error("", e);
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Reads every AttachmentTypes row from the library database, reached through the UDL named
        /// by LibraryFilename. Each AttachmentType is built from the row's ItemGUID and the values
        /// of the requested columns, in the order of fields. An empty fields list returns an empty
        /// list without connecting.
        /// </summary>
        public static IList<AttachmentType> GetAllAttachmentTypes(ConnectionParameters connectionParameters, IList<string> fields) {
            ArgumentValidator.ValidateNotNull(connectionParameters, "connectionParameters");

            IList<AttachmentType> attachments = new List<AttachmentType>();
            if (fields.Count > 0) {
                DbConnection dbConnection = null;
                DbDataReader dbDataReader = null;
                try {
                    dbConnection = CreateConnection(string.Format("UDL={0};password={1}", connectionParameters.LibraryFilename, connectionParameters.LibraryPassword));
                    dbConnection.Open();
                    DbCommand dbCommand = dbConnection.CreateCommand();
                    dbCommand.CommandText = "SELECT * from AttachmentTypes";
                    dbDataReader = dbCommand.ExecuteReader();
                    while (dbDataReader.Read()) {
                        // The ItemGUID column must hold a GUID for GetGuid. ToString gives the
                        // 36-character hyphenated form.
                        string id = dbDataReader.GetGuid(dbDataReader.GetOrdinal("ItemGUID")).ToString();
                        // One slot per requested field. For example, fields ["Code", "Name"] give
                        // each type a two-element array holding those two columns' values, with a
                        // NULL kept as DBNull.
                        object[] v = new object[fields.Count];
                        for (int i = 0; i < v.Length; ++i) {
                            v[i] = dbDataReader.GetValue(dbDataReader.GetOrdinal(fields[i]));
                        }
                        attachments.Add(new AttachmentType(id, v));
                    }

                } finally {
                    try {
                        if (dbDataReader != null) dbDataReader.Close();
                        if (dbConnection != null) dbConnection.Close();
                    } catch (Exception e) {
                        _log.Error("", e);
                    }
                }
            }
            // Sorts by AttachmentType's own comparison; an empty list is left as it is.
            Algorithms.SortInPlace(attachments);
            return attachments;
        }

        /// <summary>
        /// Reads RecordAttach rows into Attachment objects, either all rows or only those modified
        /// after since. lastDateTime returns the greatest SysModDateTime among the returned rows,
        /// or null when none were read. The RecordAttachFile bytes are not copied into the
        /// Attachment, and TypeValues starts empty.
        /// </summary>
        public static IList<Attachment> GetAttachments(ConnectionParameters connectionParameters, DateTime? since, out DateTime? lastDateTime, BooleanObject abort) {
            if (abort == null) abort = new BooleanObject();
            IList<Attachment> attachments = new List<Attachment>();
            lastDateTime = null;
            DbConnection dbConnection = null;
            DbDataReader dbDataReader = null;
            try {
                dbConnection = CreateConnection(GetConnectionString(connectionParameters));
                dbConnection.Open();
                DbCommand dbCommand = dbConnection.CreateCommand();
                // The OleDb placeholder is positional, so the one parameter added below binds by
                // order, not by its @since name. Because the comparison is strictly greater,
                // passing a previous lastDateTime excludes rows with exactly that time.
                dbCommand.CommandText = since.HasValue ? "select * from RecordAttach where SysModDateTime > ?" : "select * from RecordAttach";
                if(since.HasValue) {
                    dbCommand.Parameters.Add(new OleDbParameter("@since", OleDbType.DBTimeStamp));
                    dbCommand.Parameters[0].Value = since.Value;
                }                
                dbDataReader = dbCommand.ExecuteReader();
                while (dbDataReader.Read() && !abort.Value) {
                    Attachment attachment = new Attachment() { 
                        ID = GetString(dbDataReader, dbDataReader.GetOrdinal("ItemGUID")),
                        WellID = GetString(dbDataReader, dbDataReader.GetOrdinal("WellID")), 
                        Description = GetString(dbDataReader, dbDataReader.GetOrdinal("RecordAttachDescription")),
                        Url = GetString(dbDataReader, dbDataReader.GetOrdinal("RecordAttachURL")),
                        Extension = GetString(dbDataReader, dbDataReader.GetOrdinal("RecordAttachFileName")),
                        TypeValues = new List<object>(),
                        DateTime = GetDateTime(dbDataReader, dbDataReader.GetOrdinal("RecordAttachDate")),
                        SysCreateDateTime = GetDateTime(dbDataReader, dbDataReader.GetOrdinal("SysCreateDateTime")),
                        SysModDateTime = GetDateTime(dbDataReader, dbDataReader.GetOrdinal("SysModDateTime")),
                        ModUser = GetString(dbDataReader, dbDataReader.GetOrdinal("SysModUser")),
                        CreateUser = GetString(dbDataReader, dbDataReader.GetOrdinal("SysCreateUser"))
                    };
                    attachments.Add(attachment);
                    // Example: rows modified at 10:00, 12:00 and 11:00 leave lastDateTime at
                    // 12:00. A NULL modification time becomes DateTime.MinValue through
                    // GetDateTime, so it only sets lastDateTime when it comes first.
                    if(!lastDateTime.HasValue || attachment.SysModDateTime > lastDateTime) lastDateTime = attachment.SysModDateTime;
                }
            } finally {
                if (dbDataReader != null) dbDataReader.Close();
                try {
                    dbConnection.Close();
                } catch (Exception) {
                }
            }

            return attachments;
        }

        /// <summary>
        /// Converts a column value to text with ToString and maps NULL to an empty string, so
        /// callers never receive null or DBNull.
        /// </summary>
        private static string GetString(DbDataReader r, int e) {
            if (!r.IsDBNull(e)) {
                return r.GetValue(e).ToString();
            } else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps NULL to DateTime.MinValue; a non-NULL value that is not a date makes the reader's
        /// GetDateTime throw.
        /// </summary>
        private static DateTime GetDateTime(DbDataReader r, int e) {
            if (!r.IsDBNull(e)) {
                return r.GetDateTime(e);
            } else {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Lists the ItemGUIDs of RecordLog entries that record a DELETE on the RecordAttach table,
        /// optionally only those after since. lastDateTime returns the latest logged
        /// SysModDateTime, or null if no row was read. Rows with an empty or NULL ItemGUID are left
        /// out of the list but still advance lastDateTime.
        /// </summary>
        public static IList<string> GetDeletedAttachments(ConnectionParameters connectionParameters, DateTime? since, out DateTime? lastDateTime, BooleanObject abort) {
            if (abort == null) abort = new BooleanObject();
            if (since.HasValue) {
                _log.DebugFormat("DeletedAttachments since [{0}]", since.ToString());
            }
            IList<string> deletedAttachments = new List<string>();
            lastDateTime = null;
            DbConnection dbConnection = null;
            DbDataReader dbDataReader = null;
            try {
                dbConnection = CreateConnection(GetConnectionString(connectionParameters));
                dbConnection.Open();
                DbCommand dbCommand = dbConnection.CreateCommand();
                dbCommand.CommandText = since.HasValue ? "select ItemGUID, SysModDateTime from RecordLog where TableName = ? and ChangeType = 'DELETE' and SysModDateTime > ? " : "select ItemGUID, SysModDateTime from RecordLog where TableName = ? and ChangeType = 'DELETE'";
                dbCommand.Parameters.Add(new OleDbParameter("@tableName", OleDbType.Char));
                // Parameters bind by position. Index 0 fills TableName = ? and, when present,
                // index 1 fills SysModDateTime > ?, so the Add calls must follow the order of the
                // placeholders.
                dbCommand.Parameters[0].Value = "RecordAttach";
                if (since.HasValue) {
                    dbCommand.Parameters.Add(new OleDbParameter("@since", OleDbType.DBTimeStamp));
                    dbCommand.Parameters[1].Value = since.Value;
                }
                dbDataReader = dbCommand.ExecuteReader();
                while (dbDataReader.Read() && !abort.Value) {
                    // Columns are read by position, 0 for ItemGUID and 1 for SysModDateTime,
                    // matching the select list.
                    string itemGuid = GetString(dbDataReader, 0);
                    if(!StringUtility.IsNullOrEmpty(itemGuid)) deletedAttachments.Add(itemGuid);
                    DateTime t = GetDateTime(dbDataReader, 1);
                    if (!lastDateTime.HasValue || t > lastDateTime) lastDateTime = t;
                }
            } finally {
                if (dbDataReader != null) dbDataReader.Close();
                try {
                    dbConnection.Close();
                } catch (Exception) {
                }
            }
            return deletedAttachments;
        }

        /// <summary>
        /// Returns the RecordAttachFile bytes of the attachment whose ItemGUID equals attachmentID.
        /// When no row matches, ExecuteScalar returns null, so the method returns null. Errors
        /// reach the caller after the connection is closed.
        /// </summary>
        public static byte[] GetAttachmentContent(ConnectionParameters connectionParameters, string attachmentID) {
            byte[] content = null;
            DbConnection dbConnection = null;
            try {
                dbConnection = CreateConnection(GetConnectionString(connectionParameters));
                dbConnection.Open();
                DbCommand dbCommand = dbConnection.CreateCommand();
                dbCommand.CommandText = "select RecordAttachFile from RecordAttach where ItemGUID = ?";
                dbCommand.Parameters.Add(new OleDbParameter("@itemGuid", OleDbType.Char));
                dbCommand.Parameters[0].Value = attachmentID;
                _log.DebugFormat("BEGIN getting attachment [{0}]", attachmentID);
                // The whole file is loaded into memory in one call.
                content = (byte[]) dbCommand.ExecuteScalar();
            } finally {
                try {
                    dbConnection.Close();
                } catch (Exception) { 
                }
            }
            return content;
        }

        /// <summary>
        /// Runs the same query as GetAttachmentContent but only tests whether a matching row
        /// exists, without copying the file into a byte array. A matching row whose file column is
        /// NULL still gives true. Errors reach the caller after the connection is closed.
        /// </summary>
        public static bool CanGetAttachment(ConnectionParameters connectionParameters, string attachmentID) {
            DbConnection dbConnection = null;
            try {
                dbConnection = CreateConnection(GetConnectionString(connectionParameters));
                dbConnection.Open();
                DbCommand dbCommand = dbConnection.CreateCommand();
                dbCommand.CommandText = "select RecordAttachFile from RecordAttach where ItemGUID = ?";
                dbCommand.Parameters.Add(new OleDbParameter("@itemGuid", OleDbType.Char));
                dbCommand.Parameters[0].Value = attachmentID;
                _log.DebugFormat("BEGIN getting attachment [{0}]", attachmentID);
                IDataReader dataReader = dbCommand.ExecuteReader();
                bool hasContent = dataReader.Read();
                dataReader.Close();
                return hasContent;
            } finally {
                try {
                    dbConnection.Close();
                } catch (Exception) {
                }
            }
        }
    }
}
