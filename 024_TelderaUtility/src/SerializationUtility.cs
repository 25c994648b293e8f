namespace Teldera.Utility {
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    ///     Serialization helpers.
    /// </summary>
    public static class SerializationUtility {

        /// <summary>
        ///     A deep copy of a serializable object, made by serializing and deserializing it.
        /// </summary>
        public static T SerializeAndDeserialize<T>(T value) {
            if (value == null) {
                return value;
            }
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream()) {
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T) formatter.Deserialize(stream);
            }
        }
    }
}
