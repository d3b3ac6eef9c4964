namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// The user a session authenticated as.
    /// </summary>
    public interface IUserInfo<TCredential> where TCredential : ICredential, new()
    {
        string UserName { get; }

        TCredential Credential { get; }
    }
}
