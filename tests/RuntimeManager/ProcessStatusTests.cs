/*
 * Tests how ProcessStatus turns the messages of one runtime process into a state, a status
 * message, a gas value and the kind of exit. MessageSource is a process object whose only working
 * member is Send, which raises InstanceMessageReceived with a message of id 1. The ProcessStatus
 * made in the constructor handles every Send. xUnit builds a new class instance for each test, so
 * each test starts with a fresh status. Results are read through State, Message, the exit flags
 * and ToString, which prints "State(state, message, gas)".
 */
using System;
using Torleren.PelnoVik.InterProcessComms;
using Torleren.PelnoVik.RuntimeManager;
using Xunit;
using Modes = Torleren.PelnoVik.RuntimeManager.RuntimeManager.ShutdownModes;

namespace RuntimeManager.Tests
{
    public class ProcessStatusTests
    {
        /// <summary>
        /// Only raises the messages of a runtime process.
        /// </summary>
        class MessageSource : ITorlerenProcess
        {
            /// <summary>
            /// ProcessStatus subscribes to this event when it is constructed.
            /// </summary>
            public event MessageReceivedEventHandler InstanceMessageReceived;
            public void Send(CommunicationMessageTypeEnum type, int number = 0, string text = "")
            {
                // Raises the event without a null check, so it works only once a ProcessStatus
                // listens.
                InstanceMessageReceived(this, new MessageReceivedEventArgs(new CommunicationMessage(this, 1, type, number, text)));
            }
            /// <summary>
            /// The rest of ITorlerenProcess returns fixed values; ProcessID 1 matches the id Send
            /// puts in each message.
            /// </summary>
            public ProcessStatus ProcessStatus { get { return null; } }
            public object Identity { get { return null; } }
            public int ProcessID { get { return 1; } }
            public string ProcessIDString { get { return "1"; } }
            public int SavedProcessID { get { return 1; } }
            public int CPU { get { return 0; } }
            public bool ProcessRunning { get { return true; } }
            public bool AttachedProcess { get { return false; } }
            public string ProjectName { get { return ""; } }
            public DateTime CompileTime { get { return DateTime.MinValue; } }
            public DateTime StartTime { get { return DateTime.MinValue; } }
            public string TypeString { get { return ""; } }
            public TorlerenComponent[] Components { get { return new TorlerenComponent[0]; } }
            public string ComponentString { get { return ""; } }
            public bool RestartFlag { get; set; }
            public bool ShouldAutoRestart { get { return false; } }
            public void Restart() { }
            public void Start() { }
            public void Stop() { }
            public bool Contains(TorlerenComponent[] components) { return false; }
            public void ShowKernel() { }
            public void ReloadRDB() { }
        }

        readonly MessageSource process = new MessageSource();
        readonly ProcessStatus status;

        /// <summary>
        /// The status is built on this process, so every Send in the tests reaches it.
        /// </summary>
        public ProcessStatusTests() { status = new ProcessStatus(process); }

        [Fact]
        public void StartedProcessRunsAndAStopWithoutStoppingFirstIsAbnormal()
        {
            int changes = 0;
            // Counts StateChanged raises across all the sends below.
            status.StateChanged += (s, e) => changes++;
            process.Send(CommunicationMessageTypeEnum.Starting);
            Assert.Equal(InstanceStateEnum.Starting, status.State);
            process.Send(CommunicationMessageTypeEnum.Started);
            process.Send(CommunicationMessageTypeEnum.Message, 0, "Loading");
            // Gas 150 appears as 100 in ToString below.
            process.Send(CommunicationMessageTypeEnum.Gas, 150);
            Assert.Equal("State(Running, Loading, 100)", status.ToString());
            // A Stopped message while Running, with no Stop before it, sets AbnormalExit and
            // clears the message and the gas.
            process.Send(CommunicationMessageTypeEnum.Stopped, (int)Modes.Normal);
            Assert.True(status.AbnormalExit);
            Assert.Equal("State(Stopped, , 0)", status.ToString());
            // Three changes for five sends: Starting, Running and Stopped. The Message and Gas
            // sends raise no StateChanged.
            Assert.Equal(3, changes);

            process.Send(CommunicationMessageTypeEnum.Started);
            // After a Stop the state is Stopping, and the Stopped that follows is a normal end
            // with no exit flag set.
            process.Send(CommunicationMessageTypeEnum.Stop);
            Assert.Equal(InstanceStateEnum.Stopping, status.State);
            process.Send(CommunicationMessageTypeEnum.Stopped, (int)Modes.Normal);
            Assert.False(status.AbnormalExit || status.ExceptionExit || status.SysAbortExit);
        }

        [Fact]
        public void ExceptionAndSysAbortEndsAreToldApart()
        {
            process.Send(CommunicationMessageTypeEnum.Started);
            // Stopped with the SysAbort mode sets only SysAbortExit.
            process.Send(CommunicationMessageTypeEnum.Stopped, (int)Modes.SysAbort);
            Assert.True(status.SysAbortExit);
            Assert.False(status.AbnormalExit || status.ExceptionExit);

            process.Send(CommunicationMessageTypeEnum.Started);
            process.Send(CommunicationMessageTypeEnum.Exception);
            // A ReloadRDB while in Exception leaves the state at Exception instead of Reloading.
            process.Send(CommunicationMessageTypeEnum.ReloadRDB);
            Assert.Equal(InstanceStateEnum.Exception, status.State);
            // ExceptionDump ends the run with only ExceptionExit set.
            process.Send(CommunicationMessageTypeEnum.ExceptionDump);
            Assert.True(status.ExceptionExit);
            Assert.False(status.AbnormalExit || status.SysAbortExit);
        }

        [Fact]
        public void OneShotAndUnknownReloadMessagesAreKeptUntilReleased()
        {
            process.Send(CommunicationMessageTypeEnum.Started);
            // The one-shot text is kept: the later Message, Gas and Hanging sends leave ToString
            // at "Disk full" with gas 0.
            process.Send(CommunicationMessageTypeEnum.MessageOneShot, 0, "Disk full");
            process.Send(CommunicationMessageTypeEnum.Message, 0, "Loading");
            process.Send(CommunicationMessageTypeEnum.Gas, 5);
            process.Send(CommunicationMessageTypeEnum.Hanging);
            Assert.Equal("State(Running, Disk full, 0)", status.ToString());
            // Stop keeps the one-shot text too.
            process.Send(CommunicationMessageTypeEnum.Stop);
            Assert.Equal("State(Stopping, Disk full, 0)", status.ToString());
            process.Send(CommunicationMessageTypeEnum.Stopped);
            // Stopping and starting again clears it, giving an empty message.
            process.Send(CommunicationMessageTypeEnum.Started);
            Assert.Equal("State(Running, , 0)", status.ToString());

            process.Send(CommunicationMessageTypeEnum.ReloadRDB);
            Assert.Equal(InstanceStateEnum.Reloading, status.State);
            // The busy code returns the state to Running with the message "Database busy".
            process.Send(CommunicationMessageTypeEnum.ReloadRDBError, (int)RDBReloadReturnStateEnum.Error_RDBReloadBusy);
            Assert.Equal("State(Running, Database busy, 0)", status.ToString());
            // An unlisted code such as 7 gives "Database reload error [7]", and the following
            // Message does not replace it.
            process.Send(CommunicationMessageTypeEnum.ReloadRDBError, 7);
            process.Send(CommunicationMessageTypeEnum.Message, 0, "Loading");
            Assert.Equal("Database reload error [7]", status.Message);
            // Success gives "Database reloaded …" and releases the kept text, so the next Message
            // shows again.
            process.Send(CommunicationMessageTypeEnum.ReloadRDBError, (int)RDBReloadReturnStateEnum.Success);
            Assert.StartsWith("Database reloaded ", status.Message);
            process.Send(CommunicationMessageTypeEnum.Message, 0, "Loading");
            Assert.Equal("Loading", status.Message);
        }
    }
}
