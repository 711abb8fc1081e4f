/*
 * Turns objects into BinaryFormatter byte arrays and back. Reading goes through a binder that
 * resolves each type named in the stream and checks it before binding, recursing through array
 * element types and generic arguments. Null maps to null in both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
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
            // ToArray copies only the written length of the stream, not its whole buffer.
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The bytes come from other processes, so only Solrovia types, simple values and arrays,
        /// lists, tuples and nullables of them are read; any other type throws a SerializationException.
        /// </summary>
        public static T DeserializeFromByteArrayUsingBinaryFormatter<T>(byte[] bytes)
        {
            // For a value-type T, default(T) is zero rather than null.
            if (bytes == null)
                return default(T);
            using (var stream = new MemoryStream(bytes))
                return (T)new BinaryFormatter { Binder = new SolroviaTypesBinder() }.Deserialize(stream);
        }

        private class SolroviaTypesBinder : SerializationBinder
        {
            private static readonly Type[] simpleTypes = { typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid) };
            private static readonly Type[] genericTypes = { typeof(List<>), typeof(Nullable<>), typeof(Tuple<,>) };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError set, a name that cannot be resolved throws here before any
                // allowance check.
                var type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!isAllowed(type))
                    throw new SerializationException("The type " + type + " is not read from a byte array");
                return type;
            }

            private static bool isAllowed(Type type)
            {
                // Arrays are judged by their element type, recursively, so int[][] passes.
                if (type.IsArray)
                    return isAllowed(type.GetElementType());
                if (type.IsGenericType)
                    return genericTypes.Contains(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(isAllowed);
                // The prefix is matched against the full name, so a type in any namespace
                // beginning "Solrovia." passes.
                return type.IsPrimitive || type.IsEnum || simpleTypes.Contains(type) || type.FullName.StartsWith("Solrovia.");
            }
        }
    }
}
