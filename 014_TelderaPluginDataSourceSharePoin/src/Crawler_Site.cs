/*
 * Walks a SharePoint site tree through the Webs and Lists web services and gathers an index item
 * for every file it finds. crawlWebsAt starts at the configured URL, and crawlWebsRecursively
 * builds one SharePointSite per web and descends into sub-webs unless they are hidden.
 * crawlDocumentLibrariesAt picks the lists whose template is 101, 109 or 115, and
 * crawlDocumentLibrary reads each one and passes its folders to CrawlFolder. Every proxy is
 * registered in the crawler's command lists so that an edit or a shutdown can abort it, and each
 * step checks the same stop conditions. Only an uninterrupted crawl replaces the site's stored
 * items.
 */
using System;
using System.Collections.Generic;
using Teldera.Entities;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.SPWebsService;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.SPListsService;
using Teldera.Plugin.DataSource.SharePoint.API.Raw;
using System.Xml;
using System.Data;


namespace Teldera.Plugin.DataSource.SharePoint
{
    partial class Crawler
    {
        /// <summary>
        /// Gathers every item of the tree into one list and writes only at the end, so an
        /// interrupted crawl writes nothing. Otherwise all items of the root site are deleted and
        /// the new list is inserted. Store errors are logged, and the tree is returned anyway.
        /// </summary>
        private SharePointSite crawlWebsAt(string webUrl, SiteConfiguration currentConfiguration, bool hideSubSites)
        {
            IList<Item> results = new List<Item>();

            SharePointSite rootSite = crawlWebsRecursively(
               webUrl,
               webUrl,
               currentConfiguration,
               hideSubSites,
               null,
               results,
               null);

            try
            {
                if (_closeThread || _isWebServiceCommandsStopped()) 
                    return rootSite;

                DeleteItemsBySite(rootSite.RootSiteUrl);

                _datastoreManager.Item.CreateItems(results);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to crawl web", ex);
            }
            return rootSite;
        }

        /// <summary>
        /// Returns null at once when stopped. The root call passes no collection node, so the web's
        /// title is fetched with GetWeb; sub-webs take the Title from the collection node that
        /// listed them, with no extra GetWeb call.
        /// </summary>
        private SharePointSite crawlWebsRecursively(
            string rootSiteUrl,
            string currentWebUrl,
            SiteConfiguration currentConfiguration,
            bool hideSubSites,
            XmlNode webCollectionNode,
            IList<Item> results,
            SharePointEntity parent)
        {
            if (_closeThread || _isWebServiceCommandsStopped()) 
                return null;

            logger.DebugFormat("Crawl web at {0}", currentWebUrl);

            Webs ws = currentWebUrl.GetWebsServiceCredentials(currentConfiguration);

            // Every web is reached on its own Webs.asmx endpoint.
            ws.Url = string.Format("{0}/_vti_bin/Webs.asmx", currentWebUrl);
            // Registered before its first call, so an abort can reach a request that is already in
            // progress.
            webCommandList.Add(ws);

            SharePointSite webSite = new SharePointSite()
                {
                    Path = currentWebUrl,
                    RootSiteUrl = rootSiteUrl,
                    Parent = parent
                };

            if (webCollectionNode == null)
            {
                XmlNode webSiteNode = ws.GetWeb(currentWebUrl);
                webSite.Name = webSiteNode.Attributes["Title"].Value;
            }
            else
            {
                webSite.Name = webCollectionNode.Attributes["Title"].Value;
            }

            // subsites
            if (!hideSubSites)
            {
                try
                {
                    // Each node returned by GetWebCollection is crawled with its Url as the
                    // current web. A failing sub-web is logged and skipped, so it does not end the
                    // parent's crawl. If GetWebCollection itself fails, no sub-webs are added, but
                    // this web's libraries are still crawled.
                    XmlNode webCollectionNode2 = ws.GetWebCollection();
                    foreach (XmlNode node in webCollectionNode2.ChildNodes)
                    {
                        try
                        {
                            webSite.Sites.Add(crawlWebsRecursively(
                                rootSiteUrl,
                                node.Attributes["Url"].Value,
                                currentConfiguration,
                                hideSubSites,
                                node,
                                results,
                                webSite));
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Failed to crawl sub web: " + node.Attributes["Url"].Value, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to get sub web list", ex);
                }
            }


            // document library
            webSite.DocumentLibraries = crawlDocumentLibrariesAt(
                rootSiteUrl,
                currentWebUrl,
                currentConfiguration,
                results,
                webSite);

            // Sub-webs are crawled before this web's libraries. Exceptions from the library crawl
            // are not caught in this method: for the root web they end the whole crawlWebsAt call,
            // and for a sub-web the parent's loop logs them.
            return webSite;
        }

        /// <summary>
        /// Returns null when stopped before it starts, which leaves the web's DocumentLibraries
        /// null. One Lists proxy and one ListService fallback serve every library of the web, and
        /// the stop conditions are checked again before each library.
        /// </summary>
        private IList<SharePointDocumentLibrary> crawlDocumentLibrariesAt(
            string rootSiteUrl,
            string currentWebUrl,
            SiteConfiguration currentConfiguration,
            IList<Item> results,
            SharePointEntity webSite)
        {
            if (_closeThread || _isWebServiceCommandsStopped()) 
                return null;

            logger.DebugFormat("Crawl document library for {0}", currentWebUrl);

            IList<SharePointDocumentLibrary> documentLibraries = new List<SharePointDocumentLibrary>();

            // we use document library for crawling N of documents
            Lists listsService = currentWebUrl.GetWebServiceCredentials(currentConfiguration);

            listsService.Url = string.Format("{0}/_vti_bin/Lists.asmx", currentWebUrl);
            listCommandList.Add(listsService);

            ListService list2Service = currentWebUrl.GetWebServiceCredentials2(currentConfiguration);
            listServicesCommandList.Add(list2Service);

            XmlNode getListResponseNode = listsService.GetListCollection();

            foreach (XmlNode listNode in getListResponseNode.ChildNodes)
            {
                if (_closeThread || _isWebServiceCommandsStopped()) 
                    break;

                // listtype of 101 is document library
                if (listNode.Attributes["ServerTemplate"].Value != (100+1).ToString() && // document library
                    listNode.Attributes["ServerTemplate"].Value != (100+9).ToString() && // picture library
                    listNode.Attributes["ServerTemplate"].Value != (100+15).ToString()) // slide library
                    continue;

                // Only lists whose ServerTemplate text is exactly 101, 109 or 115 get this far,
                // and the same number, parsed, is passed on as the library type.
                SharePointDocumentLibrary newLibrary = SharePointApi.CreateSharePointDocumentLibrary(
                    currentWebUrl,
                    rootSiteUrl,
                    listNode,
                    int.Parse(listNode.Attributes["ServerTemplate"].Value));
                newLibrary.Parent = webSite;

                // Each library is crawled recursively, with its top folders starting at depth 0.
                crawlDocumentLibrary(
                    rootSiteUrl,
                    currentWebUrl,
                    listsService,
                    list2Service,
                    newLibrary,
                    results,
                    true);

                documentLibraries.Add(newLibrary);
            }

            return documentLibraries;
        }

        /// <summary>
        /// Sends an empty Query with an empty Folder option, and separates folders from files by
        /// the last character of ows_FSObjType. Unlike CrawlFolder, the row loop has no
        /// IsDirectChild filter and no stop check. When isRecursive is false, folders are only
        /// recorded and not entered.
        /// </summary>
        private void crawlDocumentLibrary(
           string rootSiteUrl,
           string siteUrl,
           Lists listsService,
           ListService list2Service,
           SharePointDocumentLibrary theLibrary,
           IList<Item> results,
           bool isRecursive)
        {
            logger.DebugFormat("Crawl document library on {0}", theLibrary.Name);
            XmlDocument doc = new XmlDocument();
            XmlNode listQueryNode = doc.CreateNode(XmlNodeType.Element, "Query", "");
            XmlNode qOption = doc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
            qOption.InnerXml = "<Folder>" + "</Folder>";

            string itemData = null;

            try
            {
                // Every row at the library root is requested, so none is left out of the index.
                itemData = listsService.GetListItems(theLibrary.Id, null, listQueryNode, null, int.MaxValue.ToString(), qOption, string.Empty).OuterXml;
            }
            catch
            {
                // The fallback mirrors CrawlFolder: any failure of the Lists call is retried
                // through ListService with the same credentials, and the text is cleaned before
                // parsing.
                itemData = list2Service.GetListItems(string.Format("{0}/_vti_bin/Lists.asmx", siteUrl), theLibrary.Id, listQueryNode, qOption, listsService.Credentials);

                logger.DebugFormat("Workaround for ListService GetListItems call: documentLibraryId: {0} / Name: {1} / ReturnValue: {2}", theLibrary.Id, theLibrary.Name, itemData);

                itemData = itemData.RemoveOWSNamespaceAttributes();
            }

            XmlTextReader xmlTextReader = new XmlTextReader(itemData, XmlNodeType.Element, null);

            DataSet theLibraryData = new DataSet();
            theLibraryData.ReadXml(xmlTextReader);

            // With no row table, the library adds no folders and no items.
            if (theLibraryData.Tables["row"] != null)
            {
                foreach (DataRow fileDirRef in theLibraryData.Tables["row"].Rows)
                {
                    // we got a folder: the value is the item id, ";#", then 1 for a folder or 0 for a file
                    if (fileDirRef["ows_FSObjType"].ToString().EndsWith("1")) 
                    {
                        SharePointFolder newFolder = CreateFolderFromRow(
                            fileDirRef,
                            siteUrl,
                            theLibrary.Name,
                            rootSiteUrl,
                            theLibrary);
                        
                        if (isRecursive)
                        {
                            CrawlFolder(
                                rootSiteUrl,
                                siteUrl,
                                theLibrary.Id,
                                theLibrary.Name,
                                newFolder,
                                listsService,
                                list2Service,
                                results,
                                isRecursive, 0);
                        }

                        // Folders are added to the library in row order, each one after its
                        // subtree has been crawled.
                        theLibrary.Folders.Add(newFolder);
                    }
                    else
                    {
                        SharePointFile file = CreateFileFromRow(
                            fileDirRef,
                            rootSiteUrl,
                            theLibrary);

                        string author = null;
                        try
                        {
                            // The check-out user is read with the date splitter; see CrawlFolder.
                            author = ConvertDate(fileDirRef["ows_CheckoutUser"]);
                        }
                        catch { }

                        // Top-level files get the library's path as their item Path, which is what
                        // a refresh of the library matches.
                        results.Add(CreateItemFromFile(
                            file,
                            theLibrary.Path,
                            author));
                    }
                }
            }
        }
    }
}
