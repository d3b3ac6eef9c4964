using System;

namespace Torleren.Security.Authorization
{
	/// <summary>
	/// The base of the authorization managers that a project's security service uses to decide
	/// which operations a user may perform; the application config names the one in use.
	/// </summary>
	public abstract class AuthorizationManagerBase : MarshalByRefObject
	{
	}
}
