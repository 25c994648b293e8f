using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// Args for the ItemsCreated DAO event.
    /// </summary>
    public class ItemsCreatedEventArgs : ItemsEventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="items">The items created.</param>
        public ItemsCreatedEventArgs(IList<Item> items)
            : base(items)
        {
        }
    }
}
