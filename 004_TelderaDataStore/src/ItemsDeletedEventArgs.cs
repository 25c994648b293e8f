using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// Args for the ItemsDeleted DAO event.
    /// </summary>
    public class ItemsDeletedEventArgs : ItemsEventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="items">The items deleted.</param>
        public ItemsDeletedEventArgs(IList<Item> items)
            : base(items)
        {
        }
    }
}
