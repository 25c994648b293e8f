namespace Teldera.Plugin.DataSource.Boxnet
{
    using System;
    using System.Xml;

    using Teldera.Plugin.DataSource.Boxnet.Api;
    using Teldera.Utility;

    /// <summary>
    /// Static helper with general purpose functions for this namespace.
    /// </summary>
    public static partial class Helper
    {
        /// <summary>
        /// Returns the inner text value of the value node contained inside the given node.
        /// </summary>
        /// <param name="node">The XmlNode to parse.</param>
        /// <returns>The String with the inner text value of the inner node.</returns>
        /// <exception cref="BoxnetFormatException">When the inner node is not present on the XmlNode.</exception>
        public static string ParseXmlNodeValueId(XmlNode node)
        {
            // A null node is rejected before the XPath lookup runs.
            ArgumentValidator.ValidateNotNull(node, Strings.Get(977127404));

            var valueNode = node.SelectSingleNode(Strings.Get(977127419));
            // A missing inner node is a format error. An inner node that is present but empty
            // still returns an empty string.
            if (valueNode == null)
                throw new BoxnetFormatException(Strings.Get(977127300));

            return valueNode.InnerText;
        }

        /// <summary>
        /// Converts a bool value into a "0" or "1" long value.
        /// </summary>
        /// <param name="value">The bool value to convert.</param>
        /// <returns>The 0 or 1 long value.</returns>
        public static long ConvertFromBooleanToLong(bool value)
        {
            // For example, true gives 1 and false gives 0.
            return value ? 1 : 0;
        }

        /// <summary>
        /// Converts a "0" or "1" long value into a bool one.
        /// </summary>
        /// <param name="value">The long value to convert.</param>
        /// <returns>The bool value.</returns>
        public static bool ConvertFromLongToBoolean(long value)
        {
            // Any non-zero value maps to true, not just 1. For example, 2 and -1 both give true.
            return value != 0;
        }
    }
}
