/*
 * Objects that write themselves to binary streams and read themselves back from them.
 */
using System.IO;

namespace Torleren.Platform.Net
{
    public interface ISelfSerializable
    {
        int Serialize(BinaryWriter bw);

        int Deserialize(BinaryReader br);
    }
}
