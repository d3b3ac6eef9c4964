/*
 * Declares the server-side security contract a client calls to authorize named operations, singly
 * or in batches, to check passwords and to manage a cached authorization table; implementers also
 * release resources through IDisposable.
 */
using System;
using System.Collections;

using Torleren.Common;
using Torleren.Security;
using Torleren.Security.Authorization;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Proxy class for authorization and authentication on the server.
	/// </summary>
	public interface ISecurity : IDisposable
	{
		AuthorizationManagerBase AuthorizationManager { get; }
		bool Initialized { get; }
		bool Enabled { get; }
		OperationCollection Operations { get; }
		bool Authorize(string scope, string name);
		/// <summary>
		/// Batch check that answers with pairs of securable object and boolean outcome, all tested
		/// against the same name.
		/// </summary>
		System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<ISecurableObject, bool>> Authorize(System.Collections.Generic.IEnumerable<ISecurableObject> securableObjects, string name);
		bool Authorize(string scope, string name, string auditTag);
		bool CheckPassword(string password);
		System.Collections.Hashtable AuthorizationCache { get; set; }
		void ClearSecurityCache(string identity);
	}
}
