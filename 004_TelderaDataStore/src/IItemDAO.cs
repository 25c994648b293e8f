using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teldera.Entities;
using Teldera.Search;

namespace Teldera.DataStore {
	/// <summary>
	/// A data access object for the item collection only.
	/// </summary>
	/// 
	public interface IItemDAO : IDisposable {

		/// <summary>
		/// Occurs when items are added to the persistent store.
		/// </summary>
		/// 
		/// <remarks>
		/// The event is never raised before the <see cref="CreateItems"/> method exits.
		/// </remarks>
		/// 
		/// <seealso cref="ItemsCreatedEventArgs"/>
		/// 
		event EventHandler<ItemsCreatedEventArgs> ItemsCreated;

		/// <summary>
		/// Occurs when items are changed in the persistent store.
		/// </summary>
		/// 
		/// <remarks>
		/// The event is never raised before the <see cref="UpdateItems"/> method exits.
		/// </remarks>
		/// 
		/// <seealso cref="ItemsUpdatedEventArgs"/>
		/// 
		event EventHandler<ItemsUpdatedEventArgs> ItemsUpdated;

		/// <summary>
		/// Occurs when items are removed to the persistent store.
		/// </summary>
		/// 
		/// <remarks>
		/// The event is never raised before the <see cref="DeleteItems"/> method exits.
		/// </remarks>
		/// 
		/// <seealso cref="ItemsDeletedEventArgs"/>
		/// 
		event EventHandler<ItemsDeletedEventArgs> ItemsDeleted;

		/// <summary>
		/// Creates a collection of items in the underlying persistent store.
		/// </summary>
		/// 
		/// <remarks>
		/// If any of a <paramref name="items"/> with the same key was already created,
		/// depending on <paramref name="updateExisting"/>, another item is created or
		/// the existing item is instead updated.
		/// 
		/// If a particular item's <see cref="Item.WasPersisted"/> is <c>true</c> afterwards,
		/// it means that the creation succeeded (the item was createded or updated instead).
		/// </remarks>
		/// 
		/// <param name="items">The collection of items to create.</param>
		/// <param name="updateExisting">
		/// <value>true</value> to update any existing items instead of
		/// possibly creating duplicates, <value>false</value> to always
		/// create a new independant item.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="items"/> is empty.
		/// </exception>
		/// 
		void CreateItems (IEnumerable<Item> items, bool updateExisting);

		/// <summary>
		/// Updates properties of a collection of items in the underlying persistent storage.
		/// Does nothing if an item does not exist in the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// All items must have a nonnegative <see cref="Item.ID"/>.
		/// </remarks>
		/// 
		/// <param name="oldItems">The collection of original updated items.</param>
		/// 
		/// <param name="newItems">The new properties of the updated items.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="oldItems"/> or <paramref name="newItems"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="oldItems"/> or <paramref name="newItems"/> is empty.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// A collection <paramref name="oldItems"/> or <paramref name="newItems"/>
		/// contains a <c>null</c> value. 
		/// </exception>
		/// 
		void UpdateItems (IEnumerable<Item> oldItems, IEnumerable<Item> newItems);

		/// <summary>
		/// Deletes a collection of items from the underlying persistent storage.
		/// </summary>
		/// 
		/// <remarks>
		/// All items must have a nonnegative <see cref="Item.ID"/>.
		/// Does <i>not</i> throw an exception if an item was not found.
		/// </remarks>
		/// 
		/// <param name="items">The collection of items to delete.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="items"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="items"/> is empty.
		/// </exception>
		///
		void DeleteItems (IEnumerable<Item> items);

		/// <summary>
		/// Returns items based on a search query.
		/// </summary>
		/// 
		/// <param name="query">The query.</param>
		/// <param name="option">
		/// Options to control the search operation.
		///	<see cref="SearchOption.Include"/> instructs this method
		/// to include all child tags in the search process.
		/// Other options affect performance.
		/// </param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="query"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="query"/> is not valid.
		/// </exception>
		/// 
		/// <returns>A collection of items.</returns>
		/// 
		IList<Item> GetItems (ISearchQuery query, SearchOption option);

		/// <summary>
		/// Returns a number of items based on a search query <paramref name="query"/>.
		/// </summary>
		/// 
		/// <param name="query">The query.</param>
		/// 
		/// <exception cref="ArgumentNullException">
		/// <paramref name="query"/> is <c>null</c>.
		/// </exception>
		/// 
		/// <exception cref="ArgumentException">
		/// <paramref name="query"/> is not valid.
		/// </exception>
		/// 
		/// <returns>A number of items.</returns>
		/// 
		long CountItems (ISearchQuery query);
	}
}
