namespace Teldera.Utility {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a collection that can be extended with notification for when the collection is invalidated.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public class ObservableCollection<T> : ICollection<T>, IBulkCollection<T>
    {
        /// <summary>
        /// Wrapped store that every read and write passes through. It is never null because the
        /// constructor and the Collection setter both validate it.
        /// </summary>
        private ICollection<T> _collection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableCollection&lt;T&gt;"/> class that is empty and uses the
        /// default equality comparer for the item type.
        /// </summary>
        public ObservableCollection()
            : this(new LinkedList<T>())
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableCollection&lt;T&gt;"/> class.
        /// </summary>
        public ObservableCollection(ICollection<T> collection)
        {
            ArgumentValidator.ValidateNotNull(collection, "collection");

            _collection = collection;
        }

        /// <summary>
        /// Gets or sets the collection.
        /// </summary>
        public ICollection<T> Collection
        {
            get
            {
                return _collection;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "value");

                // Wrapping this instance in itself would make every call recurse into itself, so
                // it is rejected.
                if (object.ReferenceEquals(value, this))
                {
                    throw new ArgumentException("The collection is not compatible with the KeyedCollection.");
                }

                _collection = value;
                // Replacing the store raises one CollectionReset event and no per-item events, so
                // listeners should re-read all contents.
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.CollectionReset));
            }
        }

        /// <summary>
        /// Occurs when the collection has changed.
        /// </summary>
        public event EventHandler<CollectionChangedEventArgs<T>> CollectionChanged;

        /// <summary>
        /// Raises the <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="CollectionChangedEventArgs&lt;T&gt;"/> instance containing the event data.</param>
        protected virtual void OnCollectionChanged(CollectionChangedEventArgs<T> e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");

            // With no subscribers, raising the event does nothing.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, e);
            }
        }

        /// <summary>
        /// Adds the specified items to this instance.
        /// </summary>
        /// <param name="items">The items.</param>
        public void Add(IEnumerable<T> items)
        {
            ArgumentValidator.ValidateNotNull(items, "items");

            foreach (T item in items)
            {
                _collection.Add(item);
            }

            // The event is raised once, after all items have been added, and it carries the
            // sequence the caller passed in. If the store throws partway through, the items
            // already added stay and no event is raised.
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.ItemsAdded, items));
        }

        /// <summary>
        /// Removes the specified items from this instance.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns>true if the items removed.</returns>
        public bool Remove(IEnumerable<T> items)
        {
            ArgumentValidator.ValidateNotNull(items, "items");

            // Only items the store actually removed are collected, so the event lists exactly
            // those. For example, removing {a, b, x} when x is absent reports {a, b}.
            ICollection<T> list = new LinkedList<T>();
            foreach (T item in items)
            {
                if (_collection.Remove(item))
                {
                    list.Add(item);
                }
            }

            // No event is raised when nothing was removed. The method returns true if at least one
            // item was removed.
            if (list.Count > 0)
            {
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.ItemsRemoved, list));
            }

            return list.Count > 0;
        }

        #region ICollection<T> Members

        /// <summary>
        /// Adds an item to the end of this instance.
        /// </summary>
        /// <param name="item">The value to add.</param>
        public void Add(T item)
        {
            _collection.Add(item);
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.ItemsAdded, item));
        }

        /// <summary>
        /// Removes all items from this instance.
        /// </summary>
        public void Clear()
        {
            // The cleared event carries no items, so listeners cannot tell from it what was
            // removed.
            _collection.Clear();
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.CollectionCleared));
        }

        /// <summary>
        /// Gets a value indicating whether this instance contains a key.
        /// </summary>
        /// <param name="item">The item to contain.</param>
        /// <returns>
        /// 	<c>true</c> if this instance contains the item; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(T item)
        {
            return _collection.Contains(item);
        }

        /// <summary>Copies the elements of this instance to an <see cref="Array"/>, starting at a particular <see cref="Array"/> index.</summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from this instance. The <see cref="Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Count of items contained in this instance.
        /// </summary>
        public int Count
        {
            get
            {
                return _collection.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _collection.IsReadOnly;
            }
        }

        /// <summary>
        /// Removes the specified item from this instance.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>true if the item was removed.</returns>
        public bool Remove(T item)
        {
            // The event is raised only when the store reports an actual removal.
            bool b = _collection.Remove(item);
            if (b)
            {
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.ItemsRemoved, item));
            }

            return b;
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="T:System.Collections.Generic.IEnumerable`1"/> .
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_collection).GetEnumerator();
        }

        #endregion
        
    }
}
