using Teldera.Utility;

namespace Teldera.SQLite {
	
	using log4net;
	using System;
	using System.Data;
	using System.Data.SQLite;
	
	/// <summary>
	/// Gestionnaire de connexion à une base de données SQLITE.
	/// Maintient en permanence une connexion à la base de données.
	/// Tente de reconnecter en cas de connexion coupée.
	/// </summary>
	public class SQLiteConnectionManager : IDisposable {

		private static readonly ILog logger = LogManager.GetLogger(
			typeof(SQLiteConnectionManager));
		
		/// <summary>
		/// La chaîne de connexion SQLITE.
		/// </summary>
        private readonly string connectionString;
		
		/// <summary>
		/// Instance de la connexion à la base de données.
		/// </summary>
		private IDbConnection connection = null;
		
		/// <summary>
		/// Constructeur.
		/// </summary>
		/// <param name="connectionString"></param>
        public SQLiteConnectionManager(string connectionString) {
            ArgumentValidator.ValidateNotNullAndEmpty(
                connectionString, "connectionString");

            this.connectionString = connectionString;
		}

		/// <summary>
		/// Retourne la connexion à la base de données.
		/// Si la connexion est coupée, tente de la rétablir.
		/// </summary>
        public IDbConnection GetConnection() {
			// Only a missing, closed or broken connection is rebuilt; any other state, such as
			// Open or Executing, is returned as is.
			if (connection == null || 
                connection.State.Equals(ConnectionState.Closed) || 
                connection.State.Equals(ConnectionState.Broken)) {

				// The old instance is disposed before a new one is created, so at most one
				// connection is held at a time.
				try {
					// FERMETURE DE LA CONNEXION
                    CloseConnection();
 
					// RE-CONNECTION
                    connection = new SQLiteConnection(connectionString);
					connection.Open();
					
					// RETURN CONNECTION
					return connection;
				
				} catch (Exception e) {
					logger.Error("Echec connexion DB SQLite.", e);
					// On failure the half-opened connection is dropped, so the next call starts
					// again from scratch.
					CloseConnection();
                    throw new SQLiteConnectionException(
                        "Echec connexion DB SQLite.", e);
				}
			} else {
				return connection;
			}
		}

		/// <summary>
		/// Ferme la connexion à la base de données.
		/// </summary>
		private void CloseConnection() {
			// Resetting the field to null is what makes the next GetConnection reconnect, and it
			// makes repeated calls do nothing.
			if (connection != null) {
				connection.Dispose();
				connection = null;
				logger.Debug("Connexion SQLITE fermée.");
			}
		}

		public void Dispose() {
            CloseConnection();
		}
	}
}
