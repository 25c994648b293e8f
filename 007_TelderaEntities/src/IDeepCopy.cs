/*
 * Lets a type hand back a copy of itself as T; Tag builds it with a serialization round trip.
 */
namespace Teldera.Entities
{
	public interface IDeepCopy<T>
	{
		T GetDeepCopy();
	}
}
