using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Solrovia.Serialization
{
    public static class SerializationUtil
    {
        /// <summary>
        /// A null object gives a null array, which deserializes back to null.
        /// </summary>
        public static byte[] SerializeToByteArrayUsingBinaryFormatter<T>(T obj)
        {
            if (obj == null)
                return null;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public static T DeserializeFromByteArrayUsingBinaryFormatter<T>(byte[] bytes)
        {
            if (bytes == null)
                return default(T);
            using (var stream = new MemoryStream(bytes))
                return (T)new BinaryFormatter().Deserialize(stream);
        }
    }
}
