/*
 * Wraps another ITagDAO with an in-memory cache that maps tag names to Tag objects, ignoring case.
 * The cache is filled from the inner DAO at construction and filled again whenever the locking
 * manager reports a rolled-back transaction. Reads by name, by filter and of all tags are answered
 * from the cache alone, while reads by id go straight to the inner DAO. Writes go to the inner DAO
 * first and then patch the cache. Every cache access runs inside the locking manager's events
 * lock, and event subscriptions are forwarded to the inner DAO.
 */
using System;
using System.Collections.Generic;
using Teldera.DataStore.Locking;
using Teldera.Entities;
using Teldera.Search;
using Teldera.Utility;
using Teldera.Utility.Entities;

namespace Teldera.DataStore
{
    /// <summary>
    /// DAO for related Tag entities.
    /// This class adds a caching mechanism of the related Tag entities.
    /// </summary>
    public class CachedRelatedTagDAOs : ITagDAO
    {
        private readonly ITagDAO m_TagDAO;
        /// <summary>
        /// Keyed by Tag.Name with a case-insensitive comparer, so "Work" and "work" share one entry
        /// and a later write for either replaces the earlier one.
        /// </summary>
        private readonly IDictionary<string, Tag> m_TagCache =
            new Dictionary<string, Tag>(CaseInsensitiveStringComparer.Instance);
        private readonly LockingManager m_LockingManager;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tagDAO">An <see cref="ITagDAO"/>.</param>
        /// <param name="lockingManager">A <see cref="LockingManager"/>.</param>
        public CachedRelatedTagDAOs(ITagDAO tagDAO, LockingManager lockingManager)
        {
            ArgumentValidator.ValidateNotNull(tagDAO, "tagDAO");
            ArgumentValidator.ValidateNotNull(lockingManager, "lockingManager");

            m_TagDAO = tagDAO;
            m_LockingManager = lockingManager;
            // After a rollback the cached tags may no longer match persistence, so the cache is
            // rebuilt from the inner DAO, this time asking to keep existing references.
            m_LockingManager.TransactionRollbacked += (sender, e) => LoadAllRelatedTagEntities(true);

            // Fills the cache once up front; with false there are no old entries to carry over.
            LoadAllRelatedTagEntities(false);
        }

        #region ITagDAO Members

        public event EventHandler<TagsCreatedEventArgs> TagsCreated
        {
            add { m_TagDAO.TagsCreated += value; }
            remove { m_TagDAO.TagsCreated -= value; }
        }

        public event EventHandler<TagsUpdatedEventArgs> TagsUpdated
        {
            add { m_TagDAO.TagsUpdated += value; }
            remove { m_TagDAO.TagsUpdated -= value; }
        }

        public event EventHandler<TagsDeletedEventArgs> TagsDeleted
        {
            add { m_TagDAO.TagsDeleted += value; }
            remove { m_TagDAO.TagsDeleted -= value; }
        }

        /// <summary>
        /// Rebuilds the cache from the inner DAO's GetAllTags under the lock; when
        /// preserveReferences is true, a snapshot of the old entries and the reloaded cache are
        /// both passed to EntityUtility.ReplaceNewEntities afterwards.
        /// </summary>
        private void LoadAllRelatedTagEntities(bool preserveReferences)
        {
            using (CreateLock())
            {
                IDictionary<string, Tag> oldCache = null;
                if (preserveReferences)
                {
                    // The snapshot must be taken before Clear, since Clear empties the very
                    // dictionary it copies.
                    oldCache = new Dictionary<string, Tag>(m_TagCache, CaseInsensitiveStringComparer.Instance);
                }

                m_TagCache.Clear();
                IList<Tag> tags = m_TagDAO.GetAllTags();
                foreach (Tag tag in tags)
                {
                    m_TagCache[tag.Name] = tag;
                }

                if (preserveReferences)
                {
                    EntityUtility.ReplaceNewEntities(oldCache, m_TagCache);
                }
            }
        }

        public void CreateTags(IEnumerable<Tag> tags)
        {
            ArgumentValidator.ValidateList(tags, "tags");
            EntitiesValidator.CheckTags(tags);

            IList<Tag> tagsToCreate = new List<Tag>();
            using (CreateLock())
            {
                foreach (Tag tag in tags)
                {
                    // Cached names skip the inner DAO: the caller's tag takes the cached Key and
                    // is marked persisted. For example, creating "a" and "b" while "A" is cached
                    // sends only "b" on.
                    if (m_TagCache.ContainsKey(tag.Name))
                    {
                        tag.Key = m_TagCache[tag.Name].Key;
                        tag.WasPersisted = true;
                    }
                    else
                        tagsToCreate.Add(tag);
                }

                // The cache is updated only after the inner create returns, so a throwing create
                // leaves it unchanged, and two new tags with one name in the same call both reach
                // the inner DAO.
                m_TagDAO.CreateTags(tagsToCreate);
                foreach(Tag tagCreated in tagsToCreate)
                {
                    m_TagCache[tagCreated.Name] = tagCreated;
                }
            }
        }

        private IDisposable CreateLock()
        {
            return m_LockingManager.CreateEventsLock();
        }

        public IList<Tag> GetTags(IEnumerable<long> ids)
        {
            return m_TagDAO.GetTags(ids);
        }

        public IList<Tag> GetTagsByName(IEnumerable<string> names)
        {
            IList<Tag> tags = new List<Tag>();
            using (CreateLock())
            {
                foreach (string name in names)
                {
                    // Null names and names not cached are skipped, so the result can be shorter
                    // than the input.
                    if (name != null && m_TagCache.ContainsKey(name))
                    {
                        tags.Add(m_TagCache[name]);
                    }
                }

                return tags;
            }
        }

        public IList<Tag> GetTagsByFilter(StringFilter filter)
        {
            IList<Tag> tags = new List<Tag>();
            using (CreateLock())
            {
                foreach (Tag tag in m_TagCache.Values)
                {
                    if (filter.IsFilterSatisfied(tag.Name))
                    {
                        tags.Add(tag);
                    }
                }

                return tags;
            }
        }

        public IList<Tag> GetAllTags()
        {
            using (CreateLock())
            {
                // A fresh list is returned, so callers may change it without touching the cache,
                // though its Tag objects are the cached instances.
                return new List<Tag>(m_TagCache.Values);
            }
        }

        public void UpdateTags(IEnumerable<Tag> oldTags, IEnumerable<Tag> newTags)
        {
            using (CreateLock())
            {
                // The inner update runs first; if it throws, the cache is not touched.
                m_TagDAO.UpdateTags(oldTags, newTags);

                IEnumerator<Tag> oldTagsEnum = oldTags.GetEnumerator();
                IEnumerator<Tag> newTagsEnum = newTags.GetEnumerator();

                // Old and new tags are paired by position, stopping at the shorter sequence. Old
                // "x" paired with new "y" removes "x" and caches "y"; an old name not in the cache
                // leaves its new tag uncached.
                while (oldTagsEnum.MoveNext() && newTagsEnum.MoveNext())
                {
                    string name = oldTagsEnum.Current.Name;
                    if (m_TagCache.ContainsKey(name))
                    {
                        m_TagCache.Remove(name);
                        Tag newTag = newTagsEnum.Current;
                        string newName = newTag.Name;
                        m_TagCache[newName] = newTag;
                    }
                }
            }
        }

        public void DeleteTags(IEnumerable<Tag> tags)
        {
            using (CreateLock())
            {
                m_TagDAO.DeleteTags(tags);

                foreach (Tag tag in tags)
                {
                    string name = tag.Name;
                    if (m_TagCache.ContainsKey(name))
                    {
                        // The cached instance, which may differ from the object passed in, is
                        // flagged as not persisted before it is removed.
                        EntityUtility.SetPersistenceFlag(m_TagCache[name], false);
                        m_TagCache.Remove(name);
                    }
                }
            }
        }

        public void Dispose()
        {
            m_TagDAO.Dispose();
        }

        #endregion
    }
}
