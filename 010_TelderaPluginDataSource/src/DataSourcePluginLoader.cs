/*
 * Specializes the generic loader for data source plugins. It holds the MVC model, view and
 * controllers and hands them, together with itself and the data store manager, to each plugin when
 * it loads. When a plugin is destroyed, its Destroy method runs first, and PluginDestroyed is
 * raised only after that returns.
 */
using System.Collections.Generic;

using log4net;

using Teldera.UI.Framework;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource
{
    public class DataSourcePluginLoader : BasePluginLoader<IDataSourcePlugin>
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DataSourcePluginLoader));

        /// <summary>
        /// MVC's model.
        /// </summary>
        private readonly Model model;
        /// <summary>
        /// MVC's view.
        /// </summary>
        private readonly View view;
        /// <summary>
        /// Controllers.
        /// </summary>
        private readonly IDictionary<string, IController> controllers;

        /// <summary>
        /// Create an instance of DataSourcePluginLoader.
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="view">View</param>
        /// <param name="controllers">Controllers</param>
        public DataSourcePluginLoader(Model model, View view, IDictionary<string, IController> controllers)
        {
            // All three collaborators are required because every plugin receives them in Init.
            ArgumentValidator.ValidateNotNull(model, "model");
            ArgumentValidator.ValidateNotNull(view, "view");
            ArgumentValidator.ValidateNotNull(controllers, "controllers");

            this.model = model;
            this.view = view;
            this.controllers = controllers;
        }

        #region Protected method

        /// <summary>
        /// Initialize plugin.
        /// </summary>
        /// <param name="plugin">Plugin</param>
        protected override void InitializePlugin(IDataSourcePlugin plugin)
        {
            base.InitializePlugin(plugin);
            ArgumentValidator.ValidateNotNull(plugin, "plugin");

            // DataStoreManager is assigned by the base Init, so plugins are initialized correctly
            // only by loads that happen after Init.
            plugin.Init(this, DataStoreManager, model, view, controllers);
        }

        /// <summary>
        /// Destroy plugin.
        /// </summary>
        /// <param name="plugin">Plugin</param>
        protected override void DestroyPlugin(IDataSourcePlugin plugin)
        {
            base.DestroyPlugin(plugin);
            ArgumentValidator.ValidateNotNull(plugin, "plugin");

            plugin.Destroy();
            // Raised only after plugin.Destroy returns; if Destroy throws, UnloadPlugin logs the
            // exception and this event is not raised.
            OnPluginDestroyed(new PluginEventArgs<IDataSourcePlugin>(plugin));

            log.DebugFormat("Destroyed plugin '{0}'.", plugin.Name);
        }

        #endregion
    }
}
