/*
 * Keeps an in-memory tree of Box.net folders keyed by folder id and mirrors it into per-user
 * folder records in the data store. Init rebuilds the tree from stored records, which hold only
 * ids for parent and children. UpdateRootFolder replaces the tree and reconciles every stored
 * record. The create, delete, move, rename and index methods edit single nodes and rewrite only
 * the affected records. All mutations of the map happen under _lockObj, and each change except
 * ClearRootFolder and UpdateIndexAndRecord ends by raising FolderUpdated once the lock is
 * released.
 */
using System;
using Teldera.DataStore;
using System.Collections.Generic;
using Teldera.Plugin.DataSource.Boxnet.Api;
using log4net;
using Teldera.Plugin.DataSource.Boxnet.Entities;
using Teldera.Entities;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    /// <summary>
    /// Manage the folder structure of a boxnet connection.
    /// </summary>
    public class FolderStructureManager
    {
        /// <summary>
        /// All subfolders of root folders, key represents the id, value is folder.
        /// </summary>
        private readonly IDictionary<long, BoxnetFolder> _idToFolderMapping = new Dictionary<long, BoxnetFolder>();

        /// <summary>
        /// The authentication controller.
        /// </summary>
        private readonly AuthenticationController _authenticationController;

        /// <summary>
        /// Collects all records from this data source.
        /// </summary>
        private readonly DataStoreManager _dataStoreManager;

        /// <summary>
        /// Event that occurs after folder is updated.
        /// </summary>
        private EventHandler _folderUpdated;

        /// <summary>
        /// Lock.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Log system.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(FolderStructureManager));

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderStructureManager"/> class.
        /// </summary>
        /// <param name="authenticationController">The authentication controller.</param>
        /// <param name="dataStoreManager">The data store manager.</param>
        /// <exception cref="ArgumentNullException">If <see langword="null"/></exception>
        public FolderStructureManager(AuthenticationController authenticationController, DataStoreManager dataStoreManager)
        {
            // Both collaborators are used without further checks afterwards, so a null argument is
            // rejected here rather than failing later inside a lock.
            ArgumentValidator.ValidateNotNull(authenticationController, "authenticationController");
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");

            _authenticationController = authenticationController;
            _dataStoreManager = dataStoreManager;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Init()
        {
            // Records are stored per user email, so without a token there is nothing to load and
            // the map stays empty.
            if (_authenticationController.AuthToken != null)
            {
                IList<BoxnetFolderRecord> recorders = _dataStoreManager.Record.GetRecords<BoxnetFolderRecord>(_authenticationController.AuthToken.User.Email);

                if (recorders.Count > 0)
                {
                    // First pass registers every stored folder by id, so the second pass can
                    // resolve child and parent ids whatever order the records come back in.
                    foreach (BoxnetFolderRecord recorder in recorders)
                    {
                        lock (_lockObj)
                        {
                            // Keyed by recorder.Folder.Id while the second pass uses recorder.Id;
                            // SaveRecord and UpdateRecords set both from the same folder.Id, so
                            // they agree.
                            _idToFolderMapping[recorder.Folder.Id] = recorder.Folder;
                        }
                    }

                    foreach (BoxnetFolderRecord recorder in recorders)
                    {
                        // Stored folders are copies with no subfolders, so each child list is
                        // rebuilt from the record's ChildIds in their stored order.
                        IList<BoxnetFolder> children = new List<BoxnetFolder>();
                        foreach (long childId in recorder.ChildIds)
                        {
                            if (!_idToFolderMapping.ContainsKey(childId))
                            {
                                _Logger.ErrorFormat("[Data Missing] The subfolder({0}) of folder structure is missing.", childId);
                                // Stops the whole load at the first unknown child id, so records
                                // already processed keep their links and later records stay
                                // unlinked.
                                return;
                            }
                            children.Add(_idToFolderMapping[childId]);
                        }

                        _idToFolderMapping[recorder.Id].SubFolders = children;

                        if (recorder.ParentId != Helper.NULL_ID)
                        {
                            // Uses the indexer, so a ParentId other than NULL_ID that has no
                            // stored record throws KeyNotFoundException.
                            _idToFolderMapping[recorder.Id].Parent = _idToFolderMapping[recorder.ParentId];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when [folder updated].
        /// </summary>
        public event EventHandler FolderUpdated
        {
            add
            {
                // Lock-free subscribe: combine the handler with the delegate last read, and swap
                // it in only if the field still holds that delegate. Otherwise retry with the
                // value another thread wrote, so no concurrent add or remove is lost.
                EventHandler eh = _folderUpdated;
                EventHandler latest;
                do
                {
                    latest = eh;
                    EventHandler desired = (EventHandler)Delegate.Combine(latest, value);
                    eh = System.Threading.Interlocked.CompareExchange(ref _folderUpdated, desired, latest);
                }
                while (eh != latest);
            }
            remove
            {
                // Same compare-and-swap retry loop as add, using Delegate.Remove; removing a
                // handler that is not subscribed leaves the delegate unchanged.
                EventHandler eh = _folderUpdated;
                EventHandler latest;
                do
                {
                    latest = eh;
                    EventHandler desired = (EventHandler)Delegate.Remove(latest, value);
                    eh = System.Threading.Interlocked.CompareExchange(ref _folderUpdated, desired, latest);
                }
                while (eh != latest);
            }
        }

        /// <summary>
        /// Gets the root folder.
        /// </summary>
        /// <value>The root folder.</value>
        public BoxnetFolder RootFolder
        {
            get
            {
                lock (_lockObj)
                {
                    // The root is whatever folder is stored under id 0; null until Init or
                    // UpdateRootFolder has put one there.
                    return _idToFolderMapping.ContainsKey(0) ? _idToFolderMapping[0] : null;
                }
            }
        }

        /// <summary>
        /// Updates the root folder slient.
        /// </summary>
        public void UpdateRootFolderSlient()
        {
            // Raises FolderUpdated without changing the map or any record, so listeners can
            // re-read the current structure.
            OnFolderUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Updates the root folder.
        /// </summary>
        /// <param name="rootFolder">The root folder.</param>
        public void UpdateRootFolder(BoxnetFolder rootFolder)
        {
            ArgumentValidator.ValidateNotNull(rootFolder, "rootFolder");
            IDictionary<long, BoxnetFolder> newIdToFolderMapping = new Dictionary<long, BoxnetFolder>();
            IList<long> idsToBeRemove;

            lock (_lockObj)
            {
                // Snapshot of the current ids, taken before anything is removed, so the loop below
                // does not modify the dictionary it is enumerating.
                idsToBeRemove = new List<long>(_idToFolderMapping.Keys);
                // The tree is walked into a scratch map only to learn which ids the new tree
                // contains. Example: current ids {0,5,7} and new tree {0,5,9} remove 7, then the
                // overlay below sets 0, 5 and 9.
                Helper.BuildOrUpdateMapping(rootFolder, newIdToFolderMapping);

                // get the id list that should be removed.
                foreach (long id in idsToBeRemove)
                {
                    if (!newIdToFolderMapping.ContainsKey(id))
                    {
                        _idToFolderMapping.Remove(id);
                        _Logger.DebugFormat("[Update Local] The Id<{0}> is removed.", id);
                    }
                }
                // Overlays the new tree, replacing surviving entries with the new folder objects
                // and adding new ids, so the map ends up holding exactly the new tree's folders.
                Helper.BuildOrUpdateMapping(rootFolder, _idToFolderMapping);

                // update records and persist data.
                UpdateRecords();
            }

            // Raised after the lock is released, so handlers run without holding _lockObj.
            OnFolderUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Clears the root folder.
        /// </summary>
        public void ClearRootFolder()
        {
            lock (_lockObj)
            {
                // Only the in-memory map is cleared; stored records are untouched and no event is
                // raised.
                _idToFolderMapping.Clear();
            }
        }

        /// <summary>
        /// Creates a new folder.
        /// </summary>
        /// <param name="parentFolder">The parent folder where the created folder should be located in.</param>
        /// <param name="childFolder">The child folder that will be created.</param>
        /// <returns>The created folder.</returns>
        public BoxnetFolder CreateFolder(BoxnetFolder parentFolder, BoxnetFolder childFolder)
        {
            ArgumentValidator.ValidateNotNull(parentFolder, "parentFolder");
            ArgumentValidator.ValidateNotNull(childFolder, "childFolder");
            int insertPosition = 0;

            lock (_lockObj)
            {
                // Linear scan for the first sibling that BoxnetFolder.CompareTo ranks after the
                // child. Example: siblings ordered [a, c, e] and child d stop at index 2, giving
                // [a, c, d, e]; if no sibling ranks after it, the child is appended.
                for (; insertPosition < parentFolder.SubFolders.Count; insertPosition++)
                {
                    if (parentFolder.SubFolders[insertPosition].CompareTo(childFolder) > 0)
                    {
                        break;
                    }
                }
                // The child is linked into the parent's list and into the map, but only the child
                // itself is registered; its own subfolders are not added to the map.
                childFolder.Parent = parentFolder;
                var subFolders = parentFolder.SubFolders;
                subFolders.Insert(insertPosition, childFolder);
                parentFolder.SubFolders = subFolders;
                
                _idToFolderMapping[childFolder.Id] = childFolder;

                _Logger.DebugFormat("[Folder Created] The folder <{0}> is created in <{1}> folder.", childFolder.Name, parentFolder.Name);

                // update record.
                UpdateRecord(parentFolder);
                // The parent's existing record is rewritten to include the new child id, then a
                // new record is created for the child. UpdateRecord only logs if the parent has no
                // record.
                SaveRecord(childFolder);
            }

            // Returns the same child instance that was passed in, now linked to its parent.
            OnFolderUpdated(EventArgs.Empty);
            return childFolder;
        }

        /// <summary>
        /// Deletes the folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        public void DeleteFolder(long folderId)
        {
            IList<long> persistedIdsToDelete = new List<long>();

            lock (_lockObj)
            {
                // An unknown id only logs; nothing is changed and no event is raised.
                if (!_idToFolderMapping.ContainsKey(folderId))
                {
                    _Logger.ErrorFormat("[Data Missing] The id({0}) of folder structure is missing.", folderId);
                    return;
                }
                BoxnetFolder toBeDeleted = _idToFolderMapping[folderId];
                // Every folder whose child list contains the target is detached from it by list
                // equality, and each one's record is rewritten with the shorter ChildIds.
                foreach (BoxnetFolder folder in _idToFolderMapping.Values)
                {
                    if (folder.SubFolders.Contains(toBeDeleted))
                    {
                        var subFolders = folder.SubFolders;
                        subFolders.Remove(toBeDeleted);
                        folder.SubFolders = subFolders;
                        _Logger.DebugFormat("[Folder Removed] The folder <{0}> is deleted in <{1}> folder.", toBeDeleted.Name, folder.Name);

                        // update parent folder.
                        UpdateRecord(folder);
                    }
                }

                // The subtree is removed from the map first, collecting ids, and all their records
                // are then deleted in a single store call.
                DeleteFolderRecursively(toBeDeleted.Id, persistedIdsToDelete);
                DeleteIdsRecords(persistedIdsToDelete);
            }
            OnFolderUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Deletes the folder and its subfolders recursively.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="persistedIdsToDelete">The persisted ids to delete.</param>
        private void DeleteFolderRecursively(long id, IList<long> persistedIdsToDelete)
        {
            // Post-order walk: children are removed before their parent. Example: A containing B
            // containing C yields ids [C, B, A]. Every descendant must be in the map, or the
            // indexer throws KeyNotFoundException.
            BoxnetFolder folder = _idToFolderMapping[id];
            foreach (BoxnetFolder subFolder in folder.SubFolders)
            {
                DeleteFolderRecursively(subFolder.Id, persistedIdsToDelete);
            }
            _Logger.DebugFormat("[Folder Removed] The folder <{0}> is deleted.", folder.Name);
            _idToFolderMapping.Remove(id);

            persistedIdsToDelete.Add(id);
        }

        /// <summary>
        /// Renames the folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="newName">The new name.</param>
        public void RenameFolder(BoxnetFolder folder, string newName)
        {
            // The folder is edited in place. The map stores the same instances it hands out, so
            // the in-memory tree sees the new name at once; the record is then rewritten from it.
            lock (_lockObj)
            {
                folder.Name = newName;
                UpdateRecord(folder);
            }
            OnFolderUpdated(EventArgs.Empty);
        }

        /// <summary>
        /// Moves the folder.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        /// <returns>The movied folder.</returns>
        public BoxnetFolder MoveFolder(BoxnetFolder folder, BoxnetFolder destinationFolder)
        {
            ArgumentValidator.ValidateNotNull(folder, "folder");
            ArgumentValidator.ValidateNotNull(destinationFolder, "destinationFolder");
            
            // Resolves the id to the instance held in the map, so the tree is edited through that
            // object even if the caller passed a different copy.
            BoxnetFolder movedFolder = GetFolder(folder.Id);
            if (movedFolder == null)
            {
                _Logger.ErrorFormat("[Data Missing] The file<{0}> does't belong to any folder, please refresh to see it.", folder.Name);
                return null;
            }

            lock (_lockObj)
            {
                // Detaches the folder from every folder that lists it and persists each one. This
                // covers its previous parent without relying on the Parent property.
                foreach (BoxnetFolder child in _idToFolderMapping.Values)
                {
                    if (child.SubFolders.Contains(movedFolder))
                    {
                        var subFolders = child.SubFolders;
                        subFolders.Remove(movedFolder);
                        child.SubFolders = subFolders;
                        UpdateRecord(child);
                        _Logger.DebugFormat("[Folder Removed] The folder <{0}> is deleted in <{1}> folder.", movedFolder.Name, child.Name);
                    }
                }
                int insertPosition = 0;
                // Same ordered insertion scan as CreateFolder, so the destination's children keep
                // CompareTo order.
                for (; insertPosition < destinationFolder.SubFolders.Count; insertPosition++)
                {
                    if (destinationFolder.SubFolders[insertPosition].CompareTo(movedFolder) > 0)
                    {
                        break;
                    }
                }
                movedFolder.Parent = destinationFolder;
                var subFolders1 = destinationFolder.SubFolders;
                subFolders1.Insert(insertPosition, movedFolder);
                destinationFolder.SubFolders = subFolders1;

                // update records.
                UpdateRecord(movedFolder);
                // The moved folder's record gets its new ParentId and the destination's record its
                // new child id. The old parent was already saved in the loop above.
                UpdateRecord(destinationFolder);
            }
            OnFolderUpdated(EventArgs.Empty);

            return movedFolder;
        }

        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <returns></returns>
        public BoxnetFolder GetFolder(long folderId)
        {
            lock (_lockObj)
            {
                // A missing id logs an error and returns null, which MoveFolder relies on to
                // abort.
                if (!_idToFolderMapping.ContainsKey(folderId))
                {
                    _Logger.ErrorFormat("[Data Missing] The file<{0}> does't belong to any folder.", folderId);
                    return null;
                }
                else
                {
                    return _idToFolderMapping[folderId];
                }
            }
        }

        /// <summary>
        /// Updates the index and record.
        /// </summary>
        /// <param name="boxnetFolder">The boxnet folder.</param>
        public void UpdateIndexAndRecord(BoxnetFolder boxnetFolder)
        {
            ArgumentValidator.ValidateNotNull(boxnetFolder, "folder");

            // An id not yet in the map only logs and returns; nothing is indexed or persisted.
            if (!_idToFolderMapping.ContainsKey(boxnetFolder.Id))
            {
                _Logger.ErrorFormat("[Data Missing] The Id<{0}> of folder structure is missing.", boxnetFolder.Id);
                return;
            }

            lock (_lockObj)
            {
                // Only direct subfolders are registered and persisted; deeper descendants are
                // neither added to the map nor given records. Each child is created if no stored
                // record has its id, otherwise updated.
                foreach (BoxnetFolder subFolder in boxnetFolder.SubFolders)
                {
                    _idToFolderMapping[subFolder.Id] = subFolder;
                    BoxnetFolderRecord recorder = GetRecorderById(subFolder.Id);
                    if (recorder == null)
                    {
                        SaveRecord(subFolder);
                    }
                    else
                    {
                        UpdateRecord(subFolder);
                    }
                }
                // The parent record is rewritten last so its ChildIds reflect the subfolders just
                // registered. No FolderUpdated event follows.
                UpdateRecord(boxnetFolder);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:FolderUpdated"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnFolderUpdated(EventArgs e)
        {
            ArgumentValidator.ValidateNotNull(e, "e");
            // Handlers receive this manager as sender; with no subscribers nothing happens.
            if (_folderUpdated != null)
            {
                _folderUpdated(this, e);
            }
        }

        /// <summary>
        /// Saves the record.
        /// </summary>
        /// <param name="folder">The folder.</param>
        private void SaveRecord(BoxnetFolder folder)
        {
            ArgumentValidator.ValidateNotNull(folder, "folder");
            // Without a token nothing is stored and no error is logged.
            if (_authenticationController.AuthToken != null)
            {
                BoxnetFolderRecord newRecord = new BoxnetFolderRecord
                { 
                    Email = _authenticationController.AuthToken.User.Email,
                    Id = folder.Id,
                    ParentId = folder.Parent == null ? Helper.NULL_ID : folder.Parent.Id,
                    ChildIds = new List<long>(),
                    Key = Record.KEY_NOT_SET
                };
                foreach (BoxnetFolder subFolder in folder.SubFolders)
                {
                    newRecord.ChildIds.Add(subFolder.Id);
                }
                // The stored folder carries no subfolders, parent or files; structure lives only
                // in ParentId and ChildIds and is relinked by Init.
                newRecord.Folder = CopyFolderWithoutSubFolders(folder);
                _dataStoreManager.Record.CreateRecord(newRecord);
            }
        }

        /// <summary>
        /// Updates the record.
        /// </summary>
        /// <param name="folder">The folder.</param>
        private void UpdateRecord(BoxnetFolder folder)
        {
            ArgumentValidator.ValidateNotNull(folder, "folder");
            // Each call loads all of the user's records and scans them for this id.
            BoxnetFolderRecord recorder = GetRecorderById(folder.Id);

            if (recorder != null)
            {
                // ChildIds is rebuilt from scratch rather than patched, so removed children
                // disappear from the record.
                recorder.ChildIds = new List<long>();
                foreach (BoxnetFolder subFolder in folder.SubFolders)
                {
                    recorder.ChildIds.Add(subFolder.Id);
                }
                recorder.ParentId = (folder.Parent == null ? Helper.NULL_ID : folder.Parent.Id);
                recorder.Folder = CopyFolderWithoutSubFolders(folder);
                _dataStoreManager.Record.UpdateRecord(recorder);
            }
            else
            {
                // A folder with no stored record is only logged; no record is created here.
                _Logger.ErrorFormat("[Data Missing] The folder with id <{0}> and name <{1}> in the folder structure cannot be found.", folder.Id, folder.Name);
            }
        }

        /// <summary>
        /// Deletes the ids records.
        /// </summary>
        /// <param name="ids">The ids.</param>
        private void DeleteIdsRecords(IList<long> ids)
        {
            var toDelete = GetRecordersByIds(ids);
            // GetRecordersByIds returns an empty list when there is no token or no match, and the
            // store is then not called.
            if (toDelete != null && toDelete.Count > 0)
            {
                _dataStoreManager.Record.DeleteRecords(toDelete);
            }
        }

        /// <summary>
        /// Gets the recorder by id.
        /// </summary>
        /// <param name="recordId">The record id.</param>
        /// <returns>Recorder.</returns>
        private BoxnetFolderRecord GetRecorderById(long recordId)
        {
            if (_authenticationController.AuthToken != null)
            {
                // Linear search over every record of the user; returns the first record with a
                // matching Id, or null.
                IList<BoxnetFolderRecord> recorders = _dataStoreManager.Record.GetRecords<BoxnetFolderRecord>(_authenticationController.AuthToken.User.Email);
                foreach (BoxnetFolderRecord recorder in recorders)
                {
                    if (recorder.Id == recordId)
                    {
                        return recorder;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the recorders by ids.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns>Recorders.</returns>
        private IList<BoxnetFolderRecord> GetRecordersByIds(IList<long> ids)
        {
            IList<BoxnetFolderRecord> recorders = new List<BoxnetFolderRecord>();
            if (_authenticationController.AuthToken != null)
            {
                IList<BoxnetFolderRecord> records = _dataStoreManager.Record.GetRecords<BoxnetFolderRecord>(_authenticationController.AuthToken.User.Email);
                foreach (BoxnetFolderRecord recorder in records)
                {
                    // ids.Contains is a list scan, so the cost grows with records times ids.
                    if (ids.Contains(recorder.Id))
                    {
                        recorders.Add(recorder);
                    }
                }
            }

            return recorders;
        }

        /// <summary>
        /// Copies the folder without subfolders.(To make sure the seriailization is simple).
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>A new folder.</returns>
        private BoxnetFolder CopyFolderWithoutSubFolders(BoxnetFolder folder)
        {
            // Builds a detached copy for serialization: the scalar fields are copied, Parent is
            // null, and SubFolders and Files are new empty lists.
            BoxnetFolder newFolder = new BoxnetFolder();
            newFolder.SubFolders = new List<BoxnetFolder>();
            newFolder.Id = folder.Id;
            newFolder.Name = folder.Name;
            newFolder.UserId = folder.UserId;
            newFolder.Description = folder.Description;
            newFolder.Shared = folder.Shared;
            newFolder.SharedLink = folder.SharedLink;
            newFolder.Parent = null;
            newFolder.Updated = folder.Updated;
            newFolder.HasCollaborators = folder.HasCollaborators;
            newFolder.Tags = folder.Tags;
            newFolder.Files = new List<BoxnetFile>();
            newFolder.Permissions = folder.Permissions;
            return newFolder;
        }

        /// <summary>
        /// Updates the records.
        /// </summary>
        private void UpdateRecords()
        {
            // Without a token there is no email to key records by, so the map is left unpersisted
            // and only an error is logged.
            if (_authenticationController.AuthToken == null)
            {
                _Logger.ErrorFormat("[Auth Information Missing] The auth information is missing.");
                return;
            }

            IDictionary<long, BoxnetFolderRecord> mapping = new Dictionary<long, BoxnetFolderRecord>();

            // Re-entering _lockObj is allowed when called from UpdateRootFolder, because C# lock
            // is reentrant on the same thread.
            lock (_lockObj)
            {
                // build a record for every folder.
                foreach (BoxnetFolder folder in _idToFolderMapping.Values)
                {
                    // One fresh record per folder in the map, all marked KEY_NOT_SET until matched
                    // to a stored record below.
                    BoxnetFolderRecord record = new BoxnetFolderRecord();
                    record.Email = _authenticationController.AuthToken.User.Email;
                    record.Id = folder.Id;
                    record.ParentId = folder.Parent == null ? Helper.NULL_ID : folder.Parent.Id;
                    record.ChildIds = new List<long>();
                    record.Key = Record.KEY_NOT_SET;
                    foreach (BoxnetFolder subFolder in folder.SubFolders)
                    {
                        record.ChildIds.Add(subFolder.Id);
                    }
                    record.Folder = CopyFolderWithoutSubFolders(folder);
                    mapping[record.Id] = record;
                }

                // delete redundancy records.
                IList<BoxnetFolderRecord> persistedFolders = _dataStoreManager.Record.GetRecords<BoxnetFolderRecord>(_authenticationController.AuthToken.User.Email);
                if (persistedFolders != null && persistedFolders.Count > 0)
                {
                    var persistedRecordsToBeDeleted = new List<BoxnetFolderRecord>();
                    var persistedRecordsToBeUpdated = new List<BoxnetFolderRecord>();
                    var persistedRecordsToBeCreate = new List<BoxnetFolderRecord>();

                    // get persisted folders that should be deleted
                    foreach (BoxnetFolderRecord persistedFolder in persistedFolders)
                    {
                        // Reconciles against storage: stored ids absent from the map are deleted;
                        // stored ids present in the map take over the stored Key and are updated.
                        // Example: map {0,5,9} and stored {0,5,7} delete 7 and update 0 and 5.
                        if (!_idToFolderMapping.ContainsKey(persistedFolder.Id))
                        {
                            persistedRecordsToBeDeleted.Add(persistedFolder);
                        }
                        else
                        {
                            // mapping holds an entry for every key of _idToFolderMapping, so this
                            // lookup succeeds whenever the check above found the id.
                            mapping[persistedFolder.Id].Key = persistedFolder.Key;
                            persistedRecordsToBeUpdated.Add(mapping[persistedFolder.Id]);
                        }
                    }

                    // get records that should be created
                    foreach (long key in mapping.Keys)
                    {
                        // Records still KEY_NOT_SET matched no stored record, so they are created;
                        // in the example above that is id 9.
                        if (mapping[key].Key == Record.KEY_NOT_SET)
                        {
                            persistedRecordsToBeCreate.Add(mapping[key]);
                        }
                    }

                    // update
                    _dataStoreManager.Record.DeleteRecords(persistedRecordsToBeDeleted);
                    // Deletes run before updates and creates, each as one batch call.
                    _dataStoreManager.Record.UpdateRecords(persistedRecordsToBeUpdated);
                    _dataStoreManager.Record.CreateRecords(persistedRecordsToBeCreate);
                }
                else
                {
                    // With no stored records, every folder in the map is created as new.
                    _dataStoreManager.Record.CreateRecords(mapping.Values);
                }
            }
        }
    }
}
