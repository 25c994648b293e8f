/*
 * Discovers plugins in the subdirectories of a plugins folder, loads each plugin's assembly as
 * named in its manifest, creates its plugin and installer types, and tracks them in dictionaries
 * keyed mostly by the plugin guid. Init reads the saved load configuration from the data store,
 * calls LoadPlugin for each subdirectory, then raises PluginsLoadCompleted. ScanForNewPlugins
 * repeats this for directories not yet recorded. Enabled plugins go through the private
 * LoadPlugin(T), which loads declared dependencies, calls the overridable InitializePlugin and
 * raises PluginLoaded; UnloadPlugin reverses this through DestroyPlugin. Status changes are
 * written back to the data store, and Dispose unloads everything, disposes icons and frees native
 * library handles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;

using Wintellect.PowerCollections;

using Teldera.DataStore;
using Teldera.PluginInstallUtility;
using Teldera.Utility;
using Teldera.Utility.FrameworkEnvironment;
using Teldera.UI.Controls;

namespace Teldera.Plugin.DataSource
{
    /// <summary>
    /// Base Plugin Loader.
    /// </summary>
    /// <typeparam name="T">Plugin type </typeparam>
    public class BasePluginLoader<T> : IDisposable where T : IDataSourcePlugin
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BasePluginLoader<T>));

        /// <summary>
        /// Plugin dictionary including only loaded plugins.
        /// </summary>
        private readonly IDictionary<string, T> loadedPluginDict;
        /// <summary>
        /// Dictionary of native libraries.
        /// </summary>
        private readonly IDictionary<string, IList<IntPtr>> nativeLibraryHandleDict;
        /// <summary>
        /// Dictionary of plugin installers.
        /// </summary>
        private readonly IDictionary<string, IPluginInstaller> pluginInstallerDict;
        /// <summary>
        /// Plugin dictionary including all plugins.
        /// </summary>
        private readonly IDictionary<string, T> pluginDict;
        /// <summary>
        /// Plugin information dictionary.
        /// </summary>
        private readonly IDictionary<string, PluginInfo> pluginInfoDict;
        /// <summary>
        /// Plugin attribute dictionary
        /// </summary>
        private readonly IDictionary<string, PluginAttribute> pluginAttributeDict;
        /// <summary>
        /// Assembly guid dictionary.
        /// </summary>
        private readonly IDictionary<string, string> assemblyGuidDict;
        /// <summary>
        /// Plugin directory dictionary.
        /// </summary>
        private readonly Dictionary<string, string> pluginDirectoryDict;
        /// <summary>
        /// Plugin icon dictionary.
        /// </summary>
        private readonly Dictionary<string, Icon> pluginIconDict;
        /// <summary>
        /// Manifest reader.
        /// </summary>
        private readonly ManifestReader manifestReader;

        /// <summary>
        /// Data store to manage.
        /// </summary>
        private DataStoreManager dataStoreManager;
        /// <summary>
        /// Plugin load configuration.
        /// </summary>
        private PluginLoadConfiguration pluginLoadConfiguration;
        /// <summary>
        /// Plugin directory.
        /// </summary>
        private string pluginDirectory;
        /// <summary>
        /// Ignore plugin enabled status.
        /// </summary>
        private readonly bool ignorePluginLoadConfig;

        /// <summary>
        /// Plugin loaded.
        /// </summary>
        private EventHandler<PluginEventArgs<T>> pluginLoaded;
        /// <summary>
        /// Plugin unloaded.
        /// </summary>
        private EventHandler<PluginEventArgs<T>> pluginUnloaded;
        /// <summary>
        /// Plugin destroyed.
        /// </summary>
        private EventHandler<PluginEventArgs<T>> pluginDestroyed;
        /// <summary>
        /// Plugins load completed.
        /// </summary>
        private EventHandler pluginLoadCompleted;

        /// <summary>
        /// Create an instance of BasePluginLoader.
        /// </summary>
        public BasePluginLoader()
            : base()
        {
            // Most dictionaries are keyed by the guid from the plugin's PluginAttribute. The
            // exceptions are assemblyGuidDict, keyed by assembly path, and pluginAttributeDict,
            // keyed by the manifest's plugin type name. pluginIconDict also holds resized copies
            // under composite keys built by GetPluginIcon.
            this.loadedPluginDict = new Dictionary<string, T>();
            this.pluginDict = new Dictionary<string, T>();
            this.assemblyGuidDict = new Dictionary<string, string>();
            this.manifestReader = new ManifestReader();
            this.nativeLibraryHandleDict = new Dictionary<string, IList<IntPtr>>();
            this.pluginInfoDict = new Dictionary<string, PluginInfo>();
            this.pluginAttributeDict = new Dictionary<string, PluginAttribute>();
            this.pluginDirectoryDict = new Dictionary<string, string>();
            this.pluginInstallerDict = new Dictionary<string, IPluginInstaller>();
            this.pluginIconDict = new Dictionary<string, Icon>();
        }

        /// <summary>
        /// Create an instance of BasePluginLoader.
        /// </summary>
        /// <param name="ignorePluginStatus">bool</param>
        public BasePluginLoader(bool ignorePluginStatus)
            : this()
        {
           // When true, LoadPlugin(string) loads a plugin even if the saved configuration marks it
           // Disabled or PeningSetup.
           this.ignorePluginLoadConfig = ignorePluginStatus;
        }

        /// <summary>
        /// Return Plugin Enabled Status Map.
        /// </summary>
        public IDictionary<string, PluginStatus> PluginStatuses
        {
            // Valid only after Init, because pluginLoadConfiguration stays unassigned until then.
            get { return Algorithms.ReadOnly(pluginLoadConfiguration.PluginStatuses); }
        }

        /// <summary>
        /// Plugin Dictionary(Loaded).
        /// </summary>
        public IDictionary<string, T> LoadedPlugins
        {
            // Exposed through Algorithms.ReadOnly so callers cannot add or remove entries in the
            // loader's own dictionary.
            get { return Algorithms.ReadOnly(loadedPluginDict); }
        }

        /// <summary>
        /// Plugin Dictionary(All)
        /// </summary>
        public IDictionary<string, T> AllPlugins
        {
            // Holds every discovered plugin instance, whether or not it passed LoadPlugin(T);
            // LoadedPlugins holds only the initialized ones.
            get { return Algorithms.ReadOnly(pluginDict); }
        }

        /// <summary>
        /// Return the plugins' Attribute.
        /// Access with Plugin Full Name. (AssemblyName + Namespace + ClassName)
        /// </summary>
        public IDictionary<string, PluginAttribute> PluginAttributes
        {
            // The key is the manifest's Plugin entry, which LoadPlugin(T) looks up through the
            // instance's runtime type FullName, so the two must match.
            get { return Algorithms.ReadOnly(pluginAttributeDict); }
        }

        /// <summary>
        /// Return the plugin information.
        /// </summary>
        public IDictionary<string, PluginInfo> PluginInfos
        {
            get { return Algorithms.ReadOnly(pluginInfoDict); }
        }

        /// <summary>
        /// Return Data Store Manager.
        /// </summary>
        protected DataStoreManager DataStoreManager
        {
            get { return dataStoreManager; }
        }

        #region Events

        /// <summary>
        /// Plugin loaded.
        /// </summary>
        public event EventHandler<PluginEventArgs<T>> PluginLoaded
        {
            // Lock-free subscription: combine the current delegate with the new handler and
            // publish the result with CompareExchange.
            add
            {
                EventHandler<PluginEventArgs<T>> oldevent;
                EventHandler<PluginEventArgs<T>> handler = this.pluginLoaded;
                do
                {
                    oldevent = handler;
                    EventHandler<PluginEventArgs<T>> newevent = (EventHandler<PluginEventArgs<T>>)Delegate.Combine(oldevent, value);
                    // CompareExchange returns the value it found in the field. If that differs
                    // from oldevent, another thread changed the field meanwhile, and the loop
                    // retries from that newer value so no handler is lost.
                    handler = Interlocked.CompareExchange(ref this.pluginLoaded, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }
            // Same compare-and-swap loop, using Delegate.Remove to drop the handler.
            remove
            {
                EventHandler<PluginEventArgs<T>> oldevent;
                EventHandler<PluginEventArgs<T>> handler = this.pluginLoaded;
                do
                {
                    oldevent = handler;
                    EventHandler<PluginEventArgs<T>> newevent = (EventHandler<PluginEventArgs<T>>)Delegate.Remove(oldevent, value);
                    handler = Interlocked.CompareExchange(ref this.pluginLoaded, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }            
        }

        /// <summary>
        /// Plugin unloaded.
        /// </summary>
        public event EventHandler<PluginEventArgs<T>> PluginUnloaded
        {
            // Same compare-and-swap subscription loop as PluginLoaded.
            add
            {
                EventHandler<PluginEventArgs<T>> oldevent;
                EventHandler<PluginEventArgs<T>> handler = this.pluginUnloaded;
                do
                {
                    oldevent = handler;
                    EventHandler<PluginEventArgs<T>> newevent = (EventHandler<PluginEventArgs<T>>)Delegate.Combine(oldevent, value);
                    handler = Interlocked.CompareExchange(ref this.pluginUnloaded, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }
            remove
            {
                EventHandler<PluginEventArgs<T>> oldevent;
                EventHandler<PluginEventArgs<T>> handler = this.pluginUnloaded;
                do
                {
                    oldevent = handler;
                    EventHandler<PluginEventArgs<T>> newevent = (EventHandler<PluginEventArgs<T>>)Delegate.Remove(oldevent, value);
                    handler = Interlocked.CompareExchange(ref this.pluginUnloaded, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }     
        }

        /// <summary>
        /// Plugin destroyed.
        /// </summary>
        public event EventHandler<PluginEventArgs<T>> PluginDestroyed
        {
            // Same compare-and-swap subscription loop as PluginLoaded.
            add
            {
                EventHandler<PluginEventArgs<T>> oldevent;
                EventHandler<PluginEventArgs<T>> handler = this.pluginDestroyed;
                do
                {
                    oldevent = handler;
                    EventHandler<PluginEventArgs<T>> newevent = (EventHandler<PluginEventArgs<T>>)Delegate.Combine(oldevent, value);
                    handler = Interlocked.CompareExchange(ref this.pluginDestroyed, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }
            remove
            {
                EventHandler<PluginEventArgs<T>> oldevent;
                EventHandler<PluginEventArgs<T>> handler = this.pluginDestroyed;
                do
                {
                    oldevent = handler;
                    EventHandler<PluginEventArgs<T>> newevent = (EventHandler<PluginEventArgs<T>>)Delegate.Remove(oldevent, value);
                    handler = Interlocked.CompareExchange(ref this.pluginDestroyed, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }
        }

        /// <summary>
        /// All plugins load completed.
        /// </summary>
        public event EventHandler PluginsLoadCompleted
        {
            // Same compare-and-swap subscription loop as PluginLoaded, for the non-generic
            // handler.
            add
            {
                EventHandler oldevent;
                EventHandler handler = this.pluginLoadCompleted;
                do
                {
                    oldevent = handler;
                    EventHandler newevent = (EventHandler)Delegate.Combine(oldevent, value);
                    handler = Interlocked.CompareExchange(ref this.pluginLoadCompleted, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }
            remove
            {
                EventHandler oldevent;
                EventHandler handler = this.pluginLoadCompleted;
                do
                {
                    oldevent = handler;
                    EventHandler newevent = (EventHandler)Delegate.Remove(oldevent, value);
                    handler = Interlocked.CompareExchange(ref this.pluginLoadCompleted, newevent, oldevent);
                }
                while (!object.ReferenceEquals(handler, oldevent));
            }
        }

        #endregion

        /// <summary>
        /// Return the directory of plugin.
        /// </summary>
        /// <param name="guid">Plugin's Guid</param>
        /// <returns>Plugin Directory of the assembly</returns>
        public string GetPluginDirectory(string guid)
        {
            // The dictionary indexer throws KeyNotFoundException for a guid that was never
            // registered or whose directory entry was removed by UninstallPlugin or
            // DeleteDirectory.
            return pluginDirectoryDict[guid];
        }

        #region Plugin Operations

        /// <summary>
        /// Initialize Plugin Loader.
        /// </summary>
        /// <param name="dataStoreManager">Data store manager</param>
        /// <param name="pluginsDirectory">Plugins directory</param>
        /// <exception cref="ArgumentException">
        /// pluginsDirectory does not exist.
        /// </exception>
        public void Init(DataStoreManager dataStoreManager, string pluginsDirectory)
        {
            // Init must run before any other operation, because it assigns dataStoreManager,
            // pluginDirectory and pluginLoadConfiguration, which the other methods use unchecked.
            ArgumentValidator.ValidateNotNull(dataStoreManager, "dataStoreManager");

            if (!Directory.Exists(pluginsDirectory)) {
                throw new ArgumentException(
                    String.Format("Directory {0} doesn't exist.", pluginsDirectory), "pluginsDirectory");
            }

            // Initialize
            this.dataStoreManager = dataStoreManager;

            pluginDirectory = pluginsDirectory;
            // The saved configuration is reused so that statuses and pending directory deletions
            // survive restarts; on first run an empty configuration is used.
            if (dataStoreManager.UserData.IsUserDataStored(Constants.DataStore.PluginConfig)) {
                pluginLoadConfiguration = dataStoreManager.UserData.GetUserData(Constants.DataStore.PluginConfig) as PluginLoadConfiguration;
            }
            else {
                pluginLoadConfiguration = new PluginLoadConfiguration();
            }          

            // Load Plugins
            foreach (String pluginDir in Directory.GetDirectories(pluginsDirectory)) {
                // Each subdirectory is handled on its own. A null return, meaning the directory
                // was skipped or failed, does not stop the remaining plugins from loading.
                LoadPlugin(pluginDir);
            }

            // Invoke PluginsLoaded
            OnPluginsLoadCompleted(new EventArgs());
        }

        /// <summary>
        /// Scan for new plugins.
        /// </summary>
        /// <returns>Plugin Guids</returns>
        public IList<string> ScanForNewPlugins()
        {
            // Relies on pluginDirectory set by Init. A directory already recorded in
            // pluginDirectoryDict is skipped. A directory whose earlier load failed was never
            // recorded, so it is retried on every scan.
            IList<string> guids = new List<string>();
            string guid;
            foreach (String pluginDir in Directory.GetDirectories(pluginDirectory)) {
                if (!pluginDirectoryDict.ContainsValue(pluginDir)) {
                    guid = LoadPlugin(pluginDir);
                    if (guid != null) {
                        guids.Add(guid);
                    }
                }
            }

            return guids;
        }

        /// <summary>
        /// Determin if the plugin is loaded or not.
        /// </summary>
        /// <param name="pluginInfo">Plugin Information</param>
        /// <returns>bool</returns>
        public bool IsPluginLoaded(PluginInfo pluginInfo)
        {
            // Matches on the manifest's plugin type name; the first matching entry decides the
            // result, and no match returns false.
            foreach (KeyValuePair<string, PluginInfo> pair in pluginInfoDict) {
                if (pair.Value.Plugin == pluginInfo.Plugin) {
                    return (loadedPluginDict.ContainsKey(pair.Key) || pluginDict.ContainsKey(pair.Key));
                }
            }
            return false;
        }

        /// <summary>
        /// Dispose the plugin loader.
        /// </summary>
        public void Dispose()
        {
            // Call DestroyPlugin for each plugin
            string[] keys = new string[assemblyGuidDict.Count];
            // The keys are copied first because DestroyPlugin removes each one from
            // assemblyGuidDict, and changing a dictionary while enumerating it would throw.
            assemblyGuidDict.Keys.CopyTo(keys, 0);
            foreach (string key in keys) {
                DestroyPlugin(key);
            }

            loadedPluginDict.Clear();
            pluginAttributeDict.Clear();
            pluginInfoDict.Clear();
            pluginDirectoryDict.Clear();
            pluginInstallerDict.Clear();
            // This includes the resized copies that GetPluginIcon cached under composite keys, not
            // only the base icons.
            foreach (Icon icon in pluginIconDict.Values) {
                icon.Dispose();
            }
            pluginIconDict.Clear();

            // free native libraries
            foreach (IList<IntPtr> handles in nativeLibraryHandleDict.Values) {
                // Native libraries are freed only after every plugin has been unloaded and
                // destroyed, so plugin Destroy code can still call into them.
                foreach (var handle in handles) {
                    NativeFunctions.FreeLibrary(handle);
                }
            }
        }

        /// <summary>
        /// Return plugin icon.
        /// </summary>
        /// <param name="guid">Guid of plugin</param>
        /// <param name="iconSize">Icon size</param>
        /// <returns>Icon</returns>
        public Icon GetPluginIcon(string guid, Size iconSize)
        {
            // Only plugins whose icon file loaded have a base entry; for the others the result is
            // null for every size.
            if (!pluginIconDict.ContainsKey(guid)) {
                return null;
            }

            // For example, guid "abc" with a 32 by 32 size gives the key "abc32*32". The resized
            // icon is built once from the 64 by 64 base icon, then served from the cache until
            // Dispose.
            string key = String.Format("{0}{1}*{2}", guid, iconSize.Width, iconSize.Height);
            if (!pluginIconDict.ContainsKey(key)) {
                pluginIconDict[key] = new Icon(pluginIconDict[guid], iconSize);
            }

            return pluginIconDict[key];
        }

        /// <summary>
        /// Toggle load of plugin.
        /// </summary>
        /// <param name="plugin">Plugin</param>
        /// <param name="guid">Guid of plugin</param>
        public void TogglePluginLoad(T plugin, string guid)
        {
            // For a loaded guid the plugin is unloaded and marked Disabled; otherwise the given
            // instance is loaded and marked Enabled.
            ArgumentValidator.ValidateNotNull(plugin, "plugin");

            try {
                if (loadedPluginDict.ContainsKey(guid)) {
                    // Unload the plugin
                    UnloadPlugin(guid);
                    // The unloaded instance has been destroyed, so a fresh instance of the same
                    // type replaces it in pluginDict for a later toggle. If creation fails, the
                    // guid is dropped from pluginDict.
                    plugin = CreatePluginFromType(plugin.GetType());
                    if (plugin == null) {
                        pluginDict.Remove(guid);
                    }
                    else {
                        pluginDict[guid] = plugin;
                    }                    
                    pluginLoadConfiguration.PluginStatuses[guid] = PluginStatus.Disabled;
                }
                else {
                    // Load the plugin
                    LoadPlugin(plugin);
                    // LoadPlugin(T) catches and logs its own exceptions, so this status is written
                    // whether or not initialization succeeded.
                    pluginLoadConfiguration.PluginStatuses[guid] = PluginStatus.Enabled;
                }

                // The configuration is saved after either branch. Any exception is only logged, so
                // the caller gets no signal of failure.
                dataStoreManager.UserData.SetUserData(Constants.DataStore.PluginConfig, pluginLoadConfiguration);
            }
            catch (Exception ex) {
                log.Error(String.Format("An exception has occured while toggling plugin load."), ex);
            }
        }

        /// <summary>
        /// Uninstall Plugin.
        /// </summary>
        /// <param name="pluginFullName">Full name of plugin</param>
        /// <param name="removeData">bool</param>
        /// <returns>bool</returns>
        public bool UninstallPlugin(string pluginFullName, bool removeData)
        {
            // Resolves the guid from the manifest's plugin type name and delegates; returns false
            // when no registered plugin matches.
            foreach (var pair in pluginInfoDict) {
                if (pair.Value.Plugin == pluginFullName) {
                    return UninstallPlugin(pluginDict[pair.Key], pair.Key, removeData);
                }
            }
            return false;
        }

        /// <summary>
        /// Uninstall Plugin.
        /// </summary>
        /// <param name="plugin">Plugin</param>
        /// <param name="guid">Guid of plugin</param>
        /// <param name="removeData">bool</param>
        /// <returns>bool</returns>
        public bool UninstallPlugin(T plugin, string guid, bool removeData)
        {
            // Uninstall Plugin
            try {

                // Start uninstaller process
                log.DebugFormat("Start uninstaller process with arg {0}.", pluginDirectoryDict[guid]);
                // Runs the install utility from the application's bin folder with the uninstall
                // switch and the quoted plugin directory, without a console window.
                Process uninstallerProcess = new Process();
                uninstallerProcess.StartInfo.FileName = Path.Combine(ApplicationPaths.BinFolder, PluginInstallExecutable.EXECUTABLE_NAME);
                uninstallerProcess.StartInfo.WorkingDirectory = ApplicationPaths.BinFolder;
                uninstallerProcess.StartInfo.Arguments = PluginInstallExecutable.UNINSTALL_PLUGIN_SWITCH + " " + pluginDirectoryDict[guid].QuoteStringWithSpacePrefix();
                uninstallerProcess.StartInfo.CreateNoWindow = true;
                uninstallerProcess.Start();

                // Blocks the calling thread until the uninstaller exits, so the exit code is
                // available below.
                uninstallerProcess.WaitForExit();

                // On exit code 1 the loader's in-memory state is left untouched and the plugin
                // stays registered.
                if (uninstallerProcess.ExitCode == 1) { // Data source might be referenced by other plugins
                    return false;
                }
            }
            catch (Exception ex) {
                log.Error("Failed to launch uninstaller process.", ex);
                // If the uninstaller cannot be started, nothing is removed and false is returned.
                return false;
            }

            // Once the uninstaller has succeeded, the loader forgets the plugin: unload it if
            // loaded, drop the instance, and remove and persist its saved status, so a reinstall
            // is treated as a new plugin.
            try {
                if (loadedPluginDict.ContainsKey(guid)) {
                    UnloadPlugin(guid);
                }

                if (pluginDict.ContainsKey(guid)) {
                    pluginDict.Remove(guid);
                }

                if (pluginLoadConfiguration.PluginStatuses.ContainsKey(guid)) {
                    pluginLoadConfiguration.PluginStatuses.Remove(guid);
                    dataStoreManager.UserData.SetUserData(Constants.DataStore.PluginConfig, pluginLoadConfiguration);
                }

                // Without this entry, ScanForNewPlugins treats the directory as new if it still
                // exists on disk.
                pluginDirectoryDict.Remove(guid);

                // Clean up database
                pluginInstallerDict[guid].CleanDatabase(removeData, dataStoreManager);

                // The pluginInfoDict entry is kept here and is used for this log message.
                log.DebugFormat("Successfully uninstalled plugin {0}.", pluginInfoDict[guid].Plugin);
            }
            catch (Exception ex) {
                log.Error("Failed to launch uninstaller process.", ex);
            }

            // True means the uninstaller process succeeded; failures in the cleanup block above
            // are only logged.
            return true;
        }

        #endregion

        #region Protected method

        /// <summary>
        /// Initialize plugin.
        /// </summary>
        /// <param name="plugin">Plugin</param>
        protected virtual void InitializePlugin(T plugin)
        {
        }

        /// <summary>
        /// Destroy plugin.
        /// </summary>
        /// <param name="plugin">Plugin</param>
        protected virtual void DestroyPlugin(T plugin)
        {
        }
        
        /// <summary>
        /// Raise the PluginLoaded event.
        /// </summary>
        protected virtual void OnPluginLoaded(PluginEventArgs<T> e)
        {
            // Handlers run synchronously on the calling thread inside LoadPlugin(T)'s try block,
            // so an exception from a handler is logged there and leaves the plugin out of
            // loadedPluginDict.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (this.pluginLoaded != null) {
                this.pluginLoaded(this, e);
            }
        }

        /// <summary>
        /// Raise the PluginUnloaded event.
        /// </summary>
        protected virtual void OnPluginUnloaded(PluginEventArgs<T> e)
        {
            // Raised from UnloadPlugin after the plugin has left loadedPluginDict and before
            // DestroyPlugin runs; handler exceptions are caught and logged there, and
            // DestroyPlugin is skipped.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (this.pluginUnloaded != null) {
                this.pluginUnloaded(this, e);
            }
        }

        /// <summary>
        /// Raise the PluginDestroyed event.
        /// </summary>
        protected virtual void OnPluginDestroyed(PluginEventArgs<T> e)
        {
            // Raised by the derived loader's DestroyPlugin after the plugin's own Destroy has
            // returned.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (this.pluginDestroyed != null) {
                this.pluginDestroyed(this, e);
            }
        }

        /// <summary>
        /// Raise the PluginLoadCompleted event.
        /// </summary>
        protected virtual void OnPluginsLoadCompleted(EventArgs e)
        {
            // Raised from Init after the directory loop, outside any try block, so an exception
            // thrown by a handler propagates out of Init.
            ArgumentValidator.ValidateNotNull(e, "e");

            if (pluginLoadCompleted != null) {
                pluginLoadCompleted(this, e);
            }
        }

        #endregion

        #region Private method

        /// <summary>
        /// Load plugin.
        /// </summary>
        /// <param name="pluginDir">Plugin directory</param>
        /// <returns>plugin guid</returns>
        private string LoadPlugin(string pluginDir)
        {
            // A directory left over from an earlier failed delete is deleted again and never
            // loaded.
            if (pluginLoadConfiguration.DirectoriesToDelete.Contains(pluginDir)) {
                DeleteDirectory(null, pluginDir);
                return null;
            }

            // The manifest path is built by plain concatenation with the manifest file name
            // constant. A null result from the reader is treated as a missing manifest.
            PluginInfo manifestInfo = manifestReader.DeserializeManifest(pluginDir + Constants.Manifest.ManifestFileName);
            if (manifestInfo == null) {
                log.WarnFormat("Manifest file does not exist in {0}.", pluginDir);
                return null;
            }

            // Plugins whose manifest requires .NET Framework 4.0 are skipped, after showing an
            // error dialog, when that framework is not installed.
            if (manifestInfo.FrameworkVersion == FrameworkVersion.Fx40.ToString()) {
                if (!FrameworkVersionDetection.IsInstalled(FrameworkVersion.Fx40)) {
                    log.ErrorFormat("Plugin {0} requires Microsoft .NET Framework 4.0.", manifestInfo.Name);
                    new Fx35RequiredErrorDialog().Show(manifestInfo.Name);
                    return null;
                }
            }

            var assemblyPath = pluginDir + Path.DirectorySeparatorChar + manifestInfo.Assembly;
            if (!File.Exists(assemblyPath)) {
                log.ErrorFormat("Plugin file {0} does not exist.", assemblyPath);
                return null;
            }

            // Attempt to Load the .NET plugin
            var fileInfo = new FileInfo(assemblyPath).Extension.ToLower();
            // Only these two extensions are loaded as managed assemblies; any other extension
            // falls through to return null.
            if (fileInfo == ".dll" || fileInfo == ".h_0") {
                // A corrupt or unreadable assembly is logged by the catch below like any other
                // failure, so the remaining plugins still load.
                try {
                    // LoadAssembly loads from the file's bytes. Any exception from here on,
                    // including bad assemblies or missing types, is caught at the end and the
                    // plugin is skipped.
                    var assembly = LoadAssembly(assemblyPath);
                    manifestInfo.Version = assembly.GetName().Version.ToString(3);

                    // Attempt to create and register the installer    
                    var installerType = assembly.GetType(manifestInfo.Installer);
                    IPluginInstaller installer = null;
                    // A manifest naming an installer type that is not in the assembly rejects the
                    // plugin.
                    if (installerType == null) {
                        log.ErrorFormat("{0} not found in plugin assembly.", manifestInfo.Installer);
                        return null;
                    }
                    else if (
                       installerType.GetInterface(typeof(IPluginInstaller).Name) != null
                       && installerType.IsClass
                       && !installerType.IsValueType
                       && !installerType.IsAbstract
                       && !installerType.IsNested)
                    {
                        try {
                            // The installer needs a public parameterless constructor. If
                            // construction fails, installer stays null and the plugin can load
                            // only if it already has a saved status.
                            installer = (IPluginInstaller)installerType.GetConstructor(Type.EmptyTypes).Invoke(null);
                        }
                        catch (Exception ex) {
                            log.Error("Error while creating installer instance.", ex);
                        }
                    }

                    // Try and find the expected plugin type and instance
                    var pluginType = assembly.GetType(manifestInfo.Plugin);
                    // T's interface is matched by simple name, and the type must be a concrete,
                    // top-level class.
                    if (pluginType.GetInterface(typeof(T).Name) != null
                       && !pluginType.IsAbstract
                       && !pluginType.IsNested
                       && pluginType.IsClass
                       && !pluginType.IsValueType) {
                        // CheckPluginAttribute rejects a missing attribute or a blank Guid, Name
                        // or Description, so such types are silently skipped.
                        PluginAttribute pluginAttribute = Attribute.GetCustomAttribute(pluginType, typeof(PluginAttribute)) as PluginAttribute;

                        // Check attribute existence and filled attributes
                        if (CheckPluginAttribute(pluginAttribute)) {
                            // check if the plugin is not already disabled
                            if (!pluginLoadConfiguration.PluginStatuses.ContainsKey(pluginAttribute.Guid) && installer == null) {
                                log.ErrorFormat("Failed to load plugin {0} because it does not specify an installer.", manifestInfo.Plugin);
                                return null;
                            }

                            // Stored even when null, which is possible for plugins that already
                            // have a saved status.
                            pluginInstallerDict[pluginAttribute.Guid] = installer;
                            pluginAttributeDict[manifestInfo.Plugin] = pluginAttribute;
                            
                            // Load icon
                            Icon icon = null;
                            try {
                                // The icon is loaded at 64 by 64 to serve as the base for
                                // GetPluginIcon. A missing or invalid icon file is ignored, and
                                // the plugin then simply has no icon.
                                icon = new Icon(Path.Combine(pluginDir, manifestInfo.Icon), 64, 64);
                            }
                            catch {
                                // no exception is handled
                            }
                            if (icon != null) {
                                pluginIconDict[pluginAttribute.Guid] = icon;
                            }

                            var plugin = CreatePluginFromType(pluginType);
                            // A failed instantiation, or a guid already registered from another
                            // directory, falls through to return null.
                            if (plugin != null && !pluginDict.ContainsKey(pluginAttribute.Guid)) {
                                // Dispose walks assemblyGuidDict to find the plugins to destroy.
                                assemblyGuidDict[assemblyPath] = pluginAttribute.Guid;
                                pluginDict[pluginAttribute.Guid] = plugin;
                                
                                // Directory and manifest info must be registered before
                                // LoadPlugin(T), because LoadPluginDependency resolves dependency
                                // paths through these dictionaries.
                                pluginDirectoryDict[pluginAttribute.Guid] = pluginDir;
                                pluginInfoDict[pluginAttribute.Guid] = manifestInfo;

                                // Plugins Load Configuration
                                if (!pluginLoadConfiguration.PluginStatuses.ContainsKey(pluginAttribute.Guid)
                                    || pluginLoadConfiguration.PluginStatuses[pluginAttribute.Guid] == PluginStatus.Enabled
                                    || ignorePluginLoadConfig) {
                                    // Plugin Loadable Check
                                    ExecutionResult loadableCheck = plugin.PluginLoadable;
                                    // A plugin with no saved status counts as enabled on first
                                    // discovery. If it is not loadable yet it is marked
                                    // PeningSetup, and because PeningSetup is neither absent nor
                                    // Enabled, later starts skip it unless ignorePluginLoadConfig
                                    // is set.
                                    if (loadableCheck.Succeeded) {
                                        LoadPlugin(plugin);
                                        pluginLoadConfiguration.PluginStatuses[pluginAttribute.Guid] = PluginStatus.Enabled;
                                        dataStoreManager.UserData.SetUserData(Constants.DataStore.PluginConfig, pluginLoadConfiguration);
                                    }
                                    else {
                                        pluginLoadConfiguration.PluginStatuses[pluginAttribute.Guid] = PluginStatus.PeningSetup;
                                        dataStoreManager.UserData.SetUserData(Constants.DataStore.PluginConfig, pluginLoadConfiguration);
                                    }

                                    log.DebugFormat("Loaded plugin {0} successfully.", manifestInfo.Plugin);
                                }
                                else {
                                    log.DebugFormat("Plugin {0} is set as Disabled in Application Confiuration.", manifestInfo.Plugin);
                                }
                                // The guid is returned even for a disabled plugin, so
                                // ScanForNewPlugins reports it as newly found.
                                return pluginAttribute.Guid;
                            }
                        }
                    }
                }
                catch (Exception ex) {
                    // Logging here, instead of rethrowing, lets Init and ScanForNewPlugins go on
                    // to the next directory.
                    log.Error("An exception has occured while loading plugin DLL.", ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Delete Directory.
        /// </summary>
        /// <param name="guid">guid of plugin</param>
        /// <param name="path">absolute path of directory</param>
        private void DeleteDirectory(string guid, string path)
        {
            // Success removes any pending-deletion entry. Failure records the path in
            // DirectoriesToDelete and persists it, so LoadPlugin(string) retries the delete at the
            // next startup.
            try {
                if (Directory.Exists(path)) {
                    Directory.Delete(path, true);
                    // LoadPlugin(string) passes a null guid, so only the directory and its pending
                    // entry are handled.
                    if (guid != null && pluginDirectoryDict.ContainsKey(guid)) {
                        pluginDirectoryDict.Remove(guid);
                    }
                }

                if (pluginLoadConfiguration.DirectoriesToDelete.Contains(path)) {
                    pluginLoadConfiguration.DirectoriesToDelete.Remove(path);
                    dataStoreManager.UserData.SetUserData(Constants.DataStore.PluginConfig, pluginLoadConfiguration);
                }
                
                log.DebugFormat("Successfully deleted directory {0}.", path);
            }
            catch (Exception ex) {
                // The Contains check stops the same path from being queued twice across repeated
                // failures.
                if (!pluginLoadConfiguration.DirectoriesToDelete.Contains(path)) {
                    pluginLoadConfiguration.DirectoriesToDelete.Add(path);
                    dataStoreManager.UserData.SetUserData(Constants.DataStore.PluginConfig, pluginLoadConfiguration);
                }

                log.Error("Failed to delete directory " + path + " it will be automatiaclly deleted in the next application startup.", ex);
            }
        }

        /// <summary>
        /// Check if the attribute is valid.
        /// </summary>
        /// <param name="pluginAttribute">plugin attribute</param>
        /// <returns>bool</returns>
        private bool CheckPluginAttribute(PluginAttribute pluginAttribute)
        {
            // Whitespace-only values are treated as empty; for example a Name of "  " trims to
            // length 0 and is rejected.
            if (pluginAttribute == null) {
                return false;
            }

            if (pluginAttribute.Guid == null || pluginAttribute.Guid.Trim().Length == 0) {
                return false;
            }

            if (pluginAttribute.Name == null || pluginAttribute.Name.Trim().Length == 0) {
                return false;
            }

            if (pluginAttribute.Description == null || pluginAttribute.Description.Trim().Length == 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Load plugin dependencies.
        /// </summary>
        /// <param name="pluginInfo">plugin info</param>
        private void LoadPluginDependency(PluginInfo pluginInfo)
        {
            // Dependencies of type "assembly" are loaded from the plugin directory with the result
            // discarded. Dependencies of type "native" are loaded with LoadLibrary and their
            // handles kept for Dispose. Other types are ignored.
            foreach (Dependency dependency in pluginInfo.Dependencies) {
                if (dependency.Type == "assembly") {
                    log.Debug("Loade assembly " + dependency.Assembly + " of type " + dependency.Type);
                    LoadAssembly(pluginDirectoryDict[pluginAttributeDict[pluginInfo.Plugin].Guid] + Path.DirectorySeparatorChar + dependency.Assembly);
                }
                else if (dependency.Type == "native") {
                    var handle = NativeFunctions.LoadLibrary(pluginDirectoryDict[pluginAttributeDict[pluginInfo.Plugin].Guid] + Path.DirectorySeparatorChar + dependency.Assembly);
                    // Handles are appended to the guid's existing list when there is one, so
                    // several native dependencies of one plugin are all freed in Dispose.
                    IList<IntPtr> handleList = new List<IntPtr>();

                    if (nativeLibraryHandleDict.ContainsKey(pluginAttributeDict[pluginInfo.Plugin].Guid)) {
                        handleList = nativeLibraryHandleDict[pluginAttributeDict[pluginInfo.Plugin].Guid];
                    }
                    handleList.Add(handle);
                    nativeLibraryHandleDict[pluginAttributeDict[pluginInfo.Plugin].Guid] = handleList;
                    log.DebugFormat("Loaded native library {0}.", pluginDirectoryDict[pluginAttributeDict[pluginInfo.Plugin].Guid] + Path.DirectorySeparatorChar + dependency.Assembly);
                }
            }
        }

        /// <summary>
        /// Load assembly from path.
        /// </summary>
        /// <param name="assemblyPath">assembly path</param>
        /// <returns>Assembly</returns>
        private Assembly LoadAssembly(string assemblyPath)
        {
            // The file is read fully into memory and its stream closed before Assembly.Load, which
            // receives only the bytes.
            byte[] rawAssemblyFile;
            
            FileInfo fileInfo = new FileInfo(assemblyPath);
            
            // read data
            // size limitation of the loaded dll is 2GB.
            using (BinaryReader binaryReader = new BinaryReader(new BufferedStream(new FileStream(assemblyPath, FileMode.Open, FileAccess.Read)))) {
                // Casting the length to int limits the readable size, as the existing comment
                // notes.
                rawAssemblyFile = binaryReader.ReadBytes((int) fileInfo.Length);
            }

            return Assembly.Load(rawAssemblyFile);
        }

        /// <summary>
        /// Destroy plugin.
        /// </summary>
        /// <param name="assemblyPath">Assembly path of plugin</param>
        private void DestroyPlugin(string assemblyPath)
        {
            // Called only from Dispose with keys taken from assemblyGuidDict, so the lookup finds
            // its entry.
            var guid = assemblyGuidDict[assemblyPath];

            // Call DestroyPlugin
            if (loadedPluginDict.ContainsKey(guid)) {
                UnloadPlugin(guid);
            }

            assemblyGuidDict.Remove(assemblyPath);
        }

        /// <summary>
        /// Create plugin from type data.
        /// </summary>
        /// <param name="pluginType">plugin type</param>
        private T CreatePluginFromType(Type pluginType)
        {
            // Needs a public parameterless constructor. A missing one makes GetConstructor return
            // null, and the resulting exception is caught so the method returns default(T), which
            // is null for plugin classes.
            try {
                return (T) pluginType.GetConstructor(Type.EmptyTypes).Invoke(null);
            }
            catch (Exception e)  {
                log.Error("An exception has occured while attempting to create an instance of the specifed type.", e);
            }
            return default(T);
        }

        /// <summary>
        /// Load plugin.
        /// </summary>
        /// <param name="plugin">plugin</param>
        private void LoadPlugin(T plugin)
        {
            log.DebugFormat("Loading plugin '{0}'.", plugin.Name);
            // The guid is found through the instance's type FullName and pluginAttributeDict.
            // Dependencies are loaded only while no native handle list exists for that guid, so a
            // plugin with native dependencies loads them once across toggles.
            try {
                // Load dependencies
                if (!nativeLibraryHandleDict.ContainsKey(pluginAttributeDict[plugin.GetType().FullName].Guid)) {
                    LoadPluginDependency(pluginInfoDict[pluginAttributeDict[plugin.GetType().FullName].Guid]);
                }
                
                // Initialize Plugin
                InitializePlugin(plugin);

                // The plugin counts as loaded only after InitializePlugin succeeds; an exception
                // leaves it out of loadedPluginDict.
                loadedPluginDict[pluginAttributeDict[plugin.GetType().FullName].Guid] = plugin;
                OnPluginLoaded(new PluginEventArgs<T>(plugin));
            }
            catch (Exception e) {
                log.Error("An exception has occured while loading the plugin.", e);
            }
        }

        /// <summary>
        /// Unload plugin.
        /// </summary>
        /// <param name="guid">Guid of plugin</param>
        private void UnloadPlugin(string guid)
        {
            // The plugin is removed from loadedPluginDict before the event and the destroy hook
            // run. An unknown guid throws KeyNotFoundException, which is caught and logged.
            try {
                T plugin = loadedPluginDict[guid];
                loadedPluginDict.Remove(guid);
                OnPluginUnloaded(new PluginEventArgs<T>(plugin));
                DestroyPlugin(plugin);
            }
            catch (Exception ex) {               
                log.Error("An exception has occured while unloading the plugin.", ex);
            }
        }

        #endregion
    }
}
