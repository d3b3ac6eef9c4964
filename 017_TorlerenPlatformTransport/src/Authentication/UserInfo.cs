namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// A user known by the credential it authenticated with.
    /// </summary>
    public class UserInfo<TCredential> : IUserInfo<TCredential> where TCredential : ICredential, new()
    {
        public UserInfo(TCredential credential)
        {
            Credential = credential;
        }

        public string UserName { get { return Credential.UserName; } }

        public TCredential Credential { get; private set; }
    }
}
