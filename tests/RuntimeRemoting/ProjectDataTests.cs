/*
 * Checks project data updates on a running server. A new Item row is stored in Persisted mode,
 * read back and found in the project file. The subscriber is told of it with the host ID and the
 * row values. After unsubscribing, a transient delete is applied without a further notification,
 * and a project property is written and read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Remoting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class ProjectDataTests
	{
		[Fact]
		public void UpdatesAreReadBackPersistedAndNotified()
		{
			using (RuntimeServerProcess server = new RuntimeServerProcess())
			{
				RemoteServerProjectData projectData = server.Connection.RemoteServerProjectData;
				List<ProjectDataUpdatedEventArgs> updates = new List<ProjectDataUpdatedEventArgs>();
				// The subscription is keyed by the connection's own ID, which is also what
				// Unsubscribe takes later.
				projectData.Subscribe(server.Connection.ID, (sender, e) => updates.Add(e));
				Guid host = Guid.NewGuid();

				ProjectDataSet data = projectData.Read();
				Guid line = Guid.NewGuid();
				DataRow row = data.Tables["Item"].Rows.Add(line, Guid.Empty, "Line1");
				projectData.Update(host, new[] { new RowChange(row) }, PersistenceMode.Persisted, UpdateMode.NotifyAll);

				data = projectData.Read();
				Assert.Equal("Line1", data.Tables["Item"].Rows.Find(line)["Name"]);
				Assert.Contains("Line1", File.ReadAllText(server.ProjectFile));
				ProjectDataUpdatedEventArgs update = Assert.Single(updates);
				Assert.Equal(host, update.HostID);
				Assert.Equal(new object[] { line, Guid.Empty, "Line1" }, update.RowChanges[0].Values);

				data.Tables["Item"].Rows.Find(line).Delete();
				projectData.Unsubscribe(server.Connection.ID);
				// The deleted Line1 row stays in Rows, marked Deleted, until changes are accepted,
				// so Rows[0] still yields it and the RowChange carries the delete.
				projectData.Update(host, new[] { new RowChange(data.Tables["Item"].Rows[0]) }, PersistenceMode.Transient, UpdateMode.NotifyAll);
				Assert.Equal(0, projectData.Read().Tables["Item"].Rows.Count);
				// The delete was made after unsubscribing, so the single update is still the
				// earlier insert.
				Assert.Single(updates);

				projectData.UpdateProperty("Site", "North");
				Assert.Equal("North", projectData.ReadProperty("Site"));
			}
		}
	}
}
