using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.UI.Controls.Custom;
using Teldera.Utility;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Hands freshly created view items to the data sources so that they can set their
    /// properties (icon, drag behaviour).
    /// </summary>
    public class RequestViewItemPropertiesEventArgs : EventArgs
    {
        private readonly IList<BaseSectionViewItem> viewItems;
        private readonly ItemType itemType;

        public RequestViewItemPropertiesEventArgs(IList<BaseSectionViewItem> viewItems, ItemType itemType)
        {
            ArgumentValidator.ValidateNotNull(viewItems, "viewItems");
            this.viewItems = viewItems;
            this.itemType = itemType;
        }

        /// <summary>
        /// The view items, all of the kind <see cref="ItemType"/> names.
        /// </summary>
        public IList<BaseSectionViewItem> ViewItems
        {
            get { return this.viewItems; }
        }

        public ItemType ItemType
        {
            get { return this.itemType; }
        }
    }
}
