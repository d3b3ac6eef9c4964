using System;

namespace Torleren.Platform.Transport.Authentication
{
    public interface IAuthenticator : IDisposable
    {
    }

    /// <summary>
    /// Runs the credential exchange of one session proxy: a client sends its credential with
    /// Authenticate, the server checks it with its validator and answers.
    /// </summary>
    public interface IAuthenticator<TCredential> : IAuthenticator where TCredential : ICredential, new()
    {
        /// <summary>
        /// The authenticated user, or null until the exchange succeeded.
        /// </summary>
        IUserInfo<TCredential> UserInfo { get; }

        void Authenticate(TCredential credential);
    }
}
