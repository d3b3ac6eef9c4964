using System;

using Torleren.Security.Authorization;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// The item server provides remote clients with item related services.
	/// </summary>
	public interface IServerItem
	{
		#region Runtime item services
		/// <summary>
		/// Starts the <see cref="Item"/> with the specified <paramref name="itemID"/>.
		/// </summary>
		/// <param name="itemID">ID of the item to start.</param>
		void Start(Guid itemID);

		/// <summary>
		/// Stops the <see cref="Item"/> with the specified <paramref name="itemID"/>.
		/// </summary>
		/// <param name="itemID">ID of the item to stop.</param>
		void Stop(Guid itemID);
		#endregion

		#region Invocation services
		/// <summary>
		/// Invokes the method with the specified name and parameters on the target item and returns the result.
		/// </summary>
		/// <param name="itemID">ID of the item on which to invoke methods.</param>
		/// <param name="methodName">Name of the method to invoke.</param>
		/// <param name="args">Method arguments.</param>
		/// <returns>Result of the method invocation.</returns>
		/// <remarks>
		/// If the methodName and the number of parameters are enough to
		/// locate the desired method we can use the Invoke method. If the
		/// type of the parameters are important, then use the overloaded
		/// Invoke method that takes an extra, parameterTypeNames.
		/// </remarks>
		object Invoke(Guid itemID, string methodName, params object[] args);

		/// <summary>
		/// Invokes the method with the specified name and parameters on the target item and returns the result.
		/// </summary>
		/// <param name="itemID">ID of the item on which to invoke methods.</param>
		/// <param name="methodName">Name of the method to invoke.</param>
		/// <param name="parameterTypeNames">Fully qualified name of the types of argument being passed to the invoked method.</param>
		/// <param name="args">Method arguments.</param>
		/// <returns>Result of the method invocation.</returns>
		object Invoke(Guid itemID, string methodName, string[] parameterTypeNames, params object[] args);
		#endregion

		#region Subscription services
		/// <summary>
		/// Subscribes to the event with the specified name on the target item.
		/// </summary>
		/// <param name="itemID">Target item to be subscribed to.</param>
		/// <param name="eventName">Name of the event to be handled.</param>
		/// <param name="handler">Event handler to be invoked when the event is raised.</param>
		void Subscribe(Guid itemID, string eventName, EventHandler handler);

		/// <summary>
		/// Unsubscribes from the event with the specified name on the target item.
		/// </summary>
		/// <param name="itemID">Target item to be unsubscribed from.</param>
		/// <param name="eventName">Name of the event to be unsubscribed.</param>
		/// <param name="handler">Event handler to be unsubscribed.</param>
		void Unsubscribe(Guid itemID, string eventName, EventHandler handler);
		#endregion

		#region Security Services
		/// <summary>
		/// This is the item-level counterpart of ISecurity.Authorize, identifying the scope by item
		/// ID instead of a scope string.
		/// </summary>
		bool Authorize(Guid itemID, string name);

		/// <summary>
		/// The auditTag overload lets the server tag the authorization check for auditing.
		/// </summary>
		bool Authorize(Guid itemID, string name, string auditTag);

		/// <summary>
		/// It returns the effective permissions the server computes for the given item.
		/// </summary>
		EffectiveScope GetPermissions(Guid itemId);
		#endregion
	}
}
