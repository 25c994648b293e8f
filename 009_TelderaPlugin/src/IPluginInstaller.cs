using System.Linq;
using Teldera.DataStore;

namespace Teldera.Plugin
{
    /// <summary>
    /// Interface to install the plugin in Teldera.
    /// </summary>
    public interface IPluginInstaller
    {
        /// <summary>
        /// Install all the files and libraries needed by the command plugin in the default directory
        /// </summary>
        /// <param name="pluginFolder">The folder where the plugin binaries 
        /// must be installed.</param>
        /// <returns>The result of the installation of the plugin.</returns>
        ExecutionResult Install(string pluginFolder);

        /// <summary>
        /// Clean all needed databases specified for the command in the Teldera system with the provided object
        /// if and only if the removeData flag is equals to true.
        /// </summary>
        /// <param name="removeData">
        /// If the action can remove data from the database this flag indicates if the 
        /// data must be removed or not.
        /// </param>
        /// <param name="dataStoreManager">The data manager.</param>
        /// <returns>The result of the cleanup.</returns>
        ExecutionResult CleanDatabase(bool removeData, DataStoreManager dataStoreManager);

        /// <summary>
        /// Clean all the files and libraries needed by the command plugin in the Teldera system.
        /// </summary>
        /// <param name="pluginFolder">The folder where the plugin binaries 
        /// must be removed.</param>
        /// <returns>The result of the cleanup.</returns>
        ExecutionResult CleanSystem(string pluginFolder);
    }
}
