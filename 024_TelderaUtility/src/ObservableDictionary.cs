namespace Teldera.Utility
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Provides a collection that can be extended with notification for when the collection is invalidated.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys.</typeparam>
    /// <typeparam name="TValue">The type of the values.</typeparam>

    public class ObservableDictionary<TKey, TValue> : ObservableCollection<KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>, IBulkDictionary<TKey, TValue>
    {
        /// <summary>
        /// Typed reference to the same dictionary held by the base class. Both references must
        /// point to the same object, which is why the Collection setter updates both.
        /// </summary>
        private IDictionary<TKey, TValue> _collection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableDictionary&lt;TKey, TValue&gt;"/> class that is empty and uses the
        /// default equality comparer for the key type.
        /// </summary>
        public ObservableDictionary()
            : this(new Dictionary<TKey, TValue>())
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableDictionary&lt;TKey, TValue&gt;"/> class.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
            ArgumentValidator.ValidateNotNull(dictionary, "dictionary");
            _collection = dictionary;
        }

        /// <summary>
        /// Gets or sets the collection.
        /// </summary>
        public new IDictionary<TKey, TValue> Collection
        {
            get
            {
                return _collection;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "value");

                // The typed field is set before the base setter raises CollectionReset, so
                // listeners reading Collection during that event see the new dictionary.
                _collection = value;
                base.Collection = value;
            }
        }

        /// <summary>
        /// Adds the specified keys.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <param name="values">The values.</param>
        public void Add(IEnumerable<TKey> keys, IEnumerable<TValue> values)
        {
            ArgumentValidator.ValidateNotNull(keys, "keys");
            ArgumentValidator.ValidateNotNull(values, "values");

            ICollection<KeyValuePair<TKey, TValue>> keyValuePairs = new LinkedList<KeyValuePair<TKey, TValue>>();
            IEnumerator<TKey> keysIter = keys.GetEnumerator();
            IEnumerator<TValue> valuesIter = values.GetEnumerator();

            // Keys and values are paired by position, and pairing stops at the shorter sequence.
            // For example, 3 keys and 2 values add only the first 2 pairs, and extra values are
            // ignored.
            while (keysIter.MoveNext() && valuesIter.MoveNext())
            {
                // Add throws on a duplicate key. Pairs added before the duplicate stay, and no
                // event is raised.
                _collection.Add(keysIter.Current, valuesIter.Current);
                keyValuePairs.Add(new KeyValuePair<TKey, TValue>(keysIter.Current, valuesIter.Current));
            }

            // One ItemsAdded event is raised even if no pairs were added.
            OnCollectionChanged(new CollectionChangedEventArgs<KeyValuePair<TKey, TValue>>(CollectionChangeType.ItemsAdded, keyValuePairs));
        }

        /// <summary>
        /// Sets the values for the specified keys.
        /// </summary>
        public IEnumerable<TValue> this[IEnumerable<TKey> keys]
        {
            set
            {
                ArgumentValidator.ValidateNotNull(keys, "keys");
                ArgumentValidator.ValidateNotNull(value, "value");

                ICollection<KeyValuePair<TKey, TValue>> keyValuePairs = new LinkedList<KeyValuePair<TKey, TValue>>();
                IEnumerator<TKey> keysIter = keys.GetEnumerator();
                IEnumerator<TValue> valuesIter = value.GetEnumerator();

                // Pairing follows the same positional rule as Add. The indexer adds a missing key
                // or overwrites an existing one.
                while (keysIter.MoveNext() && valuesIter.MoveNext())
                {
                    _collection[keysIter.Current] = valuesIter.Current;
                    keyValuePairs.Add(new KeyValuePair<TKey, TValue>(keysIter.Current, valuesIter.Current));
                }

                // Every written pair is reported as ItemsUpdated, including keys that were newly
                // created.
                OnCollectionChanged(new CollectionChangedEventArgs<KeyValuePair<TKey, TValue>>(CollectionChangeType.ItemsUpdated, keyValuePairs));
            }
        }


        /// <summary>
        /// Removes the specified keys.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns>True if any remove.</returns>
        public bool Remove(IEnumerable<TKey> keys)
        {
            ArgumentValidator.ValidateNotNull(keys, "keys");

            ICollection<KeyValuePair<TKey, TValue>> keyValuePairs = new LinkedList<KeyValuePair<TKey, TValue>>();
            foreach (TKey key in keys)
            {
                if (_collection.Remove(key))
                {
                    // The removed value is not read, so each reported pair carries default(TValue)
                    // as its value.
                    keyValuePairs.Add(new KeyValuePair<TKey, TValue>(key, default(TValue)));
                }
            }

            if (keyValuePairs.Count > 0)
            {
                OnCollectionChanged(new CollectionChangedEventArgs<KeyValuePair<TKey, TValue>>(CollectionChangeType.ItemsRemoved, keyValuePairs));
            }

            return keyValuePairs.Count > 0;
        }

        #region IDictionary<TKey,TValue> Members

        /// <summary>
        /// Adds the key value pair.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void Add(TKey key, TValue value)
        {
            _collection.Add(key, value);
            OnCollectionChanged(new CollectionChangedEventArgs<KeyValuePair<TKey, TValue>>(CollectionChangeType.ItemsAdded, new KeyValuePair<TKey,TValue>(key, value)));
        }

        /// <summary>
        /// Determines whether this instance contains the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// 	<c>true</c> if this instance contains the key; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsKey(TKey key)
        {
            return _collection.ContainsKey(key);
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                return _collection.Keys;
            }
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>True if remove.</returns>
        public bool Remove(TKey key)
        {
            // The event is raised only when a key was actually removed, and its pair holds
            // default(TValue).
            bool bRemove = _collection.Remove(key);
            if (bRemove)
            {
                OnCollectionChanged(new CollectionChangedEventArgs<KeyValuePair<TKey, TValue>>(CollectionChangeType.ItemsRemoved, new KeyValuePair<TKey, TValue>(key, default(TValue))));
            }
            return bRemove;
        }

        /// <summary>
        /// Tries the get value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if try get value.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return _collection.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                return _collection.Values;
            }
        }

        /// <summary>
        /// Gets or sets the value with the specified key.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                return _collection[key];
            }
            set
            {
                _collection[key] = value;
                // Reported as ItemsUpdated whether the key already existed or was newly added.
                OnCollectionChanged(new CollectionChangedEventArgs<KeyValuePair<TKey, TValue>>(CollectionChangeType.ItemsUpdated, new KeyValuePair<TKey, TValue>(key, value)));
            }
        }
        #endregion
    }
}
