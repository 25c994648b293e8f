/*
 * Reads one SharePoint folder's rows through the Lists web service and turns them into tree nodes
 * and index items. CrawlFolder asks for every row whose file reference begins with the folder's
 * name, and it keeps only the direct children, as judged by IsDirectChild. Each child becomes
 * either a folder node, which is crawled in turn when recursion is on, or a file whose Item is
 * added to the shared results list. The static helpers map DataRows to folders, files and items
 * and normalise paths for comparison. The crawl ends early on shutdown, and, for recursive calls,
 * when an edit has raised the web service counter.
 */
using System;
using System.Collections.Generic;

using Teldera.DataStore;
using Teldera.Entities;
using Teldera.Plugin.DataSource.SharePoint.API;
using Teldera.Plugin.DataSource.SharePoint.API.Raw;
using Teldera.Plugin.DataSource.SharePoint.Configuration;
using Teldera.Plugin.DataSource.SharePoint.SPListsService;
using Teldera.Plugin.DataSource.SharePoint.SPWebsService;
using System.Xml;
using System.Data;

namespace Teldera.Plugin.DataSource.SharePoint
{
    partial class Crawler
    {
        /// <summary>
        /// Recursively crawl folders
        /// This functions crawls the subfolders and add files to the results
        /// This function stops when the crawler is closing or web service commands are stopped
        /// </summary>
        /// <param name="rootSiteUrl">Root site url</param>
        /// <param name="siteUrl">Site url for current folder</param>
        /// <param name="documentLibraryId">Document library id</param>
        /// <param name="documentLibraryName">Document library name</param>
        /// <param name="folder">The folder</param>
        /// <param name="listsService">Lists service</param>
        /// <param name="list2Service">Lists2 service</param>
        /// <param name="results">Results list</param>
        private void CrawlFolder(
            string rootSiteUrl,
            string siteUrl,
            string documentLibraryId,
            string documentLibraryName,
            SharePointFolder folder,
            Lists listsService,
            ListService list2Service,
            IList<Item> results,
            bool isRecursive,
            int currentDepth) // This parameter is to prevent infinite recursion
        {
            if (_closeThread || (_isWebServiceCommandsStopped() && isRecursive))
                return;

            // Depth starts at 0 for a library's top folders and at 1 for a refresh, so nesting
            // past 50 levels throws. The exception is not caught here and unwinds through every
            // level of the recursion.
            if (currentDepth > 50)
                throw new CrawlingException(string.Format("Failed to access folder for data: {0} / Name: {1} / FullName: {2}", documentLibraryId, documentLibraryName, folder.FullName));

            logger.DebugFormat("Crawl folder for data: {0} / Name: {1} / FullName: {2}", documentLibraryId, documentLibraryName, folder.FullName);

            XmlNode listQueryNode = null;
            XmlDocument doc = null;
            XmlTextReader xmlTextReader = null;
            DataSet theFolderData = null;

            folder.ChildFolders = new List<SharePointFolder>();

            doc = new XmlDocument();
            listQueryNode = doc.CreateNode(XmlNodeType.Element, "Query", "");

            string folderName = folder.FullName;
            // FullName must be non-empty, because its first character is read. Only one leading
            // slash is dropped.
            if (folderName[0].ToString() == "/")
                folderName = folderName.Substring(1);

            // Escape replaces XML special characters such as & and <, so the name cannot break the
            // query markup. BeginsWith matches rows at any depth below the folder and also
            // siblings that share the prefix (docs/f also matches docs/f2/x); IsDirectChild
            // filters both out.
            listQueryNode.InnerXml = "<Where><BeginsWith><FieldRef Name=\"FileRef\" /><Value Type=\"Text\">" + System.Security.SecurityElement.Escape(folderName) + "</Value></BeginsWith></Where>";
            logger.DebugFormat("List query node: {0}", listQueryNode.InnerXml);

            XmlNode options = doc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
            string itemData;

            try
            {
                // Every row is requested, so none is left out of the index.
                itemData = listsService.GetListItems(documentLibraryId, null, listQueryNode, null, int.MaxValue.ToString(), options, null).OuterXml;
            }
            catch
            {
                // If the Lists proxy call throws for any reason, including an abort, the same
                // query is sent through the ListService fallback with the Lists proxy's
                // credentials. Its text goes through RemoveOWSNamespaceAttributes before it is
                // parsed.
                itemData = list2Service.GetListItems(string.Format("{0}/_vti_bin/Lists.asmx", siteUrl), documentLibraryId, listQueryNode, options, listsService.Credentials);

                logger.DebugFormat("Workaround for ListService GetListItems call: documentLibraryId: {0} / Name: {1} / Query: {2} / ReturnValue: {3}", documentLibraryId, documentLibraryName, folder.FullName, itemData);

                itemData = itemData.RemoveOWSNamespaceAttributes();
            }

            xmlTextReader = new XmlTextReader(itemData, XmlNodeType.Element, null);

            theFolderData = new DataSet();
            // The response is read as an XML fragment into a DataSet, which infers its tables. The
            // rows land in a table named row; when no rows came back that table does not exist,
            // and nothing is added.
            theFolderData.ReadXml(xmlTextReader);

            if (theFolderData.Tables["row"] != null)
            {
                // Normalised like the rows' parent names in IsDirectChild (lower case, uniform
                // form, no outer slashes), so the two can be compared as plain strings.
                string folderKey = folderName.ToLower().MakeUniformForIndexing().Trim('/');
                foreach (DataRow fileDirRef in theFolderData.Tables["row"].Rows)
                {
                    if (_closeThread || (_isWebServiceCommandsStopped() && isRecursive))
                        break;

                    // Only rows directly inside this folder are handled here.
                    if (!IsDirectChild(fileDirRef, siteUrl, documentLibraryName, folderKey))
                        continue;

                    // The object type is the item id, ";#", then 1 for a folder or 0 for a file.
                    if (fileDirRef["ows_FSObjType"].ToString().EndsWith("1"))
                    {
                        SharePointFolder newFolder = CreateFolderFromRow(fileDirRef, siteUrl, documentLibraryName, rootSiteUrl, folder);
                        if (isRecursive)
                        {
                            // A child with the same full name as its parent would make the
                            // recursion query the same folder again, so it throws instead.
                            if (newFolder.FullName == folder.FullName)
                                throw new CrawlingException(string.Format("Folder refers to itself: {0} / Name: {1} / FullName: {2} / Path: {3} / Site: {4}", documentLibraryId, documentLibraryName, folder.FullName, folder.Path, siteUrl));

                            CrawlFolder(rootSiteUrl, siteUrl, documentLibraryId, documentLibraryName, newFolder,
                                listsService, list2Service, results, isRecursive, currentDepth + 1);

                            // In recursive mode a child is attached only after its own subtree has
                            // been crawled.
                            folder.ChildFolders.Add(newFolder);
                        }
                        else
                        {
                            folder.ChildFolders.Add(newFolder);
                        }
                    }
                    else
                    {
                        SharePointFile file = CreateFileFromRow(fileDirRef, rootSiteUrl, folder);

                        string author = null;
                        try
                        {
                            // The check-out user is parsed with the date splitter: the text after
                            // the first "#" becomes the item's person, which the file menu reads as
                            // the check-out user. If the field is missing or has no "#" (not checked
                            // out), the person stays null and is stored as empty.
                            author = ConvertDate(fileDirRef["ows_CheckoutUser"]);
                        }
                        catch { }

                        // Files become items whose Path is this folder's path, which is the value
                        // GetItemBySource matches when the folder is refreshed.
                        results.Add(CreateItemFromFile(file, folder.Path, author));
                    }
                }
            }
        }

        /// <summary>
        /// Normalises the row's unescaped file reference with MakeFolderFullName, cuts it at the
        /// last slash and compares the part before the slash with parentKey. With parentKey docs/f,
        /// docs/f/a.txt matches, while docs/f/sub/b.txt and docs/f2/c.txt do not. A name with no
        /// slash never matches.
        /// </summary>
        private static bool IsDirectChild(DataRow row, string siteUrl, string documentLibraryName, string parentKey)
        {
            string rowName = MakeFolderFullName(siteUrl, documentLibraryName, Uri.UnescapeDataString(row["ows_FILEREF"].ToString()));
            int slash = rowName.LastIndexOf('/');
            return slash >= 0 && rowName.Substring(0, slash) == parentKey;
        }

        /// <summary>
        /// Id keeps the raw file reference, while Path and FullName use its URL-unescaped form, and
        /// FullName is also made relative to the site. DataRow column lookup by name falls back to
        /// a case-insensitive match, so ows_FileRef and ows_FILEREF reach the same inferred column.
        /// The dates are the text between the first two '#' characters of their fields, and a
        /// missing '#' throws out of the crawl.
        /// </summary>
        private static SharePointFolder CreateFolderFromRow(DataRow fileDirRef, string siteUrl, string documentLibraryName, string rootSiteUrl, SharePointEntity parent)
        {
            SharePointFolder folder = new SharePointFolder();

            // folder id
            folder.Id = fileDirRef["ows_FileRef"].ToString();
            // folder creation date
            folder.CreationDate = ConvertDate(fileDirRef["ows_Created"]);
            // folder last modified date
            folder.LastModifiedDate = ConvertDate(fileDirRef["ows_Modified"]);
            // folder name
            folder.Name = fileDirRef["ows_LinkFilename"].ToString();
            // folder full name
            folder.FullName = MakeFolderFullName(
                siteUrl,
                documentLibraryName,
                Uri.UnescapeDataString(fileDirRef["ows_FILEREF"].ToString()));
            // folder path
            folder.Path = Uri.UnescapeDataString(fileDirRef["ows_FILEREF"].ToString());
            // site url
            folder.RootSiteUrl = rootSiteUrl;
            // parent entity
            folder.Parent = parent;
            return folder;
        }

        /// <summary>
        /// Maps a row the same way as a folder but without FullName. The Id keeps the raw reference
        /// and the Path uses the unescaped one.
        /// </summary>
        private static SharePointFile CreateFileFromRow(DataRow fileDirRef, string rootSiteUrl, SharePointEntity parent)
        {
            SharePointFile file = new SharePointFile();
            // file id
            file.Id = fileDirRef["ows_FileRef"].ToString();
            // file creation date
            file.CreationDate = ConvertDate(fileDirRef["ows_Created"]);
            // file last modified date
            file.LastModifiedDate = ConvertDate(fileDirRef["ows_Modified"]);
            // file name
            file.Name = fileDirRef["ows_LinkFilename"].ToString();
            // file path
            file.Path = Uri.UnescapeDataString(fileDirRef["ows_FILEREF"].ToString());
            // site url
            file.RootSiteUrl = rootSiteUrl;
            // parent entity
            file.Parent = parent;
            return file;
        }

        /// <summary>
        /// Lower-cases and normalises both values, drops as many leading characters from the path
        /// as the normalised site URL has, then drops one leading slash. For a 10-character site
        /// and a 25-character path starting with it, the last 15 characters remain, less a leading
        /// slash. A path shorter than the site URL makes Substring throw. The library name is used
        /// only in the log.
        /// </summary>
        private static string MakeFolderFullName(string siteUrl, string documentLibraryName, string folderPath)
        {
            string fullFolderPath = siteUrl.ToLower().MakeUniformForIndexing();
            string uniformedFolderFile = folderPath.ToLower().MakeUniformForIndexing();
            string result = uniformedFolderFile.Substring(fullFolderPath.Length);

            if (result.StartsWith("/"))
            {
                logger.DebugFormat("for rootSite {0} and library {1}, folder {2}, fullFolderPath {3}", siteUrl, documentLibraryName, folderPath, result.Substring(1));
                return result.Substring(1); // remove starting slash
            }
            else
            {
                logger.DebugFormat("for rootSite {0} and library {1}, folder {2}, fullFolderPath {3}", siteUrl, documentLibraryName, folderPath, result);
                return result;
            }
        }

        /// <summary>
        /// The file's path becomes the item Id, and the parent container's path becomes the item
        /// Path. The modified date is parsed with the current culture and stored as UTC; a value
        /// that cannot be parsed throws out of the crawl step. A null author becomes an empty
        /// person.
        /// </summary>
        private static Item CreateItemFromFile(SharePointFile file, string parentPath, string fileAuthor)
        {
            Item newItem = new Item();
            newItem.Id = file.Path;
            newItem.Date = DateTime.Parse(file.LastModifiedDate).ToUniversalTime();
            newItem.Description = file.Name;
            newItem.Path = parentPath;
            newItem.Source = ITEM_SOURCE;
            newItem.Person = fileAuthor ?? string.Empty;
            newItem.Info = file.GetExtraInformation();
            return newItem;
        }

        /// <summary>
        /// Returns the normalised path from its first slash onward. With no slash, IndexOf gives -1
        /// and Substring throws.
        /// </summary>
        private static string GetRelativepath(string path)
        {
            path = path.MakeUniformForIndexing();

            return path.Substring(path.IndexOf("/"));
        }

        /// <summary>
        /// Returns the piece between the first and second '#' of the value's text, so 1;#abc gives
        /// abc. A value with no '#' throws IndexOutOfRangeException; callers reading the check-out
        /// field swallow it.
        /// </summary>
        private static string ConvertDate(object d)
        {
            string v = d.ToString();
            return v.Split(new char[] { '#' })[1];
        }
    }
}
