/*
 * Tests remote item calls and event subscriptions across a server restart. Events of a persisted
 * Pump and a transient Valve are subscribed to, and the server is then killed and started again.
 * On reconnect, resubscribing the Valve's event is expected to fail and be reported through
 * ResubscriptionFailed. The Pump's ValueChanged events keep arriving until the handler is
 * unsubscribed.
 */
using System;
using System.Collections.Generic;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Remoting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class ItemTests
	{
		[Fact]
		public void ItemsAreInvokedAndTheirEventsResubscribedAfterAReconnect()
		{
			using (RuntimeServerProcess server = new RuntimeServerProcess())
			{
				Guid pump = server.AddItem("Pump", Guid.Empty, PersistenceMode.Persisted, "Speed");
				Guid valve = server.AddItem("Valve", Guid.Empty, PersistenceMode.Transient);
				RemoteServerItem items = server.Connection.RemoteServerItem;
				List<object> changed = new List<object>();
				EventHandler handler = (sender, e) => { lock (changed) changed.Add(sender); };
				List<ItemResubscriptionFailedEventArgs> failed = new List<ItemResubscriptionFailedEventArgs>();
				items.ResubscriptionFailed += (sender, e) => failed.Add(e);
				items.Subscribe(pump, "ValueChanged", handler);
				items.Subscribe(valve, "Started", handler);

				items.Invoke(pump, "SetValue", new[] { "System.String", "System.Double" }, "Speed", 2.5);
				// SetValue set Speed to 2.5 and Add adds 1.5 to it, giving 4.0; GetValue then
				// returns the value as the string 4.
				Assert.Equal(4.0, items.Invoke(pump, "Add", "Speed", 1.5));
				Assert.Equal("4", items.Invoke(pump, "GetValue", "Speed"));
				lock (changed)
					Assert.Equal(new object[] { pump, pump }, changed.ToArray());

				server.Kill();
				RuntimeServerProcess.WaitFor(() => server.Connection.State == ServerConnectionState.Broken, "the broken connection");
				server.Start();
				RuntimeServerProcess.WaitFor(() => server.Connection.State == ServerConnectionState.Open, "the reconnection");

				ItemResubscriptionFailedEventArgs revoked = Assert.Single(failed);
				Assert.Equal(new object[] { valve, "Started" }, new object[] { revoked.ItemID, revoked.EventName });
				items.Invoke(pump, "SetValue", new[] { "System.String", "System.String" }, "Speed", "7");
				lock (changed)
					Assert.Equal(3, changed.Count);

				items.Unsubscribe(pump, "ValueChanged", handler);
				items.Invoke(pump, "SetValue", new[] { "System.String", "System.String" }, "Speed", "8");
				lock (changed)
					Assert.Equal(3, changed.Count);
			}
		}
	}
}
