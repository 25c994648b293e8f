namespace Teldera.DataStore {
	/// <summary>
	/// The type of author generating a change event.
	/// </summary>
	public enum AuthorType : int {
		/// <summary>
		/// A user.
		/// </summary>
		User = 1,

		/// <summary>
		/// Automatic program or process.
		/// </summary>
		Auto,

		/// <summary>
		/// Search operation.
		/// </summary>
		Search,
	}
}
