/*
 * Uploads descriptions and tags for files and folders in the background, retrying failures through
 * ten tiers. Each array holds one dictionary per retry tier, keyed by item id. Add writes to tier
 * 0, and a failed upload copies the entry into the next tier. A Windows Forms timer ticks every 5
 * seconds and runs UploadTags, which drains the tiers in order. lock(this) guards the dictionaries
 * and the running flag, and Dispose stops the timer and makes a running pass quit at its next loop
 * step.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using log4net;
using Teldera.Plugin.DataSource.Boxnet.Api;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.Boxnet
{
    public class TagsUploader : IDisposable
    {
        /// <summary>
        /// Number of tiers, and so the most attempts an entry gets; an entry failing in the last
        /// tier (index 9) is not requeued.
        /// </summary>
        private const int MAX_COUNT_RETRY = 10;

        private static readonly ILog log = LogManager.GetLogger(typeof(TagsUploader));
        
        /// <summary>
        /// Array index is the retry tier; Add and requeueing write all three maps for an id
        /// together.
        /// </summary>
        private readonly IDictionary<long, IList<string>>[] tagsAndAuthTokenInfo = new IDictionary<long, IList<string>>[MAX_COUNT_RETRY];
        private readonly IDictionary<long, string>[] descriptionAndAuthTokenInfo = new IDictionary<long, string>[MAX_COUNT_RETRY];
        private readonly IDictionary<long, Target>[] targetAndAuthTokenInfo = new IDictionary<long, Target>[MAX_COUNT_RETRY];
        /// <summary>
        /// Set while a pass runs, so a tick arriving meanwhile returns at once instead of starting
        /// a second pass.
        /// </summary>
        private bool taskRunning = false;
        private bool stopTask = false;
        private readonly AuthenticationController authenticationController;
        private readonly Timer timer;

        public TagsUploader(AuthenticationController authenticationController)
        {
            ArgumentValidator.ValidateNotNull(authenticationController, "authenticationController");

            this.authenticationController = authenticationController;

            for (int i = 0; i < MAX_COUNT_RETRY; i++)
            {
                this.targetAndAuthTokenInfo[i] = new Dictionary<long, Target>();
                this.tagsAndAuthTokenInfo[i] = new Dictionary<long, IList<string>>();
                this.descriptionAndAuthTokenInfo[i] = new Dictionary<long, string>();
            }

            this.timer = new Timer();
            this.timer.Tick += delegate
            {
                lock (this)
                {
                    if (taskRunning)
                    {
                        return;
                    }

                    taskRunning = true;
                }

                // Runs outside the lock so Add is not held up while the network calls are made.
                UploadTags();

                lock (this)
                {
                    taskRunning = false;
                }
            };
            this.timer.Interval = 5000;
            this.timer.Start();
        }

        public void Dispose()
        {
            this.stopTask = true;
            this.timer.Stop();
        }

        /// <summary>
        /// A repeated id in tier 0 replaces the earlier target, tags and description rather than
        /// queueing a second upload; entries in later tiers are untouched.
        /// </summary>
        public void Add(Target target, long id, IList<string> tags, string description)
        {
            lock (this)
            {
                this.targetAndAuthTokenInfo[0][id] = target;
                this.tagsAndAuthTokenInfo[0][id] = tags;
                this.descriptionAndAuthTokenInfo[0][id] = description;
            }
        }

        private void UploadTags()
        {
            int retryCycle = 0;
            // retryCycle advances only when the current tier is empty, so each tier drains before
            // the next. Example: an item that always fails is taken from tier 0, copied to tier 1
            // and removed; once tier 0 is empty, tier 1 is tried, and so on, giving ten attempts
            // in one pass.
            while (retryCycle < MAX_COUNT_RETRY)
            {
                if (this.stopTask)
                {
                    return;
                }
                
                long id = 0;
                Target target = Target.File;
                IList<string> tags = null;
                string description = null;

                lock (this)
                {
                    if (this.tagsAndAuthTokenInfo[retryCycle].Count == 0)
                    {
                        retryCycle++;
                        continue;
                    }
                    
                    // Takes only the first key and leaves the loop; the item is then processed
                    // outside the lock.
                    foreach (long key in this.tagsAndAuthTokenInfo[retryCycle].Keys)
                    {
                        id = key;
                        target = this.targetAndAuthTokenInfo[retryCycle][id];
                        tags = this.tagsAndAuthTokenInfo[retryCycle][id];
                        description = this.descriptionAndAuthTokenInfo[retryCycle][id];
                        break;
                    }
                }

                bool add_success = true;

                // An empty description or empty tag list is skipped and does not count as a
                // failure.
                if (!StringUtility.IsNullOrEmpty(description))
                {
                    try
                    {
                        BoxnetApi.SetDescription(this.authenticationController.AuthToken.Token, target, id, description);
                    }
                    catch (Exception e)
                    {
                        log.Error(String.Format("Unable to set description for file/folder: '{0}' going to retry cycle {1}.", id, retryCycle), e);
                        add_success = false;
                    }
                }

                if (tags.Count > 0)
                {
                    try
                    {
                        BoxnetApi.SetTags(this.authenticationController.AuthToken.Token, target, id, tags);
                    }
                    catch (Exception e)
                    {
                        log.Error(String.Format("Unable to set tags for file/folder: '{0}' going to retry cycle {1}.", id, retryCycle), e);
                        add_success = false;
                    }
                }

                // Either call failing requeues the description and the tags together, so a part
                // that succeeded is sent again on retry.
                if (!add_success)
                {
                    if (retryCycle + 1 < MAX_COUNT_RETRY)
                    {
                        lock (this)
                        {
                            this.targetAndAuthTokenInfo[retryCycle + 1][id] = target;
                            this.tagsAndAuthTokenInfo[retryCycle + 1][id] = tags;
                            this.descriptionAndAuthTokenInfo[retryCycle + 1][id] = description;
                        }
                    }
                }

                // Removed whether or not the send worked, unless Add replaced the entry meanwhile.
                // The target entry is left in place and overwritten if the same id comes back.
                lock (this)
                {
                    if (ReferenceEquals(this.tagsAndAuthTokenInfo[retryCycle][id], tags)
                        && this.descriptionAndAuthTokenInfo[retryCycle][id] == description
                        && Equals(this.targetAndAuthTokenInfo[retryCycle][id], target))
                    {
                        this.tagsAndAuthTokenInfo[retryCycle].Remove(id);
                        this.descriptionAndAuthTokenInfo[retryCycle].Remove(id);
                    }
                }
            }
        }
    }
}
