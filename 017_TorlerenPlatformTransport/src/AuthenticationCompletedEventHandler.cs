/*
 * Authentication-completed callback from a SessionProxy, typed by a credential that needs a
 * parameterless constructor.
 */
using Torleren.Platform.Transport.Authentication;

namespace Torleren.Platform.Transport
{
	public delegate void AuthenticationCompletedEventHandler<TCredential>(SessionProxy sender, AuthenticationCompletedEventArgs<TCredential> args) where TCredential : ICredential, new();
}
