namespace Teldera.Plugin
{
    /// <summary>
    /// Basic plugin object
    /// </summary>
    public interface IPlugin
    {
        /// <summary>
        /// Retrieves if the plugin can be executed regarding the 
        /// internal restrictions implemented.
        /// </summary>
        ExecutionResult PluginLoadable { get; }
    }
}
