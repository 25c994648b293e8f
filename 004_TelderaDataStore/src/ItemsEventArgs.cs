using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// Args for the ItemsEventArgs DAO event.
    /// </summary>
    public class ItemsEventArgs : EventArgs
    {
        private readonly IList<Item> m_Items;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="items">The items created.</param>
        public ItemsEventArgs(IList<Item> items)
        {
            ArgumentValidator.ValidateNotNull(items, "items");
            // The list is kept by reference. The getter copies it on each read, so handlers can
            // reorder or edit their copy. The items themselves stay shared.
            m_Items = items;
        }

        /// <summary>
        /// Gets the items created.
        /// </summary>
        public IList<Item> Items
        {
            get { return new List<Item>(m_Items); }
        }
    }
}
