using Teldera.DataStore.Locking;
using Teldera.Utility;

namespace Teldera.SQLite {

    using log4net;
    using System;
    using System.Data;

    /// <summary>
    /// Classe portant les méthode permettant de mettre à jour la base
    /// de données SQLite.
    /// </summary>
    public class SQLiteDBSchemaUpgrader {
        
        private static readonly ILog logger = LogManager.GetLogger(
            typeof(SQLiteDBSchemaUpgrader));
        
        private readonly LockingManager lockingManager;
        private readonly SQLiteConnectionManager connectionManager;
        
        /// <summary>
        /// Tableaux des méthodes de mise à jour.
        /// </summary>
        private readonly UpgradeStep[] dbSchemaUpgrades;

        /// <summary>
        /// Set by the vacuum step, run once the upgrade transaction is committed.
        /// </summary>
        private bool vacuumRequired;
        
        public SQLiteDBSchemaUpgrader(LockingManager lockingManager,
            SQLiteConnectionManager connectionManager) {
            
            ArgumentValidator.ValidateNotNull(lockingManager,
                "lockingManager");
            ArgumentValidator.ValidateNotNull(connectionManager,
                "connectionManager");

            this.lockingManager = lockingManager;
            this.connectionManager = connectionManager;
            // Each step's index is its version: step 0 creates the table, step 1 handles indexes,
            // step 2 vacuums. New steps must be appended, never inserted, or applied versions
            // would shift.
            this.dbSchemaUpgrades = new UpgradeStep[] {

                delegate(IDbCommand command) {
                    // je crée la table appliedschemaupgrade.
                    command.CommandText =
                        "create table if not exists appliedschemaupgrade " +
                        "(" +
                        "	version      int  primary key," +
                        "	isapplied    char(1) not null" +
                        ")";
                    // "if not exists" lets this step succeed on a database that already has the
                    // table.
                    command.ExecuteNonQuery();
                },
                
                new UpgradeStep(CreateIndexes),
                
                delegate(IDbCommand command) {
                    // Je ré-organise la base de données, après la transaction
                    // (SQLite refuse VACUUM dans une transaction).
                    vacuumRequired = true;
                }
            };
        }
        
        /// <summary>
        /// Vérifie si DB a besoin d'une mise à jour et applique
        /// les mises à jour manquantes.
        /// </summary>
        public bool CheckForUpgrade() {
            try {
                IDbConnection connection = connectionManager.GetConnection();
                // All steps and their version rows are committed together at the end; if a step
                // throws, Commit is never reached.
                using (DbTransactionLock transLock =
                    lockingManager.CreateDbTransactionLock(connection)) {
                    using (IDbCommand command = connection.CreateCommand()) {
                        // The command is enlisted in the transaction before any statement runs on
                        // it.
                        transLock.ApplyTransaction(command);
                        // Step 0 creates the version table that is read next.
                        dbSchemaUpgrades[0](command);
                        int nextVersionToApply = GetNextVersionToApply(command);
                        
                        for (int i = 0; i < dbSchemaUpgrades.Length; i++) {
                            // Example: with nextVersionToApply 1, step 0 is skipped and steps 1
                            // and 2 run, recording versions 2 and 3.
                            if (i >= nextVersionToApply) {
                                dbSchemaUpgrades[i](command);
                                nextVersionToApply++;
                                SetVersionFlag(command, nextVersionToApply, true);
                            }
                        }
                    }                    
                    transLock.Commit();
                }
                if (vacuumRequired) {
                    vacuumRequired = false;
                    using (IDbCommand command = connectionManager.GetConnection().CreateCommand()) {
                        command.CommandText = "vacuum";
                        command.ExecuteNonQuery();
                    }
                }
            } catch (Exception e) {
                logger.Error("Failed to upgrade db.", e);
                // Every failure is wrapped, so callers see only SQLiteDBSchemaUpgraderException.
                throw new SQLiteDBSchemaUpgraderException(
                    "Failed to upgrade db.", e);
            }
            
            return false;
        }
        
        /// <summary>
        /// Retourne la prochaine version à appliquer en base de données.
        /// Vérifie d'abord si on a appliqué la 1er version.
        /// </summary>
        private int GetNextVersionToApply(IDbCommand command) {
            // vérification existence version 1.
            command.CommandText = "select count(*) from appliedschemaupgrade";
            // count(*) comes back as a 64-bit integer, hence the cast to long.
            long nbCount = (long) command.ExecuteScalar();
            // On an empty table version 0 is recorded as applied, so max(version) below has a row
            // to return.
            if (nbCount <= 0) {
                // création du 1er upgrade.
                command.CommandText = 
                    "insert into appliedschemaupgrade (version,isapplied) values (0,'Y')";
                command.ExecuteNonQuery();
                SetVersionFlag(command, 0, true);
            }
            
            // On retourne la dernière version appliquée.
            command.CommandText = "select max(version) from appliedschemaupgrade";
            // The highest recorded version is used directly as the index of the first step to run.
            return (int) (long) command.ExecuteScalar();
        }
		
        /// <summary>
        /// Met à jour l'indicateur d'un upgrade.
        /// </summary>
        private void SetVersionFlag(IDbCommand command, 
			int version, bool isApplied) {
            // Parameters are positional, so they are added in placeholder order, which differs
            // between the update and the insert. Updating first means a second call for the same
            // version leaves one row.
            command.CommandText = 
                "update appliedschemaupgrade set isapplied=? where version=?";
            SQLUtility.AddParameter(command, null,
                isApplied ? 'Y' : 'N', DbType.StringFixedLength);
            SQLUtility.AddParameter(command, null, version, DbType.Int32);
            int count = command.ExecuteNonQuery();
            // The command object is reused for later statements, so its parameters are cleared
            // after each one.
            command.Parameters.Clear();
            
            if (count <= 0) {
                command.CommandText = 
                    "insert into appliedschemaupgrade (isapplied,version) values (?,?)";
                SQLUtility.AddParameter(command, null,
                    isApplied ? 'Y' : 'N', DbType.StringFixedLength);
                SQLUtility.AddParameter(command, null, version, DbType.Int32);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Création des indexes de la base de données.
        /// </summary>
        private void CreateIndexes(IDbCommand command) {
			
			// Nom des indexes.
			string[][] indexes = new string[][] {
                
                new string[] {"index_zenluup_status", "zenluup_status"},

                new string[] {"index_color_record_user_id",
                    "color_record"},
                    
				new string[] {"index_technical_data_record_user_id",
					"technical_data_record"},
					
                 new string[] {"index_command_data_record_user_id",
                     "command_data_record"}
			};
			
			// Each drop runs in its own try block: a missing index only logs at debug level and
			// the loop goes on.
			foreach (string[] index in indexes) {
				try {
					command.CommandText = String.Format(
						"drop index {0}", index[0], index[1]);
					command.ExecuteNonQuery();
				} catch(Exception e) {
					logger.Debug(e.Message);
				}
	
				// Also drops numbered variants 1 to 5 of both names, e.g. index_zenluup_status1
				// and zenluup_status1.
				for (int i = 1; i <= 5; i++) {
					try {
						command.CommandText = String.Format(
							"drop index {0}{1}", index[0], i);
						command.ExecuteNonQuery();
					} catch(Exception e) {
						logger.Debug(e.Message);
					}
					
					try {
						command.CommandText = String.Format(
							"drop index {0}{1}", index[1], i);
						command.ExecuteNonQuery();
					} catch(Exception e) {
						logger.Debug(e.Message);
					}				
				}
			}
        }

        /// <summary>
        /// Etape de mise à jour du schéma.
        /// </summary>
        private delegate void UpgradeStep(IDbCommand command);
    }
}
