/*
 * Tests the task framework's diagnostics hub: a hub table gathers one record per registered
 * provider when refreshed, and the hub's logger follows the process-wide Logger options and writes
 * through to RecordingListener. Each test class instance owns a TaskManager, which Dispose shuts
 * down after the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Xunit;
using Task = Torleren.Platform.Tasks.Task;

namespace Tasks.Tests
{
    /// <summary>
    /// The listener that the test configuration gives the TaskFramework category.
    /// </summary>
    public class RecordingListener : TraceListener
    {
        /// <summary>
        /// This list is static and shared by every test, so readers lock it and pick their entry by
        /// a title that no other test uses.
        /// </summary>
        public static readonly List<LogEntry> Entries = new List<LogEntry>();

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            lock (Entries) Entries.Add((LogEntry)data);
        }

        public override void Write(string message) { }

        public override void WriteLine(string message) { }
    }

    public class DiagnosticsTests : IDisposable
    {
        public class SessionDiagnosticRecord : DiagnosticRecord
        {
            public string Name;
            public override string ToString() { return Name; }
        }

        class Provider : IDiagnosticProvider<SessionDiagnosticRecord>
        {
            readonly ITaskQueue _queue;
            public Provider(string key, ITaskQueue queue) { Key = key; _queue = queue; }
            public string Key { get; }
            public ITask<SessionDiagnosticRecord> GetDiagnosticRecord()
            {
                // Each refresh makes a new task on the provider's own queue, and that task names
                // its record after the key.
                return new Task<SessionDiagnosticRecord>(_queue, t => t.Prop1 = new SessionDiagnosticRecord { Name = Key });
            }
        }

        readonly TaskManager _manager = new TaskManager();

        public void Dispose()
        {
            _manager.Dispose();
        }

        [Fact]
        public void HubTablesCollectTheRecordsOfTheirRegisteredProviders()
        {
            var queue = _manager.CreateQueue("diagnostics");
            var hub = new DiagnosticsHub(queue);
            var table = hub.GetTable<SessionDiagnosticRecord>();
            Assert.Same(table, hub.GetTable<SessionDiagnosticRecord>());
            Assert.Equal("Platform.Session", table.Name);

            // Every provider except "second" gets a queue of its own.
            var gone = new Provider("gone", _manager.CreateQueue("provider"));
            table.Register(new Provider("first", _manager.CreateQueue("provider"))).Enqueue();
            table.Register(gone).Enqueue();
            table.Register(new Provider("second", queue)).Enqueue();
            // None of these tasks is waited for, so the refresh enqueued after them must already
            // see "gone" removed.
            table.UnRegister(gone).Enqueue();

            var refresh = table.Refresh();
            refresh.EnqueueAndWait();

            // Assert.Equal compares element by element, so the records must come back in
            // registration order.
            Assert.Equal(new[] { "first", "second" }, refresh.Prop1.Select(r => r.Name));
        }

        [Fact]
        public void HubLoggerFollowsThePlatformLogger()
        {
            var hub = new DiagnosticsHub(_manager.CreateQueue("diagnostics"));
            // LogOptions is process-wide, so the old value is put back in finally.
            var saved = Logger.LogOptions;
            try
            {
                Logger.LogOptions = new LogOptions(10, new[] { "TaskFramework" });
                Assert.Same(Logger.LogOptions, hub.Logger.GetLogOptions());
                // The limit is 10 for TaskFramework, so 10 passes and 11 does not, and a category
                // that is not listed fails even at 0.
                Assert.True(hub.Logger.ShouldLog(10, TraceEventType.Error, "TaskFramework"));
                Assert.False(hub.Logger.ShouldLog(11, TraceEventType.Error, "TaskFramework"));
                Assert.False(hub.Logger.ShouldLog(0, TraceEventType.Error, "Transport"));
                hub.Logger.Write("hub title", "hub message", 0, TraceEventType.Error, "TaskFramework", "data");

                // This takes the same lock as TraceData, which may be adding entries from other
                // threads.
                lock (RecordingListener.Entries)
                {
                    var entry = RecordingListener.Entries.Single(e => e.Title == "hub title");
                    Assert.Equal("hub message", entry.Message);
                    // The extra argument comes back as a one-element array under the key "data".
                    Assert.Equal(new object[] { "data" }, (object[])entry.ExtendedProperties["data"]);
                }
            }
            finally
            {
                Logger.LogOptions = saved;
            }
        }
    }
}
