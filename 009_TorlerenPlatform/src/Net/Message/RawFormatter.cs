using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Torleren.Platform.Net.Message
{
    /// <summary>
    /// Writes a block of self-serializing messages and reads it back. Wire layout: the message
    /// count (Int32), then for each message its assembly-qualified type name (a BinaryWriter
    /// string) followed by the message's own bytes.
    /// </summary>
    public class RawFormatter : IDisposable
    {
        public void Serialize(Stream stream, object graph)
        {
            var messages = (MessageBuffer)graph;
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(messages.Length);
            foreach (IMessage message in messages)
            {
                writer.Write(message.GetType().AssemblyQualifiedName);
                message.Serialize(writer);
            }
            writer.Flush();
        }

        public object Deserialize(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            var messages = new IMessage[reader.ReadInt32()];
            for (int i = 0; i < messages.Length; i++)
            {
                Type type = Type.GetType(reader.ReadString(), true);
                var message = (IMessage)FormatterServices.GetUninitializedObject(type);
                message.Deserialize(reader);
                messages[i] = message;
            }
            return new MessageBuffer(messages);
        }

        public void Dispose()
        {
        }
    }
}
