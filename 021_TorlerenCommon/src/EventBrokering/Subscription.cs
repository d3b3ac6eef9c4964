/*
 * Wraps one topic handler so a broker can call it without keeping its subscriber alive. The
 * constructor requires the handler to take two parameters with an EventArgs-derived second, builds
 * the matching EventHandler<T> type and holds the target only by weak reference. InvokeHandler
 * then builds a delegate on each call and runs it on the publisher's thread, as a
 * ManagedThreadPool task or through the captured SynchronizationContext, as the metadata's thread
 * option selects.
 */
using System;
using System.Reflection;
using System.Text;
using System.Threading;
using Torleren.Vellelia.Common.ManagedThreadPoolSystem;

namespace Torleren.Common.EventBrokering
{
	internal class Subscription
	{
		#region Fields

		/// <summary>
		/// Holding the target weakly lets it be collected while still subscribed; InvokeHandler
		/// then finds a null Target and returns without calling anything.
		/// </summary>
		private readonly WeakReference instance;
		private readonly Type handlerEventArgsType;
		private readonly SynchronizationContext synchronizationContext;

		private readonly SubscriptionMetadata metadata;

		#endregion

		#region Constructor

		internal Subscription(object instance, SubscriptionMetadata metadata)
		{
			ArgumentCheck.IsNotNull(instance, "instance");
			ArgumentCheck.IsNotNull(metadata, "metadata");

			// Ensure that the method signature is implemented correctly
			ParameterInfo[] parameters = metadata.MethodInfo.GetParameters();
			// Only the parameter count and the second parameter's type are checked; the first
			// parameter's type is not.
			if (parameters.Length != 2 || !typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType))
			{
				StringBuilder output = new StringBuilder();
				output.AppendLine(
					"The handler method has an invalid signature. Handlers methods must accept two parameters - the first of type 'object' and the second of type 'EventArgs'.");
				output.AppendFormat("Event Topic: {0}", metadata.Topic).AppendLine();
				output.AppendFormat("Type: {0}", metadata.Type.FullName).AppendLine();
				output.AppendFormat("Method: {0}", metadata.MethodInfo.Name);

				InvalidOperationException exception = new InvalidOperationException(output.ToString());
				Diagnostics.Write(exception);
				throw exception;
			}

			ParameterInfo paramInfo = metadata.MethodInfo.GetParameters()[1];
			Type eventHandlerTypeParameter = paramInfo.ParameterType;
			// EventHandler<EventArgsType>
			handlerEventArgsType = typeof(EventHandler<>).MakeGenericType(eventHandlerTypeParameter);

			this.instance = new WeakReference(instance);
			this.metadata = metadata;
			// The context is captured only if the subscribing thread has one; otherwise
			// UserInterface handlers later run directly on the publisher's thread.
			if (metadata.ThreadOption == ThreadOption.UserInterface && SynchronizationContext.Current != null)
			{
				synchronizationContext = SynchronizationContext.Current;
			}
		}

		#endregion

		#region Properties

		internal object Instance
		{
			get { return instance.Target; }
		}

		internal SubscriptionMetadata Metadata
		{
			get { return metadata; }
		}

		#endregion

		#region Methods

		internal void InvokeHandler(object sender, EventArgs e)
		{
			object instance = this.instance.Target;

			// Return if the instance has been deallocated
			if (instance == null)
			{
				return;
			}

			// Create a delegate over the handler so that it can be called polymorphically
			MethodBase method = MethodBase.GetMethodFromHandle(metadata.MethodInfo.MethodHandle, metadata.Type.TypeHandle);
			// A second parameter of, say, MouseEventArgs gives EventHandler<MouseEventArgs>, so
			// the handler binds to the delegate type its signature fits.
			Delegate handler = Delegate.CreateDelegate(handlerEventArgsType, instance, (MethodInfo)method);

			if (handler == null)
			{
				return;
			}

			switch (metadata.ThreadOption)
			{
				case ThreadOption.Publisher:
					handler.DynamicInvoke(sender, e);
					break;
				case ThreadOption.Background:
					string context = String.Format(
						"Handler for '{0}' event on object instance '{1}'.",
						metadata.Topic,
						instance.GetHashCode());

					// ManagedThreadPool
					TaskCallback callback = delegate
					{
						// The task captures sender and e, so the handler gets the same objects the
						// publisher passed, only later and on a pool thread.
						handler.DynamicInvoke(sender, e);
					};
					ManagedThreadPool.QueueTask(context, callback);
					break;
				case ThreadOption.UserInterface:
					if (synchronizationContext != null)
					{
						// Send blocks the publisher until the handler finishes on the context's
						// thread; the handler travels as the callback's state.
						synchronizationContext.Send(delegate(object state) { ((Delegate) state).DynamicInvoke(sender, e); }, handler);
					}
					else
					{
						handler.DynamicInvoke(sender, e);
					}
					break;
			}
		}

		#endregion
	}
}
