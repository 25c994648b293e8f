using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Teldera.Entities;

namespace Teldera.DataStore.SQLite
{
    /// <summary>
    /// Maps rows to entities.
    /// </summary>
    internal static class EntityMapper
    {
        /// <summary>
        /// Reads an item from the columns <see cref="SQLiteConstants.COLUMNS_LIST_ITEM_ALL"/>.
        /// </summary>
        public static Item ReadItem(IDataReader reader)
        {
            Item item = Item.CreateItem(GetString(reader, 1), GetString(reader, 3),
                (ItemType)Enum.Parse(typeof(ItemType), reader.GetString(4)), GetString(reader, 2),
                GetString(reader, 5), GetString(reader, 6),
                reader.IsDBNull(7) ? DateTime.MinValue : reader.GetDateTime(7), GetString(reader, 8));
            item.Key = reader.GetInt64(0);
            if (!reader.IsDBNull(9))
            {
                using (Stream stream = new MemoryStream((byte[])reader.GetValue(9)))
                {
                    item.Data = (ISerializable)new BinaryFormatter().Deserialize(stream);
                }
            }
            return item;
        }

        /// <summary>
        /// Reads a tag from the columns Id, Name.
        /// </summary>
        public static Tag ReadTag(IDataReader reader)
        {
            Tag tag = new Tag(GetString(reader, 1));
            tag.Key = reader.GetInt64(0);
            return tag;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if an item was not stored.
        /// </summary>
        public static void EnsureItemsPersisted(IEnumerable<Item> items)
        {
            foreach (Item item in items)
            {
                if (!item.WasPersisted)
                {
                    throw new ArgumentException("The item was not stored: " + item, "items");
                }
            }
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if a tag was not stored.
        /// </summary>
        public static void EnsureTagsPersisted(IEnumerable<Tag> tags)
        {
            foreach (Tag tag in tags)
            {
                if (!tag.WasPersisted)
                {
                    throw new ArgumentException("The tag was not stored: " + tag, "tags");
                }
            }
        }

        private static string GetString(IDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : reader.GetString(index);
        }
    }
}
