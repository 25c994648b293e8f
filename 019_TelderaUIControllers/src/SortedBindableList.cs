/*
 * Keeps items in sort order on every insert and reports each change to bound views through
 * ListChanged, as IBindingList requires. Add finds the slot by binary search with the comparer,
 * while Remove, IndexOf and Contains match items by equality through the inner List. Index setters
 * and Insert throw, because they would break the order. SuspendEvents and ResumeEvents share a
 * counter and a flag: changes made between them raise nothing on their own, and the outermost
 * resume raises a single Reset if anything changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// A list kept in sort order (the comparer's, or the items' own), that tells the list view it
    /// is bound to about its changes (as an <see cref="IBindingList"/>). While events are
    /// suspended, changes are collected and one reset is raised when they resume.
    /// </summary>
    public class SortedBindableList<T> : IList<T>, IBindingList
    {
        /// <summary>
        /// Backing store; its order is the sort order, which only Add maintains by placing each
        /// item.
        /// </summary>
        private readonly List<T> items = new List<T>();
        private readonly IComparer<T> comparer;
        /// <summary>
        /// Nesting depth of SuspendEvents calls; events flow only while it is zero.
        /// </summary>
        private int suspendCount;
        /// <summary>
        /// Set when a change is swallowed during suspension and cleared when the Reset is raised.
        /// </summary>
        private bool changedWhileSuspended;

        public SortedBindableList()
            : this(Comparer<T>.Default)
        {
        }

        public SortedBindableList(IComparer<T> comparer)
        {
            // A null comparer falls back to the default one, so the field is never null.
            this.comparer = comparer ?? Comparer<T>.Default;
        }

        /// <summary>
        /// Raised after each change, or once after events resume.
        /// </summary>
        public event ListChangedEventHandler ListChanged;

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { throw new NotSupportedException("The list keeps its own order: use Add and Remove."); }
        }

        /// <summary>
        /// Adds the item at its place in the sort order, after the items equal to it.
        /// </summary>
        public void Add(T item)
        {
            int index = items.Count;
            int low = 0;
            int high = items.Count;
            // Upper-bound binary search: low ends at the first item greater than the new one. For
            // [1, 3, 3, 5] adding 3, middle 2 holds 3, so low becomes 3; middle 3 holds 5, so high
            // becomes 3; the item goes in at 3, after both 3s, keeping equal items in insertion
            // order.
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (comparer.Compare(items[middle], item) <= 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            index = low;
            items.Insert(index, item);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        public bool Remove(T item)
        {
            // Lookup uses equality, not the comparer, so an item that merely compares equal to
            // another is not found; the first equal item is the one removed.
            int index = items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        public void Clear()
        {
            items.Clear();
            // Clear reports one Reset with index -1 rather than one deletion per item.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException("The list keeps its own order: use Add.");
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        /// <summary>
        /// Holds the change events back until the matching <see cref="ResumeEvents"/>.
        /// </summary>
        public void SuspendEvents()
        {
            // Calls nest: two suspends need two resumes before events flow again.
            suspendCount++;
        }

        /// <summary>
        /// Lets change events through again; one reset tells of the changes made meanwhile.
        /// </summary>
        public void ResumeEvents()
        {
            // A resume with the counter already at zero does nothing. After suspend, suspend, add,
            // resume, the counter is 1 and nothing is raised; the second resume brings it to 0 and
            // raises one Reset because the add set the flag.
            if (suspendCount > 0 && --suspendCount == 0 && changedWhileSuspended)
            {
                changedWhileSuspended = false;
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        #region IBindingList: change notification only; the list sorts itself

        /// <summary>
        /// Bound views may remove items but not add or edit them; sorting and searching are
        /// reported unsupported because the list orders itself.
        /// </summary>
        bool IBindingList.AllowEdit { get { return false; } }
        bool IBindingList.AllowNew { get { return false; } }
        bool IBindingList.AllowRemove { get { return true; } }
        bool IBindingList.SupportsChangeNotification { get { return true; } }
        bool IBindingList.SupportsSearching { get { return false; } }
        bool IBindingList.SupportsSorting { get { return false; } }
        bool IBindingList.IsSorted { get { return false; } }
        ListSortDirection IBindingList.SortDirection { get { return ListSortDirection.Ascending; } }
        PropertyDescriptor IBindingList.SortProperty { get { return null; } }
        object IBindingList.AddNew() { throw new NotSupportedException(); }
        /// <summary>
        /// Index hints are ignored rather than rejected.
        /// </summary>
        void IBindingList.AddIndex(PropertyDescriptor property) { }
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
        int IBindingList.Find(PropertyDescriptor property, object key) { throw new NotSupportedException(); }
        void IBindingList.RemoveIndex(PropertyDescriptor property) { }
        void IBindingList.RemoveSort() { throw new NotSupportedException(); }

        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        object IList.this[int index]
        {
            get { return items[index]; }
            set { throw new NotSupportedException("The list keeps its own order: use Add and Remove."); }
        }
        /// <summary>
        /// The cast throws if value is not a T; the returned index is that of the first equal item.
        /// </summary>
        int IList.Add(object value) { Add((T)value); return IndexOf((T)value); }
        /// <summary>
        /// Values that are not T are reported absent instead of failing the cast.
        /// </summary>
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) { Remove((T)value); } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return ((ICollection)items).SyncRoot; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }

        #endregion

        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            // While suspended, the specific event is dropped, not queued; only the flag records
            // that views need a full Reset.
            if (suspendCount > 0)
            {
                changedWhileSuspended = true;
                return;
            }

            if (ListChanged != null)
            {
                ListChanged(this, e);
            }
        }
    }
}
