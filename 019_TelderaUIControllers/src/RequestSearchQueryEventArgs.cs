using System;
using Teldera.Search;

namespace Teldera.UI.Controllers
{
    /// <summary>
    /// Lets a data source supply the search query for the text typed in the search box.
    /// </summary>
    public class RequestSearchQueryEventArgs : EventArgs
    {
        private readonly string searchText;

        public RequestSearchQueryEventArgs(string searchText)
        {
            this.searchText = searchText;
        }

        public string SearchText
        {
            get { return this.searchText; }
        }

        /// <summary>
        /// The query to use, or null for the default name search.
        /// </summary>
        public ISearchQuery SearchQuery { get; set; }
    }
}
