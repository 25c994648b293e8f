using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Teldera.UI.Framework;
using Teldera.DataStore;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource
{
    /// <summary>
    /// Represents a Plugin that can read data from a <see cref="Teldera.DataStore.DataStoreManager">DataStore</see> .
    /// </summary>
    public abstract class BaseDataSourcePlugin : IDataSourcePlugin
    {
        private DataSourcePluginLoader pluginLoader;
        /// <summary>
        /// The <see cref="DataStoreManager">DataStore</see> that the plugin is to fetch data from.
        /// </summary>
        private DataStoreManager dataStoreManager;
        /// <summary>
        /// References the loaded application model.
        /// </summary>
        private Model model;
        /// <summary>
        /// References the loaded application view.
        /// </summary>
        private View view;
        /// <summary>
        /// References the loaded application controllers.
        /// </summary>
        private IDictionary<string, IController> controllers;

        /// <summary>
        /// Default, empty protected class constructor.
        /// </summary>
        protected BaseDataSourcePlugin() { }

        #region IPlugin Members

        /// <summary>
        /// Stores the plugin's references to the DataStore, the plugin loader and the loaded application components.
        /// </summary>
        public virtual void Init(DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager, Model model, View view, IDictionary<string, IController> controllers)
        {
			// Init only stores the references and checks none of them for null; the protected
			// properties return whatever was passed until a subclass setter replaces it.
			this.dataStoreManager = dataStoreManager;
            this.pluginLoader = pluginLoader;
            this.model = model;
            this.view = view;
            // The dictionary is kept by reference, so controllers added or removed by the caller
            // later are visible here.
            this.controllers = controllers;
			
        }

        protected virtual DataSourcePluginLoader PluginLoader
        {
            get { return this.pluginLoader; }
            set { this.pluginLoader = value; }
        }

        protected virtual DataStoreManager DataStoreManager
        {
            get { return this.dataStoreManager; }
            set { this.dataStoreManager = value; }
        }

        protected virtual Model Model
        {
            get { return this.model; }
            set { this.model = value; }
        }

        protected virtual View View
        {
            get { return this.view; }
            set { this.view = value; }
        }

        protected virtual IDictionary<string, IController> Controllers
        {
            get { return this.controllers; }
            set { this.controllers = value; }
        }

public abstract bool Configured { get; }

public abstract string PageKey { get; }

public virtual void ShowConfigurationDialog(IWin32Window owner)
{
	// Default for plugins with no settings: shows an informational box modal to owner, so
	// overriding plugins need not call the base.
	MessageBox.Show(owner, Teldera.Plugin.DataSource.Strings.CONFIGURATION_DIALOG_NOT_SUPPORTED_MESSAGE, Teldera.Plugin.DataSource.Strings.CONFIGURATION_DIALOG_NOT_SUPPORTED_TITLE);
}

        public virtual ExecutionResult PluginLoadable
        {
            // Each read creates a new result that reports success; override to block loading when
            // a plugin's prerequisites are absent.
            get { return new ExecutionResult(true); }
        }

        /// <summary>
        /// Gets the Plugin name from the PluginAttribute associated with the concrete plugin type.
        /// </summary>
        /// <returns>The name of the plugin that this instance represents.</returns>
        public virtual string Name
        {
            get
            {
                // GetCustomAttribute throws AmbiguousMatchException if the concrete type carries
                // more than one PluginAttribute; the lookup runs on every read, so cache the
                // result if this becomes hot.
                PluginAttribute attrib = Attribute.GetCustomAttribute(GetType(), typeof(PluginAttribute)) as PluginAttribute;
                // A concrete plugin without PluginAttribute reports a null name rather than
                // failing, so callers must handle null.
                if (attrib != null) return attrib.Name;
                // else:
                return null;
            }
        }

        /// <summary>
        /// Gets the Plugin GUID from the PluginAttribute associated with the concrete plugin type.
        /// </summary>
        /// <returns>The GUID of the plugin that this instance represents.</returns>
        protected virtual string Guid
        {
            get
            {
                // Reads the attribute of the concrete subclass via GetType(), not of this base
                // class; without the attribute the identifier is null.
                PluginAttribute attrib = Attribute.GetCustomAttribute(GetType(), typeof(PluginAttribute)) as PluginAttribute;
                if (attrib != null) return attrib.Guid;
                // else:
                return null;
            }
        }
        /// <summary>
        /// Deactivates plugin.
        /// </summary>
        public virtual void Destroy()
        {
        }
		

        #endregion
        



    }
}
