namespace Teldera.SQLite {
	
	using System.Data;
	using System.Data.SQLite;
	
	/// <summary>
	/// Classe utilitaire pour accéder aux données SQLITE.
	/// </summary>
	public static class SQLiteUtility {
		
		/// <summary>
		/// Retourne le dernier ID inséré en base de données.
		/// </summary>
		public static long GetLastInsertId(IDbCommand command) {
			// Parameters left from the previous statement are cleared; the id is the last insert
			// on this command's connection.
			command.Parameters.Clear();
			command.CommandText = "select last_insert_rowid()";			
			return System.Convert.ToInt64(command.ExecuteScalar());
		}
	}
}
