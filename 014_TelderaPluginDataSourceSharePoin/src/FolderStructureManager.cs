/*
 * Keeps an in-memory tree of SharePoint sites, where each site holds sub-sites, document libraries
 * and nested folders, and lets callers read, replace, add, rename and delete nodes in it. The
 * top-level site list is guarded by a lock on the list itself, while the nested collections are
 * changed without that lock. Lookups first pick a top-level site by its path, then walk its
 * sub-sites, libraries and folders depth-first, comparing paths case-insensitively, and the first
 * match wins. Each successful change raises FolderStructureChanged so listeners can refresh their
 * view of the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teldera.Utility;
using Teldera.Plugin.DataSource.SharePoint.API;

namespace Teldera.Plugin.DataSource.SharePoint
{
    public class FolderStructureManager
    {
        /// <summary>
        /// Holds top-level sites only. This list is also the lock object, so it must never be
        /// reassigned, or readers and writers would lock different objects.
        /// </summary>
        private List<SharePointSite> m_allSites = new List<SharePointSite>();

        public FolderStructureManager()
        {
        }

        /// <summary>
        /// Occurs when [folder structure changed].
        /// </summary>
        public event EventHandler FolderStructureChanged;

        /// <summary>
        /// Gets all sites.
        /// </summary>
        /// <value>All sites.</value>
        public IList<SharePointSite> AllSites
        {
            get
            {
                IList<SharePointSite> sites;
                lock (m_allSites)
                {
                    // The copy is made under the lock so callers can enumerate the result while
                    // other threads change the list. It holds the same site objects, so changes
                    // inside a site are still shared.
                    sites = new List<SharePointSite>(m_allSites);
                }

                return sites;
            }
        }

        /// <summary>
        /// Sets all sites.
        /// </summary>
        /// <value>All sites.</value>
        internal void SetAllSites(IList<SharePointSite> sites)
        {
            lock (m_allSites)
            {
                // Clear and AddRange both run under the lock, so a reader of AllSites sees either
                // the whole old list or the whole new one, never a partial list.
                m_allSites.Clear();
                m_allSites.AddRange(sites);
                // Unlike the other mutators, this one raises the event while the lock is still
                // held, so handlers run before another thread can read or change the list.
                this.OnFolderStructureChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Deletes the site.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        public bool DeleteSite(string siteUrl)
        {
            bool remove = false;

            lock (m_allSites)
            {
                foreach (SharePointSite site in m_allSites)
                {
                    // Calling ToLower on both sides makes the match case-insensitive. A null
                    // siteUrl or a null site path throws here.
                    if (site.Path.ToLower() == siteUrl.ToLower())
                    {
                        // Removing while enumerating only works because the loop breaks at once
                        // and never advances the enumerator after the list has changed.
                        remove = m_allSites.Remove(site);
                        break;
                    }
                }
            }

            // The event is raised outside the lock and only when a site was actually removed. An
            // unknown URL just returns false.
            if (remove)
            {
                OnFolderStructureChanged(EventArgs.Empty);
            }

            return remove;
        }

        /// <summary>
        /// Updates or adds a new site.
        /// </summary>
        /// <param name="site">The site.</param>
        public void UpdateOrAddSite(SharePointSite site)
        {
            bool exists = false;

            lock (m_allSites)
            {
                for (int i = 0; i < m_allSites.Count; i++)
                {
                    // Only the first site with the same path, ignoring case, is replaced. The new
                    // object takes its slot, so the old object's sub-sites and libraries leave the
                    // tree rather than being merged.
                    if (m_allSites[i].Path.ToLower() == site.Path.ToLower())
                    {
                        m_allSites[i] = site;
                        exists = true;
                        break;
                    }
                }
            }

            if (exists)
            {
                OnFolderStructureChanged(EventArgs.Empty);
            }
            else
            {
                // AddSite takes the lock again and raises the event itself, so this branch raises
                // none of its own.
                AddSite(site);
            }
        }

        /// <summary>
        /// Adds the document library.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="docLib">The doc lib.</param>
        public void AddDocumentLibrary(SharePointSite site, SharePointDocumentLibrary docLib)
        {
            // The library goes under a top-level site found by the root URL, then under the nested
            // site whose path matches site.Path. If either lookup fails, nothing is added and no
            // event is raised.
            SharePointSite foundSite = GetSiteByUrl(site.RootSiteUrl);
            if (foundSite != null)
            {
                SharePointSite entity = GetSiteByPath(foundSite, site.Path);
                if (entity != null)
                {
                    // Try to insert it to an appropriate position
                    // in the list (sorted)
                    int i = 0;
                    // Finds the first library whose name sorts after the new one, using
                    // culture-sensitive string.CompareTo. For example, names A, C, D with new name
                    // B stop at index 1, giving A, B, C, D. An equal name goes after the existing
                    // ones, and if no name is greater, i equals Count and the library is appended.
                    for (; i < entity.DocumentLibraries.Count; i++)
                    {
                        if (entity.DocumentLibraries[i].Name.CompareTo(docLib.Name) > 0)
                        {
                            break;
                        }
                    }

                    entity.DocumentLibraries.Insert(i, docLib);
                    // Parent is set to the site node found in the tree, not to the site argument.
                    docLib.Parent = entity;
                    OnFolderStructureChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Adds the folder.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="folderId">The folder id.</param>
        public void AddFolder(SharePointEntity entity, string folderName, string folderId)
        {
            SharePointSite foundSite = GetSiteByUrl(entity.RootSiteUrl);
            if (foundSite != null)
            {
                // The target may be a library or a folder at any depth under the root site. If no
                // node matches the path, the call returns without any change or event.
                SharePointEntity foundEntity = GetDocLibOrFldrByPath(foundSite, entity.Path);
                if (foundEntity == null)
                {
                    return;
                }

                // Path appends the separator and the new name to the parent's path, while FullName
                // (set below) starts from the library's Name or from the parent folder's FullName.
                // Both timestamps are the local time at insertion, formatted with the current
                // culture.
                SharePointFolder folder = new SharePointFolder()
                {
                    Id = folderId,
                    Name = folderName,
                    ChildFolders = new List<SharePointFolder>(),
                    CreationDate = DateTime.Now.ToString(),
                    LastModifiedDate = DateTime.Now.ToString(),
                    Path = foundEntity.Path + resources._10085 + folderName,
                    RootSiteUrl = entity.RootSiteUrl,
                    Parent = entity,
                };

                // notFound is pointed at the parent's own child list, so inserting into it changes
                // the tree directly.
                IList<SharePointFolder> notFound = new List<SharePointFolder>();
                if (foundEntity is SharePointDocumentLibrary)
                {
                    notFound = (foundEntity as SharePointDocumentLibrary).Folders;
                    folder.FullName = (foundEntity as SharePointDocumentLibrary).Name + resources._10085 + folder.Name;
                }
                else if (foundEntity is SharePointFolder)
                {
                    notFound = (foundEntity as SharePointFolder).ChildFolders;
                    folder.FullName = (foundEntity as SharePointFolder).FullName + resources._10085 + folder.Name;
                }

                // Try to insert it to an appropriate position
                // in the list (sorted)
                int i = 0;
                // Uses the same ordered insertion as for libraries: the first index whose name
                // compares greater, with equal names placed after existing ones.
                for (; i < notFound.Count; i++)
                {
                    if (notFound[i].Name.CompareTo(folder.Name) > 0)
                    {
                        break;
                    }
                }

                notFound.Insert(i, folder);
                OnFolderStructureChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Renames the document library.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="docLib">The doc lib.</param>
        /// <param name="newDocLib">The new doc lib.</param>
        public void RenameDocumentLibrary(SharePointSite site, SharePointDocumentLibrary docLib, SharePointDocumentLibrary newDocLib)
        {
            // Searches the given site and its sub-sites directly, without looking up a top-level
            // site first. The found library is changed in place, so every reference to it sees the
            // new name and path, and the newDocLib object itself is never put into the tree.
            SharePointEntity entity = GetDocLibOrFldrByPath(site, docLib.Path);
            if (entity is SharePointDocumentLibrary)
            {
                docLib = entity as SharePointDocumentLibrary;
                docLib.Name = newDocLib.Name;
                docLib.Path = newDocLib.Path;

                OnFolderStructureChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Renames the folder.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns></returns>
        public SharePointFolder RenameFolder(SharePointEntity entity, string folderName)
        {
            SharePointSite foundSite = GetSiteByUrl(entity.RootSiteUrl);
            if (foundSite != null)
            {
                SharePointEntity foundEntity = GetDocLibOrFldrByPath(foundSite, entity.Path);
                if (foundEntity is SharePointFolder)
                {
                    SharePointFolder folder = foundEntity as SharePointFolder;
                    // The old path is kept so that descendants' paths can be rewritten after the
                    // rename.
                    string oldPath = folder.Path;

                    // Keeps everything up to the last separator and appends the new name. If the
                    // path has no separator, LastIndexOf gives -1, the prefix is empty and the
                    // path becomes just folderName. FullName is rebuilt the same way.
                    folder.Path = folder.Path.Substring(0, folder.Path.LastIndexOf(resources._10085) + 1) +
                        folderName;
                    folder.Name = folderName;
                    folder.FullName = folder.FullName.Substring(0, folder.FullName.LastIndexOf(resources._10085) + 1) +
                        folderName;

                    // Update the child folders
                    UpdateChildFolderPath(folder, oldPath, folder.Path);

                    OnFolderStructureChanged(EventArgs.Empty);
                    // Returns the folder object held in the tree. Null means no folder matched; a
                    // path that matches a library also gives null.
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the document library.
        /// </summary>
        /// <param name="site">The site.</param>
        /// <param name="docLib">The doc lib.</param>
        public void DeleteDocumentLibrary(SharePointSite site, SharePointDocumentLibrary docLib)
        {
            SharePointEntity entity = GetDocLibOrFldrByPath(site, docLib.Path);
            if (entity is SharePointDocumentLibrary)
            {
                // The library is removed only from the given site's own list, using that list's
                // equality rules.
                site.DocumentLibraries.Remove(entity as SharePointDocumentLibrary);
                OnFolderStructureChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Deletes the folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void DeleteFolder(SharePointFolder folder)
        {
            SharePointSite foundSite = GetSiteByUrl(folder.RootSiteUrl);
            if (foundSite != null)
            {
                // The event is raised only when some list actually held the folder and it was
                // removed.
                if (RemoveFolder(foundSite, folder))
                {
                    OnFolderStructureChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns null when the root site is unknown or when no library or folder under it has
        /// entityUrl as its path, compared case-insensitively.
        /// </summary>
        public SharePointEntity FindDocumentLibraryOrFolder(string rootSiteUrl, string entityUrl)
        {
            SharePointSite site = GetSiteByUrl(rootSiteUrl);
            if (site != null)
            {
                return GetDocLibOrFldrByPath(site, entityUrl);
            }
            return null;
        }

        /// <summary>
        /// Raises the <see cref="E:FolderStructureChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnFolderStructureChanged(EventArgs e)
        {
            // A null e throws before any handler runs. Handlers run synchronously on the calling
            // thread, in the order they subscribed.
            ArgumentValidator.ValidateNotNull(e, "e");
            if (FolderStructureChanged != null)
            {
                FolderStructureChanged(this, e);
            }
        }

        private void AddSite(SharePointSite site)
        {
            lock (m_allSites)
            {
                // The site is appended without a duplicate check; UpdateOrAddSite checks for an
                // existing path before calling this.
                m_allSites.Add(site);
            }

            OnFolderStructureChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Searches depth-first through the site and its sub-sites, comparing paths
        /// case-insensitively, and returns the first match or null.
        /// </summary>
        private SharePointSite GetSiteByPath(SharePointSite site, string siteUrl)
        {
            if (site.Path.ToLower() == siteUrl.ToLower())
            {
                return site;
            }

            foreach (SharePointSite childSite in site.Sites)
            {
                if (childSite.Path.ToLower() == siteUrl.ToLower())
                {
                    return childSite;
                }

                SharePointSite found = GetSiteByPath(childSite, siteUrl);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        private SharePointSite GetSiteByUrl(string siteAbsoluteUrl)
        {
            lock (m_allSites)
            {
                // Only top-level sites are checked here; sub-sites are reached later through
                // GetSiteByPath or GetDocLibOrFldrByPath.
                foreach (SharePointSite site in m_allSites)
                {
                    if (site.Path.ToLower() == siteAbsoluteUrl)
                    {
                        return site;
                    }
                }
            }

            // Not found
            return null;
        }

        /// <summary>
        /// Search order is each library's own path, then that library's folder trees, then each
        /// sub-site recursively. The first match is returned.
        /// </summary>
        private SharePointEntity GetDocLibOrFldrByPath(SharePointSite site, string libUrl)
        {
            foreach (SharePointDocumentLibrary docLib in site.DocumentLibraries)
            {
                if (docLib.Path.ToLower() == libUrl.ToLower())
                {
                    return docLib;
                }

                foreach (SharePointFolder folder in docLib.Folders)
                {
                    SharePointFolder foundFolder = GetFolderByPath(folder, libUrl);
                    if (foundFolder != null)
                    {
                        return foundFolder;
                    }
                }
            }

            foreach (SharePointSite webSite in site.Sites)
            {
                SharePointEntity found = GetDocLibOrFldrByPath(webSite, libUrl);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Searches each library's top-level folders first, then their nested folders, then
        /// sub-sites recursively. It stops at the first list that contains the folder, as decided
        /// by Contains.
        /// </summary>
        private bool RemoveFolder(SharePointSite site, SharePointFolder folder)
        {
            foreach (SharePointDocumentLibrary docLib in site.DocumentLibraries)
            {
                if (docLib.Folders.Contains(folder))
                {
                    docLib.Folders.Remove(folder);
                    return true;
                }

                foreach (SharePointFolder childFoder in docLib.Folders)
                {
                    if (RemoveFolder(childFoder, folder))
                    {
                        return true;
                    }
                }
            }

            foreach (SharePointSite childSite in site.Sites)
            {
                if (RemoveFolder(childSite, folder))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the folder from the first descendant list that contains it and reports whether
        /// any removal happened.
        /// </summary>
        private bool RemoveFolder(SharePointFolder parent, SharePointFolder folder)
        {
            if (parent.ChildFolders.Contains(folder))
            {
                parent.ChildFolders.Remove(folder);
                return true;
            }

            foreach (SharePointFolder childFolder in parent.ChildFolders)
            {
                if (RemoveFolder(childFolder, folder))
                {
                    return true;
                }
            }

            return false;
        }

        private void UpdateChildFolderPath(SharePointFolder parent, string oldMatchPath, string newMatchPath)
        {
            foreach (SharePointFolder childFolder in parent.ChildFolders)
            {
                // String.Replace swaps every occurrence of the old path inside the child's path,
                // not only the leading one.
                childFolder.Path = childFolder.Path.Replace(oldMatchPath, newMatchPath);
                // FullName is rebuilt from the parent's FullName, which is already up to date
                // because each parent is handled before its children.
                childFolder.FullName = parent.FullName + resources._10085 + childFolder.Name;
                UpdateChildFolderPath(childFolder, oldMatchPath, newMatchPath);
            }
        }

        private SharePointFolder GetFolderByPath(SharePointFolder parent, string folderUrl)
        {
            // The folder itself is checked before its descendants, so a match higher in the tree
            // wins.
            if (parent.Path.ToLower() == folderUrl.ToLower())
            {
                return parent;
            }

            foreach (SharePointFolder folder in parent.ChildFolders)
            {
                SharePointFolder found = GetFolderByPath(folder, folderUrl);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
