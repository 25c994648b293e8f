namespace Teldera.DataStore {
	/// <summary>
	/// Defines an author generating a change event.
	/// </summary>
	/// 
	public enum Author {
		/// <summary>
		/// A plugin.
		/// </summary>
		Plugin,

		/// <summary>
		/// Search system.
		/// </summary>
		Search,
	}
}
