/*
 * Adds string-key handling for messages that synchronise elements by name. It writes, reads and
 * sizes each element's key. The rest of the layout and the modified-time choice are left to
 * KeyAndModifiedTimeMessage and to subclasses.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torleren.Platform.Scheduling
{
    public abstract class NameBasedKeyMessage : KeyAndModifiedTimeMessage<string>
    {
        public NameBasedKeyMessage(IEnumerable<ISynchronisable<string>> list, int count, bool last)
            : base(list, count, last)
        {
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        /// <summary>
        /// BinaryWriter.Write(string) writes a length-prefixed string. The count added here comes
        /// from SerializationHelper with UTF-8, the same call that SizeKey and DeserializeKey use,
        /// so all three give the same total for the same key.
        /// </summary>
        public override int SerializeKey(BinaryWriter bw, MessageVersion version, ISynchronisable<string> element)
        {
            int bytesWritten = 0;
            bw.Write(element.GetKey());
            bytesWritten += SerializationHelper.GetByteCount(element.GetKey(), Encoding.UTF8);
            return (bytesWritten);
        }

        /// <summary>
        /// Reads the key back with the matching BinaryReader.ReadString and stores it on the
        /// supplied element through SetKey.
        /// </summary>
        public override int DeserializeKey(BinaryReader br, MessageVersion version, ISynchronisable<string> element)
        {
            int bytesRead = 0;
            string keyValue = br.ReadString();
            bytesRead += SerializationHelper.GetByteCount(keyValue, Encoding.UTF8);
            element.SetKey(keyValue);
            return (bytesRead);
        }

        public override int SizeKey(MessageVersion version, ISynchronisable<string> element)
        {
            int size = 0;
            size += SerializationHelper.GetByteCount(element.GetKey(), Encoding.UTF8);
            return (size);
        }
    }
}
