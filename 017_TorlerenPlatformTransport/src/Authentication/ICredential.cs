namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// What a client presents to prove who it is; it travels inside an AuthenticationMessage.
    /// </summary>
    public interface ICredential : ISelfSerializable
    {
        string UserName { get; }
    }
}
