/*
 * Exercises the item data calls of a running server. It builds a Line1 item with a Pump child that
 * has a Speed property, then sets Speed three times. It then checks the parent and child lookups,
 * a binary property round trip and the current runtime value. Finally it reads the Speed history
 * through the last sample, a segment, its period and a sample stream.
 */
using System;
using System.Collections.Generic;
using Torleren.Common;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Samples;
using Torleren.Vellelia.Runtime.Data.Streams;
using Torleren.Vellelia.Runtime.Remoting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class ItemDataTests
	{
		[Fact]
		public void ItemDataGivesTheTreePropertiesAndHistory()
		{
			using (RuntimeServerProcess server = new RuntimeServerProcess())
			{
				Guid line = server.AddItem("Line1", Guid.Empty, PersistenceMode.Transient);
				Guid pump = server.AddItem("Pump", line, PersistenceMode.Transient, "Speed");
				RemoteServerItemData itemData = server.Connection.RemoteServerItemData;
				// Each SetValue call adds one sample to the Speed history, giving 10, 20, 30 in
				// that order; the last one is also the runtime value.
				foreach (string speed in new[] { "10", "20", "30" })
					server.Connection.RemoteServerItem.Invoke(pump, "SetValue", new[] { "System.String", "System.String" }, "Speed", speed);

				Assert.Equal(new[] { pump }, itemData.GetChildItemIDs(line));
				Assert.Equal(line, itemData.GetParentItemID(pump));
				Assert.Equal(new[] { "Line1", "Pump" }, itemData.GetItemNames(line, pump));

				itemData.UpdateBinaryProperty(pump, "Picture", new byte[] { 1, 2, 3 });
				Assert.Equal(new byte[] { 1, 2, 3 }, itemData.ReadBinaryProperty(pump, "Picture"));
				PropertyRow row = Assert.Single(itemData.ReadRuntimeProperties(pump));
				Assert.Equal(new object[] { "Speed", "30" }, new object[] { row.Name, row.Value });

				ItemPropertyKey key = Assert.Single(itemData.GetHistoricalProperties(pump));
				Assert.Equal(new ItemPropertyKey(pump, "Speed"), key);
				Assert.Equal("30", itemData.GetHistoricalPropertyLastSample(pump, "Speed").Value);
				ISampleCollection segment = itemData.GetHistoricalPropertySegment(key);
				TimePeriod period = itemData.GetHistoricalPropertyPeriod(key);
				// The period runs from the first sample's time to the last, so with three samples
				// it spans segment[0] to segment[2].
				Assert.Equal(new object[] { 3, segment[0].Time, segment[2].Time }, new object[] { segment.Count, period.Start, period.End });
				// Starting at the second sample's time and ending at DateTime.MaxValue leaves the
				// samples 20 and 30, so the start bound is inclusive.
				ISampleCollection later = itemData.GetHistoricalPropertySegment(new TimePeriod(segment[1].Time, DateTime.MaxValue), pump, "Speed");
				Assert.Equal(2, later.Count);

				ISampleStream stream = itemData.ReadHistoricalProperty(pump, "Speed");
				List<object> values = new List<object>();
				// Read returns null once the stream has no more samples, which ends the loop.
				for (ISample sample = stream.Read(); sample != null; sample = stream.Read())
					values.Add(sample.Value);
				Assert.Equal(new object[] { "10", "20", "30" }, values);
			}
		}
	}
}
