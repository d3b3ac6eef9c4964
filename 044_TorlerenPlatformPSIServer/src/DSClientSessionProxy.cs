using Torleren.Platform.Instrumentation;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.Platform;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torleren.Platform.PSI.Server
{
	/// <summary>
	/// Internal class for wrapping Session specific data to enable subscription reporting back to the client.
	/// </summary>
	internal class DSClientSessionProxy : SessionProxy
	{
		/// <summary>
		/// Is the high water mark condition reached
		/// </summary>
		bool _highWaterMarkReached;

		/// <summary>
		/// Sessoin specific subscription proxy map, maps client side subscription id to the proxy
		/// </summary>
		Dictionary<long, SessionSubscriptionProxy> _subs = new Dictionary<long, SessionSubscriptionProxy>();

		/// <summary>
		/// Dirty subscription collection, only used when high water mark is reached
		/// </summary>
		Dictionary<long, SessionSubscriptionProxy> _dirtySubs = new Dictionary<long, SessionSubscriptionProxy>();

		/// <summary>
		/// Construct the session wrapper
		/// </summary>
		/// <param name="session">The session</param>
		/// <param name="taskQueue">The task queue</param>
		public DSClientSessionProxy(ISession session, ITaskQueue taskQueue)
			: base(session, taskQueue) { }

		/// <summary>
		/// Attach session event handlers for this proxy
		/// </summary>
		public override void Attach()
		{
			base.Attach();
			// Handlers are attached after base.Attach and removed before base.Detach, in mirrored
			// order.
			HighWaterMark += HandleHighWaterMarkEvent;
			LowWaterMark += HandleLowWaterMarkEvent;
		}

		/// <summary>
		/// Detach session event handlers for this proxy
		/// </summary>
		public override void Detach()
		{
			HighWaterMark -= HandleHighWaterMarkEvent;
			LowWaterMark -= HandleLowWaterMarkEvent;
			base.Detach();
		}

		/// <summary>
		/// Add subscription proxy for this session
		/// </summary>
		/// <param name="proxy">The subscription proxy to add to the session</param>
		public void Add(SessionSubscriptionProxy proxy)
		{
			// Adding an id that is already present throws from Dictionary.Add, and in that case
			// the handler is not attached.
			_subs.Add(proxy.Id, proxy);
			proxy.ValueChanged += HandleValueChangedEvent;
		}

		/// <summary>
		/// Remove the subscription proxy from this session
		/// </summary>
		/// <param name="subid">A client side subscription id</param>
		/// <returns>The subscription proxy that was removed</returns>
		public SessionSubscriptionProxy Remove(long subid)
		{
			// An unknown id throws KeyNotFoundException before any handler is removed.
			var proxy = _subs[subid];
			proxy.ValueChanged -= HandleValueChangedEvent;
			_subs.Remove(subid);
			return proxy;
		}

		/// <summary>
		/// Get the session subscription proxy
		/// </summary>
		/// <param name="id">A client side subscription id</param>
		/// <returns>The session subscription proxy for the given id</returns>
		public SessionSubscriptionProxy GetSub(long id)
		{
			return _subs[id];
		}

		/// <summary>
		/// Clear all subscriptions for this session.  Removes this proxy from the subscription
		/// to enable the subscription to be removed from the datasource and io if required.
		/// </summary>
		public void Clear()
		{
			// proxy.Clear only enqueues the unsubscribe. The local maps are emptied at once, and
			// the datasource removal happens later.
			foreach (var proxy in _subs.Values)
				proxy.Clear();
			_subs.Clear();
			_dirtySubs.Clear();
		}

		/// <summary>
		/// Handle the value change event for the subscriptions for this session
		/// </summary>
		/// <param name="proxy">The subscription proxy</param>
		/// <param name="qualityChanged">Has the quality only changed</param>
		/// <param name="lightweightTagValue">Whether the tag value is lightweight.</param>
		private void HandleValueChangedEvent(SubscriptionProxy proxy, bool qualityChanged, bool lightweightTagValue)
		{
			var sessionProxy = (SessionSubscriptionProxy)proxy;
			// While backpressure is on, only the proxy is recorded, not the value. A tag that
			// changes several times before the queue drains is stored once, and the latest Value
			// is read when sending resumes.
			if (_highWaterMarkReached)
			{
				if (!_dirtySubs.ContainsKey(sessionProxy.Id))
					_dirtySubs.Add(sessionProxy.Id, sessionProxy);
				return;
			}

			// Changes that arrive before the connection is Established are dropped without being
			// queued as dirty.
			if (State == ConnectionState.Established)
			{
				// Message is not changed only if quality changed.
				var messageChanged = !qualityChanged;

				ServerCounters.Instance.Increment(ServerCounters.SubscriptionNotifyRate, 1L);

				BaseSubscriptionReplyMessage message;
				// The light message is used only when both the value is lightweight and the peer's
				// message version is at least VERSION_V720_REV_0. Otherwise the full TagValue is
				// sent.
				if (lightweightTagValue && MessageVersion >= ProductVersion.VERSION_V720_REV_0)
				{
					message = new SubscriptionNotifyLightMessage(sessionProxy.Id, sessionProxy.Value.TagValueLight);
				}
				else
				{
					message = new SubscriptionNotifyMessage(sessionProxy.Id, sessionProxy.Value);
				}

				Session.Send(message, messageChanged);
			}
		}

		/// <summary>
		/// Handle the server to client high-water mark session event
		/// </summary>
		/// <param name="sender">The session</param>
		private void HandleHighWaterMarkEvent(SessionProxy sender)
		{
			// High and low events must alternate. A second high without a low in between points to
			// a broken event sequence, so it throws rather than being ignored.
			if (_highWaterMarkReached)
				throw new InvalidOperationException(
					"High water mark event should never be raised twice without a low water mark " +
					"event or disconnect inbetween.");

			Logger.Write(
				string.Format(
					"Value updates from the IO server to {0} have been suspended " + 
					"as a result of the high water mark being reached.",
					Session),
				0,
				TraceEventType.Error,
				"PSIServer");

			_highWaterMarkReached = true;
		}

		/// <summary>
		/// Handle the server to client low-water mark session event
		/// </summary>
		/// <param name="sender">The session</param>
		private void HandleLowWaterMarkEvent(SessionProxy sender)
		{
			if (!_highWaterMarkReached)
				throw new InvalidOperationException(
					"Low water mark event should never be raised without a high water mark event.");

			Logger.Write(
				string.Format(
					"Value updates from the IO server to {0} have been resumed " + 
					"as the low water mark has been reached.  Some value changes may have been lost, " +
					"only the latest value for each tag will be sent.",
					Session),
				0,
				TraceEventType.Error,
				"PSIServer");

			// Clear the flag before flushing. While it is still set, any change raised during the
			// flush would go back into _dirtySubs and would not be sent.
			_highWaterMarkReached = false;

			// Each dirty tag gets one notify holding its current value. Intermediate changes made
			// during the pause are never sent.
			foreach (var sub in _dirtySubs.Values)
				Send(new SubscriptionNotifyMessage(sub.Id, sub.Value));
			_dirtySubs.Clear();
		}
	}
}
