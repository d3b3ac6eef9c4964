namespace Torleren.Platform.Transport.Authentication
{
    public static class AuthenticatorFactory
    {
        public static AuthenticatorFactory<TCredential> GetAuthenticatorFactory<TCredential>() where TCredential : ICredential, new()
        {
            return AuthenticatorFactory<TCredential>.Instance;
        }
    }

    /// <summary>
    /// Makes the authenticators for one credential type.
    /// </summary>
    public sealed class AuthenticatorFactory<TCredential> where TCredential : ICredential, new()
    {
        internal static readonly AuthenticatorFactory<TCredential> Instance = new AuthenticatorFactory<TCredential>();

        /// <summary>
        /// A validator makes a server-side authenticator, which checks the credentials it receives;
        /// without one the authenticator is a client's, which sends its credential.
        /// </summary>
        public IAuthenticator<TCredential> CreateAuthenticator(ITransportWrapper<TCredential> transportWrapper, IUserValidator<TCredential> userValidator)
        {
            return new Authenticator<TCredential>(transportWrapper, userValidator);
        }
    }
}
