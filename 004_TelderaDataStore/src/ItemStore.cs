using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Search;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// Data store for Item entities. Manages the serialization
    /// of the entities to persistence.
    /// </summary>
    public class ItemStore : IDisposable
    {
        /// <summary>
        /// Thin wrapper: every call and event goes straight to this DAO.
        /// </summary>
        private readonly IItemDAO m_ItemDAO;

        /// <summary>
        /// Comstructor.
        /// </summary>
        /// <param name="itemDAO">An <see cref="IItemDAO"/>.</param>
        public ItemStore(IItemDAO itemDAO)
        {
            ArgumentValidator.ValidateNotNull(itemDAO, "itemDAO");
            m_ItemDAO = itemDAO;
        }

        /// <summary>
        /// Subscriptions are registered on the DAO itself. Removing a handler needs the same
        /// delegate instance that was added.
        /// </summary>
        public event EventHandler<ItemsCreatedEventArgs> ItemsCreated
        {
            add { m_ItemDAO.ItemsCreated += value; }
            remove { m_ItemDAO.ItemsCreated -= value; }
        }

        public event EventHandler<ItemsUpdatedEventArgs> ItemsUpdated
        {
            add { m_ItemDAO.ItemsUpdated += value; }
            remove { m_ItemDAO.ItemsUpdated -= value; }
        }

        public event EventHandler<ItemsDeletedEventArgs> ItemsDeleted
        {
            add { m_ItemDAO.ItemsDeleted += value; }
            remove { m_ItemDAO.ItemsDeleted -= value; }
        }

        public void CreateItem(Item item)
        {
            // false means create only. The create-or-update methods below pass true instead.
            m_ItemDAO.CreateItems(new Item[] { item }, false);
        }

        public void CreateItems(IEnumerable<Item> items)
        {
            m_ItemDAO.CreateItems(items, false);
        }

        /// <summary>
        /// Creates the item in case it does not exist or updates it the other way
        /// </summary>
        public void CreateOrUpdateItem(Item item)
        {
            m_ItemDAO.CreateItems(new[] { item }, true);
        }

        public void CreateOrUpdateItems(IEnumerable<Item> items)
        {
            m_ItemDAO.CreateItems(items, true);
        }

        public Item GetItem(string source, ItemType type, string id)
        {
            // Unlike GetItems, source and id must be non-null and non-empty here; only type is
            // always given.
            ArgumentValidator.ValidateNotNullAndEmpty(source, "source");
            ArgumentValidator.ValidateNotNullAndEmpty(id, "id");

            IList<Item> items = GetItems(source, type, id);
            // Returns the first match or null when none. Since id need not be unique, further
            // matches are ignored.
            return items.Count < 1 ? null : items[0];
        }

        /// <summary>
        /// Given a source, type and Id, retrieves all matching items.
        /// </summary>
        /// <param name="source">Source of the item.</param>
        /// <param name="type">Type of the item.</param>
        /// <param name="id">Id of the item. Needs not to be native unique. For example, for a file item, it can be a path.</param>
        /// <returns>A list of items.</returns>
        public IList<Item> GetItems(string source, ItemType? type, string id)
        {
            // No search option is passed; the DAO receives null.
            return m_ItemDAO.GetItems(CreateQuery(source, type, id),null);
        }

        /// <summary>
        /// Given a query and the option
        /// </summary>
        /// <param name="source">Source of the item.</param>
        /// <param name="type">Type of the item.</param>
        /// <param name="id">Id of the item. Needs not to be native unique. For example, for a file item, it can be a path.</param>
        /// <param name="option">Option for the search results.</param>
        /// <returns>A list of items.</returns>
        public IList<Item> GetItems(string source, ItemType? type, string id, SearchOption option)
        {
            return m_ItemDAO.GetItems(CreateQuery(source, type, id), option);
        }

        /// <summary>
        /// Retrieves the item count matching with the supplied parameters.
        /// </summary>
        /// <param name="source">Source of the item.</param>
        /// <param name="type">Type of the item.</param>
        /// <param name="id">Id of the item. Needs not to be native unique. For example, for a file item, it can be a path.</param>
        public long CountItems(string source, ItemType? type, string id)
        {
            return m_ItemDAO.CountItems(CreateQuery(source, type, id));
        }

        /// <summary>
        /// Given a search query, retrieves all matching items.
        /// </summary>
        /// <param name="query">Search query for which items to retrieve.</param>
        /// <returns>A list of items.</returns>
        public IList<Item> GetItems(ISearchQuery query)
        {
            return GetItems(query, null);
        }

        /// <summary>
        /// Given a query and the option
        /// </summary>
        /// <param name="query">Search query for which items to retrieve.</param>
        /// <param name="option">Option for the search results.</param>
        /// <returns>A list of items.</returns>
        public IList<Item> GetItems(ISearchQuery query, SearchOption option)
        {
            return m_ItemDAO.GetItems(query, option);
        }

        /// <summary>
        /// Retrieves the item count matching with the supplied parameters.
        /// </summary>
        /// <param name="query">Search query for which items to retrieve.</param>
        public long CountItems(ISearchQuery query)
        {
            return m_ItemDAO.CountItems(query);
        }

        public void UpdateItem(Item item)
        {
            // No old item is known, so the DAO receives an empty old list, not null.
            UpdateItem(null, item);
        }

        public void UpdateItem(Item oldItem, Item newItem)
        {
            // The old list holds zero or one item and the new list always one, so the two may
            // differ in length.
            m_ItemDAO.UpdateItems(
                (oldItem == null) ? new Item[0] : new Item[] { oldItem },
                new Item[] { newItem });
        }

        public void UpdateItems(IEnumerable<Item> items)
        {
            // The old list is empty, as in UpdateItem(Item).
            m_ItemDAO.UpdateItems(new List<Item>(), items);
        }

        public void UpdateItems(IEnumerable<Item> oldItems, IEnumerable<Item> newItems)
        {
            m_ItemDAO.UpdateItems(oldItems, newItems);
        }

        public void DeleteItem(Item item)
        {
            m_ItemDAO.DeleteItems(new Item[] { item });
        }

        public void DeleteItems(IEnumerable<Item> items)
        {
            m_ItemDAO.DeleteItems(items);
        }

        #region IDisposable Members

        public void Dispose()
        {
            m_ItemDAO.Dispose();
        }

        #endregion

        /// <summary>
        /// Builds an equality filter from each non-null argument and ANDs them. All three null
        /// gives a null query, which is passed to the DAO as is. A single criterion is returned
        /// alone, not wrapped. Example: source "A", type null, id "x" gives And(Source = "A", Id =
        /// "x").
        /// </summary>
        private ISearchQuery CreateQuery(string source, ItemType? type, string id)
        {
            if (source == null && type == null && id == null)
            {
                return null;
            }

            IList<ISearchQuery> queries = new List<ISearchQuery>();

            if (source != null)
            {
                queries.Add(new SimpleSearchQuery(ItemProperty.Source, ComparisonType.Equal, source));
            }

            if (type != null)
            {
                // The type is matched by its enum name as a string, so renaming an enum member
                // changes what matches.
                queries.Add(new SimpleSearchQuery(ItemProperty.ItemType, ComparisonType.Equal, type.Value.ToString()));
            }

            if (id != null)
            {
                queries.Add(new SimpleSearchQuery(ItemProperty.Id, ComparisonType.Equal, id));
            }

            if (queries.Count == 1)
            {
                return queries[0];
            }

            return new CompositeSearchQuery(CompositionType.And, queries);
        }
    }
}
