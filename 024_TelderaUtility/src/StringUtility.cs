namespace Teldera.Utility {
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    ///     String helpers.
    /// </summary>
    public static class StringUtility {

        public static bool IsNullOrEmpty(this string value) {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        ///     Ordinal test of a prefix; false for a null string.
        /// </summary>
        public static bool BeginsWith(string value, string prefix) {
            return value != null && value.StartsWith(prefix, StringComparison.Ordinal);
        }

        /// <summary>
        ///     A substring that never throws: the start and length are clipped to the string, and a
        ///     negative length means to the end. A null string gives an empty one.
        /// </summary>
        public static string SafeSubstring(this string value, int startIndex, int length) {
            if (value == null || startIndex >= value.Length) {
                return string.Empty;
            }
            startIndex = Math.Max(0, startIndex);
            int available = value.Length - startIndex;
            return value.Substring(startIndex, length < 0 ? available : Math.Min(length, available));
        }

        /// <summary>
        ///     Puts the value in double quotes behind a space, for a command line argument.
        /// </summary>
        public static string QuoteStringWithSpacePrefix(this string value) {
            return " \"" + value + "\"";
        }

        public static string ConvertToHexString(byte[] data) {
            ArgumentValidator.ValidateNotNull(data, "data");
            StringBuilder builder = new StringBuilder(data.Length * 2);
            foreach (byte b in data) {
                builder.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        /// <summary>
        ///     Parses a string of hex digit pairs; throws a <see cref="FormatException"/> when it isn't one.
        /// </summary>
        public static byte[] ParseHexString(string value) {
            ArgumentValidator.ValidateNotNull(value, "value");
            value = value.Trim();
            if (value.Length % 2 != 0) {
                throw new FormatException("A hex string has an even number of digits.");
            }
            byte[] data = new byte[value.Length / 2];
            for (int i = 0; i < data.Length; i++) {
                data[i] = byte.Parse(value.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return data;
        }
    }
}
