using System;
using System.Security.Principal;
using System.Security.Permissions;

namespace Torleren.Common.Gui
{
	/// <summary>
	/// Supports authorization context for performing authorization check for the web client.
	/// </summary>
	public interface IClientAuthorizationContext : IDisposable
	{
		/// <summary>
		/// Displays the custom message box with information about the authorization fail.
		/// </summary>
		/// <param name="operation">The operation.</param>
		void ShowAuthorizationFailure(string operation);
	}
}
