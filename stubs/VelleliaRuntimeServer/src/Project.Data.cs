// Stand-in for the project that the Vellelia runtime server serves: project data (see Project.cs).
using System;
using System.Collections.Generic;
using System.Data;

using Torleren.Common;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Data.Samples;
using Torleren.Vellelia.Runtime.Remoting;

namespace VelleliaRuntimeServer
{
	public sealed partial class Project : IServerProjectData
	{
		readonly Dictionary<Guid, ProjectDataUpdatedEventHandler> dataSubscribers = new Dictionary<Guid, ProjectDataUpdatedEventHandler>();
		readonly Dictionary<ItemPropertyKey, List<ISample>> history = new Dictionary<ItemPropertyKey, List<ISample>>();

		public void Subscribe(Guid id, ProjectDataUpdatedEventHandler handler)
		{
			lock (sync)
				dataSubscribers[id] = handler;
		}

		public void Unsubscribe(Guid id)
		{
			lock (sync)
				dataSubscribers.Remove(id);
		}

		public ProjectDataSet Read()
		{
			Trace(System.Diagnostics.TraceLevel.Verbose, "Project data read.");
			lock (sync)
				return (ProjectDataSet)data.Copy();
		}

		/// <summary>
		/// Applies the row changes (rows are found by their primary key), records the history of
		/// changed property values, writes persisted updates to the project file and tells the
		/// subscribers that the update mode names.
		/// </summary>
		public void Update(Guid hostID, RowChange[] rowChanges, PersistenceMode persistenceMode, UpdateMode updateMode)
		{
			List<KeyValuePair<Guid, ProjectDataUpdatedEventHandler>> notify;
			lock (sync)
			{
				foreach (RowChange change in rowChanges)
				{
					DataTable table = data.Tables[change.TableName];
					if (table == null)
						throw new ArgumentException("The project has no table " + change.TableName + ".", "rowChanges");
					DataRow row = table.Rows.Find(keyOf(table, change.Values));
					if (change.RowState == DataRowState.Deleted)
					{
						if (row != null)
							row.Delete();
					}
					else if (row == null)
						row = table.Rows.Add(change.Values);
					else
						row.ItemArray = change.Values;

					if (table.TableName == "Property" && change.RowState != DataRowState.Deleted && !(row["Value"] is DBNull))
						record(row);
				}
				data.AcceptChanges();
				if (persistenceMode == PersistenceMode.Persisted && projectFile != null)
					data.WriteXml(projectFile, XmlWriteMode.IgnoreSchema);

				notify = new List<KeyValuePair<Guid, ProjectDataUpdatedEventHandler>>();
				if (updateMode != UpdateMode.None)
				{
					foreach (KeyValuePair<Guid, ProjectDataUpdatedEventHandler> subscriber in dataSubscribers)
					{
						if (updateMode == UpdateMode.NotifyAll || subscriber.Key != hostID)
							notify.Add(subscriber);
					}
				}
			}
			Trace(System.Diagnostics.TraceLevel.Verbose, "{0} rows updated by host {1}.", rowChanges.Length, hostID);

			ProjectDataUpdatedEventArgs args = new ProjectDataUpdatedEventArgs(hostID, rowChanges);
			foreach (KeyValuePair<Guid, ProjectDataUpdatedEventHandler> subscriber in notify)
			{
				try
				{
					subscriber.Value(this, args);
				}
				catch (Exception)
				{
					Unsubscribe(subscriber.Key);
				}
			}
		}

		public string ReadProperty(string propertyName)
		{
			lock (sync)
				return (string)properties[propertyName];
		}

		public void UpdateProperty(string propertyName, string value)
		{
			lock (sync)
				properties[propertyName] = value;
		}

		/// <summary>
		/// Gets the period that the recorded history covers, undefined while there is none.
		/// </summary>
		public TimePeriod GetHistoricalCachePeriod()
		{
			TimePeriod period = TimePeriod.Undefined;
			lock (sync)
			{
				foreach (List<ISample> samples in history.Values)
				{
					TimePeriod covered = new TimePeriod(samples[0].Time, samples[samples.Count - 1].Time);
					period = TimePeriod.Union(period, covered);
				}
			}
			return period;
		}

		static object[] keyOf(DataTable table, object[] values)
		{
			object[] key = new object[table.PrimaryKey.Length];
			for (int i = 0; i < key.Length; i++)
				key[i] = values[table.PrimaryKey[i].Ordinal];
			return key;
		}

		/// <summary>
		/// Records the value of a property row as a new sample of its history.
		/// </summary>
		void record(DataRow property)
		{
			ItemPropertyKey key = new ItemPropertyKey((Guid)property["ItemID"], (string)property["Name"]);
			List<ISample> samples;
			if (!history.TryGetValue(key, out samples))
				history[key] = samples = new List<ISample>();
			DateTime now = DateTime.UtcNow;
			if (samples.Count > 0 && now <= samples[samples.Count - 1].Time)
				now = samples[samples.Count - 1].Time.AddTicks(1);
			samples.Add(new Sample(now, property["Value"]));
		}
	}
}
