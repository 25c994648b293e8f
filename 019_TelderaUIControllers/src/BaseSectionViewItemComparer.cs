/*
 * Orders section view items newest first by the date of their data store item. On equal dates, or
 * when reading a date throws (for example, a null data store item), it falls back to the items'
 * own CompareTo.
 */
using System;
using System.Collections.Generic;
using Teldera.UI.Controls.Custom;


namespace Teldera.UI.Controllers
{
    public class BaseSectionViewItemComparer<T> : IComparer<T>
        where T : BaseSectionViewItem
    {
        public BaseSectionViewItemComparer()
        {
        }

        public int Compare(T x, T y)
        {
            int initialComparison;
            try
            {
                initialComparison = -x.DataStoreItem.Date.CompareTo(y.DataStoreItem.Date);
                return initialComparison == 0 ? x.CompareTo(y) : initialComparison;
            }
            catch
            {
                return x.CompareTo(y);
            }
        }
    }
}
