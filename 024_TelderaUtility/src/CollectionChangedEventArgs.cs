/*
 * Carries a change kind and a read-only snapshot of the affected items; the two shorter
 * constructors wrap no item or one item in an array and pass it to the main constructor.
 */
namespace Teldera.Utility {
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///     Data of a collection's change: its kind and the items it concerns.
    /// </summary>
    public class CollectionChangedEventArgs<T> : EventArgs {

        private readonly CollectionChangeType collectionChangeType;
        private readonly IList<T> changeItems;

        public CollectionChangedEventArgs(CollectionChangeType collectionChangeType)
            : this(collectionChangeType, new T[0]) {
        }

        public CollectionChangedEventArgs(CollectionChangeType collectionChangeType, T changeItem)
            : this(collectionChangeType, new T[] { changeItem }) {
        }

        public CollectionChangedEventArgs(CollectionChangeType collectionChangeType, IEnumerable<T> changeItems) {
            ArgumentValidator.ValidateNotNull(changeItems, "changeItems");
            this.collectionChangeType = collectionChangeType;
            // The items are copied into a new list and wrapped read-only, so later changes to the
            // caller's sequence don't reach handlers and handlers can't alter it.
            this.changeItems = new List<T>(changeItems).AsReadOnly();
        }

        public CollectionChangeType CollectionChangeType {
            get { return collectionChangeType; }
        }

        public IList<T> ChangeItems {
            get { return changeItems; }
        }
    }
}
