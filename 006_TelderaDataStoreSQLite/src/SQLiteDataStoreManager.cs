using System.Data;
using System.Data.SQLite;
using System.IO;
using Teldera.DataStore.Locking;
using Teldera.SQLite;

namespace Teldera.DataStore.SQLite
{
    /// <summary>
    /// The data store kept in an SQLite database file, with its backups, in a data folder.
    /// </summary>
    public class SQLiteDataStoreManager : DataStoreManager
    {
        public const string DATABASE_FILE_NAME = "Teldera.db";
        public const string BACKUP_FILE_NAME_1 = "Teldera.db.backup1";
        public const string BACKUP_FILE_NAME_2 = "Teldera.db.backup2";

        /// <summary>The period of the backups (1 hour) and the delay of the first one (10 minutes).</summary>
        private const long BACKUP_PERIOD_MS = 60 * 60 * 1000;
        private const long BACKUP_DUE_TIME_MS = 10 * 60 * 1000;

        private readonly SQLiteConnectionManager m_ConnectionManager;
        private readonly SQLiteDBIntegrityChecker m_IntegrityChecker;

        private SQLiteDataStoreManager(LockingManager lockingManager, SQLiteConnectionManager connectionManager,
            SQLiteDBIntegrityChecker integrityChecker)
            : base(lockingManager, new SQLiteItemDAO(connectionManager, lockingManager),
                new CachedRelatedTagDAOs(new SQLiteTagDAO(connectionManager, lockingManager), lockingManager),
                new SQLiteItemTagDAO(connectionManager, lockingManager), new SQLiteUserDataDAO(connectionManager, lockingManager),
                new SQLiteRecordDAO(connectionManager, lockingManager))
        {
            m_ConnectionManager = connectionManager;
            m_IntegrityChecker = integrityChecker;
        }

        /// <summary>
        /// Opens the store of a data folder, creating the folder and the database if they are
        /// missing: checks the database (restoring the last backup if it is damaged), creates the
        /// tables of Schema.sql, applies the schema upgrades and starts the periodic backups.
        /// </summary>
        public static DataStoreManager CreateDataStoreManager(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            string databaseFile = Path.Combine(dataFolder, DATABASE_FILE_NAME);
            string backupFile1 = Path.Combine(dataFolder, BACKUP_FILE_NAME_1);
            string backupFile2 = Path.Combine(dataFolder, BACKUP_FILE_NAME_2);

            LockingManager lockingManager = new LockingManager();
            SQLiteConnectionManager connectionManager = new SQLiteConnectionManager(
                new SQLiteConnectionStringBuilder { DataSource = databaseFile }.ConnectionString);

            // The integrity checker needs a backup to restore from.
            if (!File.Exists(backupFile1) && !File.Exists(backupFile2))
            {
                CreateTables(connectionManager);
                File.Copy(databaseFile, backupFile1);
            }

            SQLiteDBIntegrityChecker integrityChecker = new SQLiteDBIntegrityChecker(databaseFile, backupFile1, backupFile2,
                BACKUP_PERIOD_MS, BACKUP_DUE_TIME_MS, lockingManager, connectionManager);
            integrityChecker.CheckIntegrityAndRestoreDB();
            CreateTables(connectionManager);
            new SQLiteDBSchemaUpgrader(lockingManager, connectionManager).CheckForUpgrade();
            integrityChecker.StartBackupThread();

            return new SQLiteDataStoreManager(lockingManager, connectionManager, integrityChecker);
        }

        private static void CreateTables(SQLiteConnectionManager connectionManager)
        {
            using (Stream schema = typeof(SQLiteDataStoreManager).Assembly.GetManifestResourceStream("Teldera.DataStore.SQLite.Schema.sql"))
            using (StreamReader reader = new StreamReader(schema))
            using (IDbCommand command = connectionManager.GetConnection().CreateCommand())
            {
                command.CommandText = reader.ReadToEnd();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Closes the DAOs, stops the backups and closes the database.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Record.Dispose();
            m_IntegrityChecker.StopBackupThread();
            m_ConnectionManager.Dispose();
        }
    }
}
