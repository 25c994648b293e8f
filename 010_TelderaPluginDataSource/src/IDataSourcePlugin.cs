using System.Collections.Generic;
using System.Windows.Forms;

using Teldera.DataStore;
using Teldera.Utility;
using Teldera.UI.Framework;
using View = Teldera.UI.Framework.View;

namespace Teldera.Plugin.DataSource
{
    /// <summary>
    /// Interface of Data Source Plugin
    /// </summary>
    public interface IDataSourcePlugin : IPlugin
    {
        /// <summary>
        /// Initialize Plugin
        /// </summary>
        /// <param name="pluginLoader">Plugin loader</param>
        /// <param name="dataStoreManager">Data Store Manager</param>
        /// <param name="model">MVC Model</param>
        /// <param name="view">MVC View</param>
        /// <param name="controllers">MVC Controllers</param>
        void Init(DataSourcePluginLoader pluginLoader, DataStoreManager dataStoreManager, Model model, View view, IDictionary<string, IController> controllers);
        /// <summary>
        /// Show configuration dialog.
        /// </summary>
        /// <param name="owner">owner window</param>
        void ShowConfigurationDialog(IWin32Window owner);

        /// <summary>
        /// Plugin Name
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Indicates if the plugin is configured.
        /// </summary>
        bool Configured { get; }
        /// <summary>
        /// Page Key
        /// </summary>
        string PageKey { get; }

        /// <summary>
        /// Destory plugin.
        /// </summary>
        void Destroy();
    }
}
