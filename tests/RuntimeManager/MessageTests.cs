/*
 * Tests the window-message link between the runtime manager and a runtime process, and between two
 * single-instance copies. The first test starts a manager with one client process and then acts as
 * that process through a RuntimeWindow. It posts registered messages such as WM_CTSTARTED and
 * WM_CTRELOADRDB to the manager's communication window and sends verbose text as WM_COPYDATA
 * through SendVerbose. It reads what the manager sends back from the list the window collects.
 * Project.WaitFor pumps messages between steps, so posted messages are handled on the test thread.
 * The second test sends trace messages from a second SingleInstanceMessageCommunication to the
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Torleren.PelnoVik.RuntimeManager;
using Xunit;

namespace RuntimeManager.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// The window of a runtime process: notes the messages it gets.
        /// </summary>
        class RuntimeWindow : NativeWindow
        {
            /// <summary>
            /// Holds only registered messages, in arrival order; the test reads them by position.
            /// </summary>
            public readonly List<Message> Messages = new List<Message>();
            /// <summary>
            /// Takes the handle of a new, never shown Form, so the test has a real window handle to
            /// hand to the manager; ReleaseHandle at the end gives it up.
            /// </summary>
            public RuntimeWindow() { AssignHandle(new Form().Handle); }
            protected override void WndProc(ref Message m)
            {
                // Registered messages take values from 0xC000 upward, so this keeps out the
                // ordinary system messages the form also gets.
                if (m.Msg >= 0xC000)
                    Messages.Add(m);
                // Every message is still passed on, so the form's own handling runs as usual.
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Sequential layout gives the COPYDATASTRUCT shape WM_COPYDATA carries: a pointer-sized
        /// tag, a byte count and a pointer to the bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct CopyData { public IntPtr dwData; public int cbData; public IntPtr lpData; }

        /// <summary>
        /// Sends one verbose message the way a runtime process would: a fixed 1032-byte block with
        /// the type as a 4-byte int at offset 0 and the ASCII text from offset 8, with the process
        /// id as the tag. The unused bytes stay zero, so a short text ends in zeros; a text over
        /// 1024 bytes makes CopyTo throw.
        /// </summary>
        static bool SendVerbose(IntPtr to, IntPtr from, int processId, int type, string text)
        {
            var data = new byte[8 + 1024];
            BitConverter.GetBytes(type).CopyTo(data, 0);
            Encoding.ASCII.GetBytes(text).CopyTo(data, 8);
            // Both blocks are unmanaged memory, so their addresses stay fixed while the message is
            // handled.
            IntPtr buffer = Marshal.AllocHGlobal(data.Length), copyData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CopyData)));
            Marshal.Copy(data, 0, buffer, data.Length);
            // fDeleteOld is false because the block was just allocated and holds nothing to free.
            Marshal.StructureToPtr(new CopyData { dwData = (IntPtr)processId, cbData = data.Length, lpData = buffer }, copyData, false);
            bool sent = InterOpUtil.SendMessage(to, InterOpUtil.WM_COPYDATA, from, copyData);
            // Both blocks are freed only after SendMessage has returned.
            Marshal.FreeHGlobal(copyData);
            Marshal.FreeHGlobal(buffer);
            return sent;
        }

        [Fact]
        public void RuntimeProcessReportsThroughWindowMessagesAndIsAskedToReloadAndStop()
        {
            using (var project = new Project("[Client]\n"))
            {
                // Points Mono's event log at a folder inside the project, so entries the manager
                // writes go there and are removed with the folder.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(project.Folder, "events"));
                var configuration = new TorlerenConfiguration(new[] { "-i" + project.Ini });
                var communication = new WindowMessageCommunication();
                var eventLog = new ManagerEventLog();
                // A short StopTimeout keeps StopAll quick, since nothing ever answers WM_CTSTOP
                // and the manager must end the process itself.
                var manager = new Torleren.PelnoVik.RuntimeManager.RuntimeManager(configuration, communication, eventLog) { StopTimeout = 1 };
                // The finally stops all processes and disposes the event log even when an assert
                // fails.
                try
                {
                manager.StartAll();
                var client = manager.TorlerenProcesses.Single();
                int id = client.ProcessID;
                var window = new RuntimeWindow();

                // messages of a process id the manager does not run open no channel
                InterOpUtil.PostMessage(communication.Handle, InterOpUtil.RegisterWindowMessage("WM_CTSTARTED"), (IntPtr)(id + 100000), window.Handle);
                // The real id's WM_CTSTARTED carries the window handle as lParam; the manager's
                // later requests to this process arrive in window.Messages.
                InterOpUtil.PostMessage(communication.Handle, InterOpUtil.RegisterWindowMessage("WM_CTSTARTED"), (IntPtr)id, window.Handle);
                Assert.True(Project.WaitFor(() => client.ProcessStatus.State == InstanceStateEnum.Running));
                // Sending to the unknown id throws ArgumentOutOfRangeException, which shows that
                // the first post, for id + 100000, opened no channel.
                Assert.Throws<ArgumentOutOfRangeException>(() => communication.SendMessage(new CommunicationMessage(null, id + 100000, CommunicationMessageTypeEnum.Kernel, 1, "")));

                // asked to reload its databases, the process answers with the result
                client.ReloadRDB();
                // ReloadRDB sets Reloading at once, before any answer comes back.
                Assert.Equal(InstanceStateEnum.Reloading, client.ProcessStatus.State);
                Assert.True(Project.WaitFor(() => window.Messages.Count == 1));
                Assert.Equal((int)InterOpUtil.RegisterWindowMessage("WM_CTRELOADRDB"), window.Messages[0].Msg);
                // The answer is posted with lParam zero; the state returns to Running and the
                // message starts with "Database reloaded ".
                InterOpUtil.PostMessage(communication.Handle, InterOpUtil.RegisterWindowMessage("WM_CTRELOADRDB"), (IntPtr)id, IntPtr.Zero);
                Assert.True(Project.WaitFor(() => client.ProcessStatus.State == InstanceStateEnum.Running));
                Assert.StartsWith("Database reloaded ", client.ProcessStatus.Message);

                // Type 2 with "Disk\nfull\n" is shown as "Disk full".
                Assert.True(SendVerbose(communication.Handle, window.Handle, id, 2, "Disk\nfull\n"));
                Assert.True(Project.WaitFor(() => client.ProcessStatus.Message == "Disk full"));
                // Neither this empty type 1 message nor the next send may change the message; the
                // check comes after the pause below.
                SendVerbose(communication.Handle, window.Handle, id, 1, "");
                // Sent from a handle other than the process's window: delivery succeeds, but the
                // manager does not apply the text.
                Assert.True(SendVerbose(communication.Handle, IntPtr.Zero, id, 2, "from another window"));
                var end = DateTime.Now.AddMilliseconds(300);
                // WaitFor serves only as a 300 ms message pump here, and its result is ignored.
                Project.WaitFor(() => DateTime.Now > end);
                Assert.Equal("Disk full", client.ProcessStatus.Message);

                // the manager asks the process to stop through its window, and ends it when it does not
                manager.StopAll();
                Assert.True(Project.WaitFor(() => window.Messages.Count > 1));
                Assert.Equal((int)InterOpUtil.RegisterWindowMessage("WM_CTSTOP"), window.Messages[1].Msg);
                // The stop request carries zero in WParam.
                Assert.Equal(IntPtr.Zero, window.Messages[1].WParam);
                // The window never answers the stop request, so the status records a SysAbort
                // exit.
                Assert.True(client.ProcessStatus.SysAbortExit);
                window.ReleaseHandle();
                }
                finally
                {
                    manager.StopAll();
                    eventLog.Dispose();
                }
            }
        }

        [Fact]
        public void SecondInstanceSendsItsTraceToTheFirst()
        {
            // The instance made with true receives, and the one made with false sends to it.
            var first = new SingleInstanceMessageCommunication(true);
            var texts = new List<string>();
            // Stores each message as "type text", the form the asserts compare.
            first.MessageReceived += (sender, e) => texts.Add(e.Message.MsgType + " " + e.Message.StringField);
            var second = new SingleInstanceMessageCommunication(false);
            // Process id -1 and no sender object; the send reports success.
            Assert.True(second.SendMessage(new CommunicationMessage(null, -1, CommunicationMessageTypeEnum.VerboseTrace, 0, "started again -n")));
            Assert.True(Project.WaitFor(() => texts.Count == 1));
            Assert.Equal("VerboseTrace started again -n", texts[0]);
            // A line longer in bytes than the message holds is cut, not refused.
            string wide = new string('\u00e9', 600);
            Assert.True(second.SendMessage(new CommunicationMessage(null, -1, CommunicationMessageTypeEnum.VerboseTrace, 0, wide)));
            Assert.True(Project.WaitFor(() => texts.Count == 2));
            // Only the first 500 characters are checked, passed through Encoding.Default on both
            // sides, so the expected text matches whatever that encoding does to 'é'.
            Assert.StartsWith("VerboseTrace " + Encoding.Default.GetString(Encoding.Default.GetBytes(wide.Substring(0, 500))), texts[1]);
            // A Stop message cannot go between instances and throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => second.SendMessage(new CommunicationMessage(null, -1, CommunicationMessageTypeEnum.Stop, 0, "")));
            first.ReleaseHandle();
        }
    }
}
