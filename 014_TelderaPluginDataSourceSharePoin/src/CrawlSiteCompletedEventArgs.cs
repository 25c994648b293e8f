namespace Teldera.Plugin.DataSource.SharePoint
{
    using System;
    using Teldera.Plugin.DataSource.SharePoint.API;
    using Teldera.Utility;

    /// <summary>
    /// Event arguments that provide the URL of a SharePoint site that has been fully crawled,
    /// and optionally the SharePointSite object that represents it.
    /// This is used by the SharePointCrawler to report on its progress.
    /// </summary>
    public class CrawlSiteCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are readonly, so every handler of one event sees the same references.
        /// </summary>
        private readonly string siteUrl;
        private readonly SharePointSite site;

        /// <summary>
        /// Initializes a new instance of the CrawlSiteCompletedEventArgs class.
        /// </summary>
        /// <param name="siteUrl">The URL of the SharePoint site that has been fully crawled.</param>
        public CrawlSiteCompletedEventArgs(string siteUrl)
            : this(siteUrl, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CrawlSiteCompletedEventArgs class.
        /// </summary>
        /// <param name="siteUrl">The URL of the SharePoint site that has been fully crawled.</param>
        /// <param name="site">The <see cref="SharePointSite"/> object representing the SharePoint site. Can be 'null'.</param>
        public CrawlSiteCompletedEventArgs(string siteUrl, SharePointSite site)
        {
            // Only the URL goes through ArgumentValidator; the site is left unchecked because the
            // single-argument constructor always passes null for it.
            ArgumentValidator.ValidateNotNullAndEmpty(siteUrl, "siteUrl");

            // Fill in properties.
            this.siteUrl = siteUrl;
            this.site = site;
        }

        /// <summary>
        /// Gets a <see cref="SharePointSite"/> object representing a SharePoint site.
        /// </summary>
        public SharePointSite Site
        {
            // Returns null when the instance was built with the URL alone, so handlers must check
            // it before use.
            get { return site; }
        }

        /// <summary>
        /// Gets the URL of the SharePoint site that has been fully crawled.
        /// </summary>
        public string SiteUrl
        {
            get { return siteUrl; }
        }
    }
}
