/*
 * Carries two item-to-tag-list maps describing item tag attachments before and after a change, and
 * both are required to be non-null. Unlike the item event args, the maps are stored and returned
 * as given, not copied, so any later change to them shows through OldItemTags and NewItemTags.
 */
using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// Args for the ItemTagAttachmentsCreated DAO event.
    /// </summary>
    public class ItemTagAttachmentsChangedEventArgs : EventArgs
    {
        private readonly IDictionary<Item, IList<Tag>> m_OldItemTags;
        private readonly IDictionary<Item, IList<Tag>> m_NewItemTags;

        public ItemTagAttachmentsChangedEventArgs(
            IDictionary<Item, IList<Tag>> oldItemTags, IDictionary<Item, IList<Tag>> newItemTags)
        {
            ArgumentValidator.ValidateNotNull(oldItemTags, "oldItemTags");
            ArgumentValidator.ValidateNotNull(newItemTags, "newItemTags");
            m_OldItemTags = oldItemTags;
            m_NewItemTags = newItemTags;
        }

        public IDictionary<Item, IList<Tag>> OldItemTags
        {
            get { return m_OldItemTags; }
        }

        public IDictionary<Item, IList<Tag>> NewItemTags
        {
            get { return m_NewItemTags; }
        }
    }
}
