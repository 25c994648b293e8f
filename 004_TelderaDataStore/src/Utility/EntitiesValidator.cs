using System;
using System.Collections.Generic;
using Teldera.Entities;

namespace Teldera.Utility.Entities
{
    /// <summary>
    /// Checks the entities passed to the data store.
    /// </summary>
    public static class EntitiesValidator
    {
        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if an item is null; returns the number of items.
        /// </summary>
        public static int CheckItems(IEnumerable<Item> items)
        {
            return CheckAll(items, "items");
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if a tag is null; returns the number of tags.
        /// </summary>
        public static int CheckTags(IEnumerable<Tag> tags)
        {
            return CheckAll(tags, "tags");
        }

        public static void CheckItem(Item item)
        {
            ArgumentValidator.ValidateNotNull(item, "item");
        }

        public static void CheckTag(Tag tag)
        {
            ArgumentValidator.ValidateNotNull(tag, "tag");
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if a record is null or, when
        /// <paramref name="keyRequired"/>, was never stored.
        /// </summary>
        public static int CheckRecords<T>(IEnumerable<T> records, bool keyRequired) where T : Record
        {
            int count = CheckAll(records, "records");
            foreach (T record in records)
            {
                if (keyRequired && !record.IsPersisted)
                {
                    throw new ArgumentException("The records must have a key.", "records");
                }
            }
            return count;
        }

        private static int CheckAll<T>(IEnumerable<T> entities, string name) where T : class
        {
            int count = 0;
            foreach (T entity in entities)
            {
                if (entity == null)
                {
                    throw new ArgumentException("The collection contains a null value.", name);
                }
                count++;
            }
            return count;
        }
    }
}
