using Teldera.DataStore.Locking;
using Teldera.Utility;

namespace Teldera.SQLite {
	
	using log4net;
	using System;
	using System.Data;
	using System.IO;
	using System.Threading;

	/// <summary>
	/// Permet d'assurer l'intégrité de la base SQLite.
	/// </summary>
	public class SQLiteDBIntegrityChecker : IDisposable {

		private static readonly ILog logger = LogManager.GetLogger(
			typeof(SQLiteDBIntegrityChecker));

		/// <summary>
		/// Chemin fichier de base de données.
		/// </summary>
		private readonly string dbFilePath;
	
		/// <summary>
		/// Chemin fichier de backup n°1.
		/// </summary>
		private readonly string backupFilePath1;

		/// <summary>
		/// Chemin fichier de backup n°2.
		/// </summary>
		private readonly string backupFilePath2;

		/// <summary>
		/// Périodicité des backups, en ms.
		/// </summary>
		private readonly long backupPeriodMs;

		/// <summary>
		/// Timer de backup de la base de données.
		/// </summary>
		private Timer	 backupTimer = null;
		
		/// <summary>
		/// Délai d'attente avant le premier backup, en ms.
		/// </summary>
		private readonly long backupDueTimeMs;

		/// <summary>
		/// Reference to LockingManager.
		/// </summary>
		private readonly LockingManager lockingManager;
		
		/// <summary>
		/// Gestionnaire de connexion à SQLite.
		/// </summary>
		private readonly SQLiteConnectionManager connectionManager;

		/// <summary>
		/// Flag si DB a déjà été vérifiée depuis le démarrage.
		/// </summary>
		private bool isDbChecked = false;

		/// <summary>
		/// Flag d'arrêt du thread de backup de la DB.
		/// </summary>
		private volatile bool isStopBackupThread = false;

		/// <summary>
		/// Thread de backup de la DB.
		/// </summary>
		private Thread backupThread = null;
		
		/// <summary>
		/// Constructeur.
		/// </summary>
		public SQLiteDBIntegrityChecker(string	 dbFilePath,
			string backupFilePath1, string backupFilePath2,
			long   periodMs, long dueTimeMs,
			LockingManager lockingManager,
            SQLiteConnectionManager connectionManager) {
        
			ArgumentValidator.ValidateNotNullAndEmpty(
				dbFilePath, "dbFilePath");
			ArgumentValidator.ValidateNotNullAndEmpty(
				backupFilePath1, "backupFilePath1");
			ArgumentValidator.ValidateNotNullAndEmpty(
				dbFilePath, "dbFilePath");
			ArgumentValidator.ValidateNotNullAndEmpty(
				backupFilePath2, "backupFilePath2");
			ArgumentValidator.ValidateNotNull(lockingManager, 
				"lockingManager");
			ArgumentValidator.ValidateNotNull(connectionManager, 
				"connectionManager");

			// The period must be strictly greater than 1000 ms.
			if (periodMs <= 1000) {
				throw new ArgumentException(String.Format(
						"Le paramètre backupPeriodMs doit être" +
						" supérieur ou égal à {0}. valeur actuelle ({1})",
						1000, periodMs),
					"backupPeriodMs");
			}
			
			// A due time of 0 makes the first backup run as soon as the thread starts.
			if (dueTimeMs < 0) {
				throw new ArgumentException(
					"Le paramètre backupDueTimeMs doit" +
					" être supérieur ou égal à 0",
					"backupDueTimeMs");
			}
        
			// Au moins un des deux fichiers de backup doit exister.
			if (!File.Exists(backupFilePath2) && 
				!File.Exists(backupFilePath1)) {
				throw new ArgumentException(
					"Les fichiers de backup indiqués n'existent pas.");
			}

			// Affectation des paramètres.
			this.dbFilePath		     = dbFilePath;
			this.connectionManager	 = connectionManager;
			this.lockingManager      = lockingManager;
			this.backupDueTimeMs     = dueTimeMs;
			this.backupPeriodMs		 = periodMs;
			this.backupFilePath2	 = backupFilePath2;
			this.backupFilePath1     = backupFilePath1;
		}

		/// <summary>
		/// Vérifie intégrité de la base de données.
		/// </summary>
		private bool CheckDBIntegrity() {
			logger.Info("Vérification de l'intégrité de la base de données");

			// The check runs on the shared connection, so it reconnects if needed; any failure,
			// including failing to connect, counts as a failed check.
			try {
				IDbConnection connection = connectionManager.GetConnection();
            
				using (IDbCommand command = connection.CreateCommand()) {
					command.CommandText = "PRAGMA integrity_check;";
                
					using (IDataReader reader = command.ExecuteReader()) {
						// l'intégrité de la base de données doit retourner "ok".
						if (reader.Read() && 
							String.Compare("ok", reader.GetString(0), true) == 0 && 
							!reader.Read()) {
							logger.Info(
								"Vérification ok. Intégrité database OK.");
							return true;
						}
					}	
				}			
			} catch (Exception e) {
				logger.Error(
					"Echec vérification de base de données.", e);
			}

			// Errors are logged and reported as false, which leads the caller to restore from
			// backup.
			return false;
		}

		/// <summary>
		/// Restaure la base de données depuis le dernier backup.
		/// </summary>
		public void RestoreDB() {
			// Each backup deletes the other copy, so normally only one file exists here; backup 1
			// is checked first.
			if (File.Exists(backupFilePath1)) {
				RestoreDB(backupFilePath1);
			} else if (File.Exists(backupFilePath2)) {
				RestoreDB(backupFilePath2);
			} else {
				throw new SQLiteDBIntegrityCheckerException(
					"impossible de trouver le fichier de backup.");
			}
		}
	
		/// <summary>
		/// Restaure le backup de la base de données.
		/// </summary>
		/// <param name="backupFilePath">le fichier de backup.</param>
		private void RestoreDB(string backupFilePath) {
			// The connection is closed before the file is replaced; the next GetConnection reopens it.
			connectionManager.Dispose();
			File.Copy(backupFilePath, dbFilePath, true);
		}

		/// <summary>
		/// Indique si la base de données a déjà été vérifiée.
		/// </summary>
		public bool IsDbChecked() {
			// Read under the same kind of lock that CheckIntegrityAndRestoreDB holds while setting
			// the flag.
			using (CreateLock()) {
				return isDbChecked;
			}
		}

		/// <summary>
		/// Crée un verrou simple auprès du gestionnaire de verrous.
		/// </summary>
		private IDisposable CreateLock() {
			// The returned handle releases the lock when disposed, so every caller wraps it in a
			// using block.
			return lockingManager.CreateSimpleLock();
		}

		/// <summary>
		/// Vérifie l'intégrité de la base de données.
		/// et la restaure si nécessaire.
		/// à appeler au démarrage pour s'assurer de l'intégrité des données.
		/// </summary>
		public void CheckIntegrityAndRestoreDB() {
			try {
				// BackupDB takes the same kind of lock, so a periodic copy is kept from running
				// while the file is checked or restored.
				using (CreateLock()) {
					// vérification de l'intégrité de la base de données.
					if (CheckDBIntegrity() == true) { isDbChecked = true; return; }
				
					// restauration de la base de données.
					RestoreDB();
					isDbChecked = true;    
				}
			} catch (SQLiteDBIntegrityCheckerException e) {
				// Errors of this type are rethrown unchanged and any other error is wrapped in it,
				// so callers only need to catch SQLiteDBIntegrityCheckerException.
				logger.Error(e);
				throw;
			} catch (Exception e) {
				logger.Error(e);
				throw new SQLiteDBIntegrityCheckerException(
					"Erreur lors de la vérification de base de données.", e);
			}
		}
	
		/// <summary>
		/// Permet de backuper la base de données.
		/// </summary>
		public void BackupDB() {
			try {
				using (CreateLock()) {
				
					// The two files rotate: the new copy goes to the missing file, or over the
					// older one, and the other file is then deleted. Example: with only backup 1
					// present, the copy is written to backup 2 and backup 1 is removed.
					bool backup1exists = File.Exists(backupFilePath1);
					bool backup2exists = File.Exists(backupFilePath2);

					// backup sur le fichier absent.
					if (backup1exists && !backup2exists) {
						BackupDB(backupFilePath2, backupFilePath1);
					} else if (!backup1exists && backup2exists) {
						BackupDB(backupFilePath1, backupFilePath2);
					// backup sur le fichier le plus ancien. 
					} else if (backup1exists && backup2exists) {
						// When both files exist, creation times decide; on equal times backup 2 is
						// overwritten and backup 1 deleted.
						if (File.GetCreationTime(backupFilePath1)
							.CompareTo(File.GetCreationTime(backupFilePath2)) >= 0) {
							BackupDB(backupFilePath2, backupFilePath1);
						} else {
							BackupDB(backupFilePath1, backupFilePath2);
						}
					} else {
						throw new SQLiteDBIntegrityCheckerException(
							"Les fichiers de backup indiqués n'existent pas.");
					}
				}
			} catch (SQLiteDBIntegrityCheckerException e) {
				logger.Error(e);
				throw;
			} catch (Exception e) {
				logger.Error(e);
				throw new SQLiteDBIntegrityCheckerException(
					"Erreur lors du backup de la base de données.", e);
			}
		}

		/// <summary>
		/// Backup la base de données.
		/// </summary>
		private void BackupDB(string toSavePath, string toDeletePath) {
			logger.Info(String.Format(
				"Backup de la base de données {0}->{1}",
				dbFilePath, toSavePath));
			// The copy finishes before the previous backup is deleted, so a failed copy still
			// leaves the older file in place.
			File.Copy(dbFilePath, toSavePath, true);
			logger.Info(String.Format(
				"Fin du backup de la base de données {0}->{1}",
				dbFilePath, toSavePath));
			
			// A null path skips the deletion; every call shown passes a path.
			if (toDeletePath != null) {
				File.Delete(toDeletePath);
				logger.Info(String.Format(
					"Suppression du backup de la base {0}",
					toDeletePath));
			}
		}

		/// <summary>
		/// Démarre le thread de backup de la base de données.
		/// </summary>
		public void StartBackupThread() {
			isStopBackupThread = false;

			this.backupThread = 
				new Thread(new ThreadStart(delegate {
				  
					// The due time is waited once, before the first backup; later backups follow
					// every period.
					SleepMs(backupDueTimeMs);
					
					// The stop flag is checked only between iterations, so a backup already
					// running completes first.
					while (!isStopBackupThread) {
						try {
							BackupDB();
						} catch (SQLiteDBIntegrityCheckerException) {
							// Déjà journalisé par BackupDB ; nouvel essai à la période suivante.
						}
						SleepMs(backupPeriodMs);
					}
				}));
			
			this.backupThread.Start();
		}
		
		/// <summary>
		/// Stoppe le thread de backup de la base de données.
		/// </summary>
		public void StopBackupThread() {
			// The flag is set before interrupting, so when the interrupted sleep returns the loop
			// sees it and ends.
			isStopBackupThread = true;

			try {
				this.backupThread.Interrupt();
			} catch {}
		}

		/// <summary>
		/// Met le thrad en attente d'un certain nombre de ms.
		/// </summary>
		/// <param name="ms">le nombre de ms.</param>
		private void SleepMs(long ms) {
			try {
				// Any exception, including the interrupt sent by StopBackupThread, ends the wait
				// early without propagating.
				Thread.Sleep((int) ms);
			} catch {}
		}

		/// <summary>
		/// Disposing stops only the backup thread; the connection manager is left to its owner.
		/// </summary>
		void IDisposable.Dispose() {
			StopBackupThread();
		}
	}
}
