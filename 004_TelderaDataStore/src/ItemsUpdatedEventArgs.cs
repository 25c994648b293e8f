using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// Args for the ItemsUpdated DAO event.
    /// </summary>
    public class ItemsUpdatedEventArgs : EventArgs
    {
        /// <summary>
        /// Both lists are required and kept by reference. Each getter returns a fresh copy. Nothing
        /// here requires old and new to have equal length; ItemStore.UpdateItem may pass an empty
        /// old list.
        /// </summary>
        private readonly IList<Item> m_OldItems;
        private readonly IList<Item> m_NewItems;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="oldItems">Old items.</param>
        /// <param name="newItems">New items.</param>
        public ItemsUpdatedEventArgs(IList<Item> oldItems, IList<Item> newItems)
        {
            ArgumentValidator.ValidateNotNull(oldItems, "oldItems");
            ArgumentValidator.ValidateNotNull(newItems, "newItems");
            m_OldItems = oldItems;
            m_NewItems = newItems;
        }

        /// <summary>
        /// Gets old items.
        /// </summary>
        public IList<Item> OldItems
        {
            get { return new List<Item>(m_OldItems); }
        }

        /// <summary>
        /// Gets new items.
        /// </summary>
        public IList<Item> NewItems
        {
            get { return new List<Item>(m_NewItems); }
        }
    }
}
