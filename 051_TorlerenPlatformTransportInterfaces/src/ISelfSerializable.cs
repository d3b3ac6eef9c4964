using System.IO;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// An object that writes and reads its own binary form for a given message version.
    /// Serialize and Deserialize return the number of bytes written or read.
    /// </summary>
    public interface ISelfSerializable
    {
        int Serialize(BinaryWriter bw, MessageVersion version);

        int Deserialize(BinaryReader br, MessageVersion version);

        int Size(MessageVersion version);
    }

    public interface IMessage : ISelfSerializable
    {
    }

    /// <summary>
    /// A request or reply that carries the id of the task that waits for the reply.
    /// </summary>
    public interface IAsyncMessage : IMessage
    {
        long TaskId { get; }
    }

    /// <summary>
    /// Two self-serializable parts sent as one message.
    /// </summary>
    public interface ICombinedMessage
    {
        ISelfSerializable FirstMessage { get; }

        ISelfSerializable SecondMessage { get; }
    }

    /// <summary>
    /// Builds the combined message for two parts of given runtime types.
    /// </summary>
    public interface ICombinedMessageBuilder
    {
        IMessage Create(ISelfSerializable first, ISelfSerializable second);
    }

    public interface IUser : ISelfSerializable
    {
        string UserName { get; }
    }

    /// <summary>
    /// The token that stands for a user on one session.
    /// </summary>
    public interface IUserToken : ISelfSerializable, System.IEquatable<IUserToken>
    {
        IUserToken GetNextToken();
    }
}
