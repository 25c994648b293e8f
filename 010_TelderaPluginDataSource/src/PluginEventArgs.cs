/*
 * Carries the plugin instance to PluginLoaded, PluginUnloaded and PluginDestroyed handlers,
 * rejecting a null plugin at construction.
 */
using System;

using Teldera.Utility;

namespace Teldera.Plugin.DataSource
{
    public class PluginEventArgs<T> : EventArgs where T : IPlugin
    {
        private readonly T plugin;

        public PluginEventArgs(T plugin)
        {
            ArgumentValidator.ValidateNotNull(plugin, "plugin");

            this.plugin = plugin;
        }

        public T Plugin
        {
            get { return plugin; }
        }
    }
}
