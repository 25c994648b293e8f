namespace Teldera.Entities
{
	/// <summary>
	/// Compares every field, including key and persistence state, unlike Equals.
	/// </summary>
	public interface IFieldsEquatable<T> where T : BaseEntity
	{
		/// <summary>
		/// Determines whether all of the entity's properties are equal to this instance's properties.
		/// </summary>
		/// <param name="entity">The entity to compare</param>
		/// <returns>true if all of the entity's properties are equal to this instance's properties, otherwise false</returns>
		bool ArePropertiesEqual(T entity);
	}
}
