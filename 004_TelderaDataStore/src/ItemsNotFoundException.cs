using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.DataStore
{
    /// <summary>
    /// The execption thrown when items are not present in the persistence layer.
    /// </summary>
    [Serializable]
    public class ItemsNotFoundException : DataStoreException
    {
        private readonly IList<Item> m_Items;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="items">The <see cref="Item"/>.not found</param>
        public ItemsNotFoundException(IList<Item> items)
        {
            // Unlike the event args, items is not validated here, so Items may be null.
            m_Items = items;
        }

        /// <summary>
        /// Constructor with exception message.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="items">The <see cref="Item"/>.not found</param>
        public ItemsNotFoundException(string message, IList<Item> items)
            : base(message)
        {
            m_Items = items;
        }

        /// <summary>
        /// Constructor with exception message and inner exception.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="items">The <see cref="Item"/>.not found</param>
        public ItemsNotFoundException(string message, Exception innerException, IList<Item> items)
            : base(message, innerException)
        {
            m_Items = items;
        }

        /// <summary>
        /// See <see cref="ISerializable"/>.
        /// </summary>
        /// <param name="info">See <see cref="ISerializable"/>.</param>
        /// <param name="context">See <see cref="ISerializable"/>.</param>
        protected ItemsNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the list back under "m_Items", the key GetObjectData writes. The two names
            // must stay equal. The list and its items must be serializable for the exception to
            // cross a serialization boundary.
            m_Items = (IList<Item>)info.GetValue("m_Items", typeof(IList<Item>));
        }

        /// <summary>
        /// Gets the <see cref="Item"/> not found.
        /// </summary>
        public IList<Item> Items
        {
            // Returns the stored list itself, not a copy. Changes made through it are visible to
            // every holder of the exception.
            get { return m_Items; }
        }

        /// <summary>
        /// See <see cref="ISerializable"/>.
        /// </summary>
        /// <param name="info">See <see cref="ISerializable"/>.</param>
        /// <param name="context">See <see cref="ISerializable"/>.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            ArgumentValidator.ValidateNotNull(info, "info");

            // Base data is written first, so the message and inner exception survive alongside the
            // items.
            base.GetObjectData(info, context);
            info.AddValue("m_Items", m_Items);
        }
    }
}
