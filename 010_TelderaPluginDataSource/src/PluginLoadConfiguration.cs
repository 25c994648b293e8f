using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Teldera.Plugin.DataSource
{
    /// <summary>
    /// Plugin Enabled Status.
    /// </summary>
    public enum PluginStatus {
        Enabled,   // Enabled 
        Disabled,  // Disabled
        /// <summary>
        /// Set when the plugin reports that it is not loadable yet. The loader does not load it
        /// again on the next start unless the stored status is ignored.
        /// </summary>
        PeningSetup// Unable to set up at the moment.
    }

    /// <summary>
    /// Plugin load configuration.
    /// </summary>
    [Serializable]
    public class PluginLoadConfiguration : ISerializable
    {
        /// <summary>
        /// Dictionary of plugin's Load state.
        /// </summary>
        private readonly Dictionary<string, PluginStatus> pluginStatusDict = new Dictionary<string, PluginStatus>();
        /// <summary>
        /// List of directories which will be deleted.
        /// </summary>
        private readonly List<string> directoriesToDelete = new List<string>();

        #region Constructors

        /// <summary>
        /// Create an instane of PluginLoadConfiguration.
        /// </summary>
        public PluginLoadConfiguration()
        {
        }

        /// <summary>
        /// Create an instance of PluginLoadConfiguration from SerializationInfo. 
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        protected PluginLoadConfiguration(SerializationInfo info, StreamingContext context)
        {
            // Each field is read separately, so data saved without one of the entries still loads,
            // leaving that entry at its empty default.
            try {
                pluginStatusDict = (Dictionary<string, PluginStatus>)info.GetValue("pluginStatusDict", typeof(Dictionary<string, PluginStatus>));
            }
            catch (SerializationException) {
                // if entry does not exist, use empty dictionary
            }
            try {
                directoriesToDelete = (List<string>)info.GetValue("directoriesToDelete", typeof(List<string>));
            }
            catch (SerializationException) {
                // if entry does not exist, use empty list
            }
        }

        #endregion

        /// <summary>
        /// Return the plugins' Load states.
        /// Access with plugin Guid.
        /// </summary>
        public IDictionary<string, PluginStatus> PluginStatuses
        {
            // The live dictionary is returned, so the loader's changes go straight into the object
            // that it later saves.
            get { return pluginStatusDict; }
        }

        /// <summary>
        /// Return directories which will be deleted.
        /// </summary>
        public List<string> DirectoriesToDelete
        {
            get { return directoriesToDelete; }
        }

        #region ISerializable implement

        /// <summary>
        /// This method is required to implement ISerializable.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("pluginStatusDict", pluginStatusDict);
            info.AddValue("directoriesToDelete", directoriesToDelete);
        }

        #endregion
    }
}
