namespace Teldera.Utility {
    using System;

    /// <summary>
    ///     Conversions between numbers and byte arrays (little-endian).
    /// </summary>
    public static class ArrayUtility {

        public static byte[] ConvertToByteArray(int value) {
            byte[] bytes = BitConverter.GetBytes(value);
            if (!BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        /// <summary>
        ///     The number held by the first four bytes.
        /// </summary>
        public static int ConvertToInt32(byte[] data) {
            ArgumentValidator.ValidateNotNull(data, "data");
            byte[] bytes = new byte[4];
            Array.Copy(data, bytes, 4);
            if (!BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            return BitConverter.ToInt32(bytes, 0);
        }
    }
}
