using System;
using System.Collections.Generic;
using Teldera.UI.Controls.Custom;
using Teldera.Utility;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// The event arguments to employ when ItemFilter event of <see cref="SearchController"/> is raised.
    /// </summary>
    public class ItemFilterEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// The text used for filtering.
        /// </summary>
        private readonly string _filterText;

        /// <summary>
        /// All view items of the current search context.
        /// </summary>
        private readonly IList<FileViewItem> _viewItems;

        /// <summary>
        /// The view items matched by the filter text.
        /// </summary>
        private readonly IList<FileViewItem> _filteredViewItems;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemFilterEventArgs"/> class.
        /// </summary>
        /// <param name="filterText">The filter text.</param>
        /// <param name="viewItems">The view items.</param>
        /// <ensures><paramref name="filterText"/> is not null and is the value of the <see cref="FilterText"/> property.</ensures>
        public ItemFilterEventArgs(string filterText, IList<FileViewItem> viewItems)
        {
            // viewItems is checked by ArgumentValidator before any field is set. The list is
            // stored as given and not copied, so later changes to it are visible through
            // ViewItems.
            ArgumentValidator.ValidateList<FileViewItem>(viewItems, "viewItems");
            // A null filter becomes an empty string, so FilterText is never null.
            _filterText = filterText ?? string.Empty;
            _viewItems = viewItems;
            // A fresh empty list, owned by these args, that handlers fill with the matches. Only
            // the reference is read-only; its contents can be changed by any subscriber.
            _filteredViewItems = new List<FileViewItem>();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the string/text to use for filtering the items contained in <see cref="ViewItems"/>.
        /// </summary>
        public string FilterText
        {
            get
            {
                return _filterText;
            }
        }

        /// <summary>
        /// Gets a non-null, list containing all <see cref="FileViewItem"/> objects available in the
        /// current search context.
        /// </summary>
        public IList<FileViewItem> ViewItems
        {
            get
            {
                return _viewItems;
            }
        }

        /// <summary>
        /// Gets a non-null, list of <see cref="FileViewItem"/> objects that are matched through the <see cref="FilterText"/>.
        /// </summary>
        public IList<FileViewItem> FilteredViewItems
        {
            get
            {
                return _filteredViewItems;
            }
        }

        #endregion Properties
    }
}
