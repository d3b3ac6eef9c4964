using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;

namespace Torleren.Common
{
    /// <summary>
    /// Provides utility methods for serializing objects.
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// Converts an object into a binary representation.
        /// </summary>
        /// <param name="value">The object to serialize.</param>
        /// <returns>The serialized value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value" /> is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <exception cref="SerializationException">
        /// The object given to serialize is not marked with <see cref="SerializableAttribute" />.
        /// </exception>
        public static byte[] Serialize(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The whole object graph is written, and every type in it must be marked
            // [Serializable].
            BinaryFormatter formatter = new BinaryFormatter();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                formatter.Serialize(memoryStream, value);
                // ToArray copies only the bytes written, not the stream's spare capacity.
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Recreates an object that has been serialized into a binary representation.
        /// </summary>
        /// <param name="array">The serialized byte array to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        public static object Deserialize(byte[] array)
        {
            return Deserialize(array, null);
        }

        /// <summary>
        /// Recreates an object that has been serialized into a binary representation.
        /// </summary>
        /// <param name="array">The serialized byte array to deserialize.</param>
        /// <param name="serializationBinder">The <see cref="SerializationBinder"/> to deserialize with.</param>
        /// <returns>The deserialized object.</returns>
        public static object Deserialize(byte[] array, SerializationBinder serializationBinder)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            if (serializationBinder != null)
            {
                // Without a binder the formatter keeps its default type resolution.
                formatter.Binder = serializationBinder;
            }

            // A null array makes the MemoryStream constructor throw ArgumentNullException.
            using (MemoryStream memoryStream = new MemoryStream(array))
            {
                return formatter.Deserialize(memoryStream);
            }
        }

        /// <summary>
        /// Converts an object into a XML representation.
        /// </summary>
        /// <param name="graph">The object to serialize.</param>
        /// <returns>The serialized value.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="graph" /> is a null reference (Nothing in Visual Basic).
        /// </exception>
        /// <exception cref="SerializationException">
        /// The object given to serialize is not marked with <see cref="SerializableAttribute" />.
        /// </exception>
        public static string SerializeSoap(object graph)
        {
            if (graph == null)
            {
                throw new ArgumentNullException("graph");
            }

            SoapFormatter formatter = new SoapFormatter();

            using (MemoryStream memoryStream = new MemoryStream())
            {
                formatter.Serialize(memoryStream, graph);
                
                // DeserializeSoap turns the string back into bytes with UTF-8, so both directions
                // must keep the same encoding.
                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Recreates an object that has been serialized into a XML representation.
        /// </summary>
        /// <param name="serializedData">The serialized XML string to deserialize.</param>
        /// <returns>The deserialized object.</returns>
        public static object DeserializeSoap(string serializedData)
        {
            return DeserializeSoap(serializedData, null);
        }
        
        /// <summary>
        /// Recreates an object that has been serialized into a XML representation.
        /// </summary>
        /// <param name="serializedData">The serialized XML string to deserialize.</param>
        /// <param name="binder">A <see cref="SerializationBinder"/> instance to map the types during deserialization.</param>
        /// <returns>The deserialized object.</returns>
        public static object DeserializeSoap(string serializedData, SerializationBinder binder)
        {
            if (serializedData == null)
            {
                throw new ArgumentNullException("serializedData");
            }

            // An empty string is rejected here with ArgumentEmptyStringException rather than
            // handed to the formatter.
            if (serializedData.Length == 0)
            {
                throw new ArgumentEmptyStringException("serializedData");
            }

            SoapFormatter formatter = new SoapFormatter();

            if (binder != null)
            {
                formatter.Binder = binder;
            }

            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(serializedData)))
            {
                return formatter.Deserialize(memoryStream);
            }
        }
    }
}
