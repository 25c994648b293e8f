using System;



namespace Teldera.Plugin.DataSource.PelotonWellView
{
    /// <summary>
    /// Represents the event arguments when the plugin has been changed
    /// (does not include change to enabled/disabled state).
    /// </summary>
    public class ConfigurationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ConfigurationChangedEventArgs
        /// class.
        /// </summary>
        public ConfigurationChangedEventArgs() { }

        /// <summary>
        /// Initializes a new instance of the ConfigurationChangedEventArgs
        /// class.
        /// </summary>
        /// <param name="oldConfiguration">The old
        /// <see cref="ConfigurationProperties"/>.</param>
        public ConfigurationChangedEventArgs(ConfigurationProperties oldConfiguration)
        {
            // Only the prior configuration travels with the event. OldConfiguration is null when
            // the parameterless constructor is used and nothing sets it afterwards.
            this.OldConfiguration = oldConfiguration;
        }

        /// <summary>
        /// Gets or sets the old <see cref="ConfigurationProperties"/>.
        /// </summary>
        /// <value>The old <see cref="ConfigurationProperties"/>.</value>
        public ConfigurationProperties OldConfiguration
        {
            get { return this.oldConfiguration; }
            set { this.oldConfiguration = value; }
        }

        private ConfigurationProperties oldConfiguration;
    }
}
