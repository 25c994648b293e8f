/*
 * Pairs a RoughneckItem with the image shown beside it. The constructor and both setters reject
 * null for either value. Pairs are ordered by the wrapped item's Id, not by its display text.
 */
using System;
using Teldera.Plugin.DataSource.Roughneck.Data;
using System.Drawing;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Roughneck.UI
{
    public class RoughneckViewItem: IComparable<RoughneckViewItem>
    {
        private RoughneckItem item;
        private Image icon;

        public RoughneckViewItem(RoughneckItem item, Image icon)
        {
            ArgumentValidator.ValidateNotNull(item, StringLibrary.Parameter_item);
            ArgumentValidator.ValidateNotNull(icon, StringLibrary.Parameter_icon);
            this.item = item;
            this.icon = icon;
        }

        public RoughneckItem Item
        {
            set 
            {
                ArgumentValidator.ValidateNotNull(value, StringLibrary.Parameter_Value);
                item = value;
            }
            get { return item; }
        }

        public Image Icon
        {
            set
            {
                ArgumentValidator.ValidateNotNull(value, StringLibrary.Parameter_icon);
                icon = value;
            }
            get { return icon; }
        }

        public int CompareTo(RoughneckViewItem item)
        {
            ArgumentValidator.ValidateNotNull(item, StringLibrary.Parameter_item);

            // Compares this instance's item field with the other instance's Item property, so a
            // sorted list of view items follows the items' Id order.
            return this.item.Id.CompareTo(item.Item.Id);
        }
    }
}
