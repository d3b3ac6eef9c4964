// Stand-in for the project that the Vellelia runtime server serves: item data (see Project.cs).
// Every property keeps the history of the values it is given.
using System;
using System.Collections.Generic;
using System.Data;

using Torleren.Common;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Samples;
using Torleren.Vellelia.Runtime.Data.Streams;
using Torleren.Vellelia.Runtime.Remoting;

namespace VelleliaRuntimeServer
{
	public sealed partial class Project : IServerItemData
	{
		readonly Dictionary<ItemPropertyKey, byte[]> binaryProperties = new Dictionary<ItemPropertyKey, byte[]>();

		public byte[] ReadBinaryProperty(Guid itemID, string propertyName)
		{
			byte[] value;
			lock (sync)
				return binaryProperties.TryGetValue(new ItemPropertyKey(itemID, propertyName), out value) ? value : null;
		}

		public void UpdateBinaryProperty(Guid itemID, string propertyName, byte[] value)
		{
			lock (sync)
				binaryProperties[new ItemPropertyKey(itemID, propertyName)] = value;
		}

		public PropertyRow[] ReadRuntimeProperties(Guid itemID)
		{
			List<PropertyRow> rows = new List<PropertyRow>();
			lock (sync)
			{
				foreach (DataRow property in propertiesOf(itemID))
				{
					List<ISample> samples = samplesOf(new ItemPropertyKey(itemID, (string)property["Name"]));
					rows.Add(new PropertyRow((string)property["Name"], property["Value"] is DBNull ? null : property["Value"],
						samples.Count > 0 ? samples[samples.Count - 1].Time : DateTime.MinValue));
				}
			}
			return rows.ToArray();
		}

		public ISampleStream ReadHistoricalProperty(Guid itemID, string propertyName)
		{
			lock (sync)
				return new SampleStream(samplesOf(new ItemPropertyKey(itemID, propertyName)).ToArray());
		}

		public Guid[] GetChildItemIDs(Guid parentItemID)
		{
			List<Guid> children = new List<Guid>();
			lock (sync)
			{
				foreach (DataRow item in data.Tables["Item"].Select("ParentID = '" + parentItemID + "'"))
					children.Add((Guid)item["ID"]);
			}
			return children.ToArray();
		}

		public Guid GetParentItemID(Guid childItemID)
		{
			lock (sync)
			{
				DataRow item = data.Tables["Item"].Rows.Find(childItemID);
				if (item == null)
					throw new ArgumentException("The project has no item " + childItemID + ".", "childItemID");
				return item["ParentID"] is DBNull ? Guid.Empty : (Guid)item["ParentID"];
			}
		}

		public string[] GetItemNames(Guid[] itemIDs)
		{
			string[] names = new string[itemIDs.Length];
			for (int i = 0; i < names.Length; i++)
				names[i] = findItem(itemIDs[i]).Name;
			return names;
		}

		public ItemPropertyKey[] GetAllHistoricalProperties()
		{
			List<ItemPropertyKey> keys = new List<ItemPropertyKey>();
			lock (sync)
			{
				foreach (DataRow property in data.Tables["Property"].Rows)
					keys.Add(new ItemPropertyKey((Guid)property["ItemID"], (string)property["Name"]));
			}
			return keys.ToArray();
		}

		public ItemPropertyKey[] GetHistoricalProperties(Guid itemID)
		{
			List<ItemPropertyKey> keys = new List<ItemPropertyKey>();
			lock (sync)
			{
				foreach (DataRow property in propertiesOf(itemID))
					keys.Add(new ItemPropertyKey(itemID, (string)property["Name"]));
			}
			return keys.ToArray();
		}

		public ItemPropertyKey[] GetSourceHistoricalProperties(ItemPropertyKey outputHistoricalProperty)
		{
			lock (sync)
			{
				DataRow property = data.Tables["Property"].Rows.Find(new object[] { outputHistoricalProperty.ItemID, outputHistoricalProperty.PropertyName });
				if (property == null || property["Source"] is DBNull)
					return new ItemPropertyKey[0];
				return new[] { new ItemPropertyKey(outputHistoricalProperty.ItemID, (string)property["Source"]) };
			}
		}

		public ItemPropertyKey[] GetOutputHistoricalProperties(ItemPropertyKey sourceHistoricalProperty)
		{
			List<ItemPropertyKey> keys = new List<ItemPropertyKey>();
			lock (sync)
			{
				foreach (DataRow property in propertiesOf(sourceHistoricalProperty.ItemID))
				{
					if (property["Source"] as string == sourceHistoricalProperty.PropertyName)
						keys.Add(new ItemPropertyKey(sourceHistoricalProperty.ItemID, (string)property["Name"]));
				}
			}
			return keys.ToArray();
		}

		public TimePeriod[] GetHistoricalPropertyPeriods(ItemPropertyKey[] historicalProperties)
		{
			return Array.ConvertAll(historicalProperties, key =>
			{
				List<ISample> samples = samplesOf(key);
				return samples.Count == 0 ? TimePeriod.Undefined : new TimePeriod(samples[0].Time, samples[samples.Count - 1].Time);
			});
		}

		public ISample[] GetHistoricalPropertyLastSamples(ItemPropertyKey[] historicalProperties)
		{
			return Array.ConvertAll(historicalProperties, key =>
			{
				List<ISample> samples = samplesOf(key);
				return samples.Count == 0 ? null : samples[samples.Count - 1];
			});
		}

		public ISampleCollection[] GetHistoricalPropertySegments(ItemPropertyKey[] historicalProperties)
		{
			return GetHistoricalPropertySegments(TimePeriod.MaxValue, historicalProperties);
		}

		public ISampleCollection[] GetHistoricalPropertySegments(TimePeriod period, ItemPropertyKey[] historicalProperties)
		{
			return Array.ConvertAll(historicalProperties,
				key => (ISampleCollection)new SampleCollection(samplesOf(key).FindAll(sample => period.Includes(sample.Time))));
		}

		DataRow[] propertiesOf(Guid itemID)
		{
			return data.Tables["Property"].Select("ItemID = '" + itemID + "'");
		}

		List<ISample> samplesOf(ItemPropertyKey key)
		{
			List<ISample> samples;
			lock (sync)
				return history.TryGetValue(key, out samples) ? new List<ISample>(samples) : new List<ISample>();
		}

		/// <summary>
		/// Reads a snapshot of a history on the server, one remote call a sample.
		/// </summary>
		sealed class SampleStream : MarshalByRefObject, ISampleStream
		{
			readonly ISample[] samples;
			int next;

			public SampleStream(ISample[] samples)
			{
				this.samples = samples;
			}

			public ISample Read()
			{
				return next < samples.Length ? samples[next++] : null;
			}
		}
	}
}
