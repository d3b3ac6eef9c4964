namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// Checks a credential on the server side. Returns the user, or null when the credential is refused.
    /// </summary>
    public interface IUserValidator<TCredential> where TCredential : ICredential, new()
    {
        IUserInfo<TCredential> Validate(TCredential credential);
    }
}
