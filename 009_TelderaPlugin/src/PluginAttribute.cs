using System;

namespace Teldera.Plugin
{
    /// <summary>
    /// Attribute that holds the description information of the plugin.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class PluginAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// Retrieves the unique identifier of the plugin.
        /// </summary>
        public string Guid { get; private set; }

        /// <summary>
        /// Retrieves the description of the plugin.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Retrieves the name of the plugin.
        /// </summary>
        public string Name { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new Plugin Attribute with Name and Description. The GUID is needed to identify the plugin.
        /// </summary>
        public PluginAttribute(string guid, string name, string description)
        {
            // The values are stored without validation; nothing here checks that guid is a
            // well-formed or unique identifier.
            Guid = guid;
            Name = name;
            // The setters are private, so these constructor arguments fix the values for the
            // attribute's lifetime.
            Description = description;
        }

        #endregion
    }
}
