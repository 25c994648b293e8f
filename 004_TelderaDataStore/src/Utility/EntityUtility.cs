using System.Collections.Generic;
using Teldera.Entities;

namespace Teldera.Utility.Entities
{
    /// <summary>
    /// Helpers on the persistence state of entities.
    /// </summary>
    public static class EntityUtility
    {
        public static void SetPersistenceFlag(BaseEntity entity, bool wasPersisted)
        {
            entity.WasPersisted = wasPersisted;
        }

        public static void SetPersistenceFlag<T>(IEnumerable<T> entities, bool wasPersisted) where T : BaseEntity
        {
            foreach (T entity in entities)
            {
                entity.WasPersisted = wasPersisted;
            }
        }

        /// <summary>
        /// After the entities were read again from the store, keeps the instances callers already
        /// hold: an old entity still stored takes the key of the new one and replaces it in
        /// <paramref name="newEntities"/>; an old entity no longer stored is marked not persisted.
        /// </summary>
        public static void ReplaceNewEntities<T>(IDictionary<string, T> oldEntities, IDictionary<string, T> newEntities) where T : BaseEntity
        {
            foreach (KeyValuePair<string, T> old in oldEntities)
            {
                T stored;
                if (newEntities.TryGetValue(old.Key, out stored))
                {
                    old.Value.Key = stored.Key;
                    old.Value.WasPersisted = true;
                    newEntities[old.Key] = old.Value;
                }
                else
                {
                    old.Value.WasPersisted = false;
                }
            }
        }
    }
}
