/*
 * Lets a type hand back a copy of itself as T; Tag builds it with MemberwiseClone.
 */
namespace Teldera.Entities
{
	public interface IShallowCopy<T>
	{
		T GetShallowCopy();
	}
}
