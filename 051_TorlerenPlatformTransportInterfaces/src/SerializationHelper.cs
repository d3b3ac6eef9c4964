using System.Text;

namespace Torleren.Platform.Transport
{
    public static class SerializationHelper
    {
        /// <summary>
        /// The number of bytes BinaryWriter.Write(string) writes for the text in the given encoding:
        /// the 7-bit encoded length prefix plus the encoded characters. A null text counts as empty.
        /// </summary>
        public static int GetByteCount(string text, Encoding encoding)
        {
            int length = encoding.GetByteCount(text ?? string.Empty);
            int prefix = 1;
            for (uint rest = (uint)length >> 7; rest != 0; rest >>= 7)
            {
                prefix++;
            }
            return prefix + length;
        }
    }
}
