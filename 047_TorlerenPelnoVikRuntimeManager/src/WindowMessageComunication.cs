using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Torleren.PelnoVik.RuntimeManager
{
    #region Communication Message Type Enumeration
    /// <summary>
    /// Enumerated constants for the different types of Communication messages
    /// </summary>
    public enum CommunicationMessageTypeEnum :int  
    { 
        /// <summary>
        /// PelnoVik process is starting
        /// </summary>
        Starting = 0, 
        /// <summary>
        /// PelnoVik process had been started
        /// </summary>
        Started = 1, 
        /// <summary>
        /// PelnoVik process  is stopping
        /// </summary>
        Stopping = 2, 
        /// <summary>
        /// PelnoVik process  had been stopped
        /// </summary>
        Stopped = 3, 
        /// <summary>
        /// PelnoVik process is still alive
        /// </summary>
        HeartBeat = 4, 
        /// <summary>
        /// PelnoVik process is starting, indicates that it is referring to the monitoring engine
        /// </summary>
        VerboseOpen = 5, 
        /// <summary>
        /// PelnoVik process is indicating a general message
        /// </summary>
        VerboseMsg = 6,
        /// <summary>
        ///PelnoVik process is Gas reporting the number of pending IO operations
        /// </summary>
        VerboseGas = 7,
        /// <summary>
        /// PelnoVik process is referring to the monitoring engine as closing, this usually means 
        /// PelnoVik process is closing
        /// </summary>
        VerboseClose = 8,
        /// <summary>
        /// Update the status of the Runtime Process
        /// </summary>
        Status = 9,
        /// <summary>
        /// Change the kernel that the Runtime Process is using.
        /// </summary>
        Kernel = 10,
        /// <summary>
        /// stop all the PelnoVik processes
        /// </summary>
        Stop = 11,
        /// <summary>
        ///PelnoVik process is indicating a Error message
        /// </summary>
        VerboseErrMsg = 12,
        /// <summary>
        /// PelnoVik process is being instructed to restart
        /// </summary>
        RestartProcess = 13,
        /// <summary>
        /// PelnoVik process has encountered an exception and now
        /// the process is shutting down
        /// </summary>
        Exception = 14,
        /// <summary>
        /// The runtime process crash processing has concluded
        /// </summary>
        ExceptionCompleted = 15,
        /// <summary>
        /// A trace text from another Runtime Manager instance
        /// </summary>
        VerboseTrace = 16,
        /// <summary>
        /// PelnoVik process is reloading its runtime databases
        /// </summary>
        ReloadRDB = 17,
        /// <summary>
        /// PelnoVik process reports the result of a reload (IntField: RDBReloadReturnStateEnum)
        /// </summary>
        ReloadRDBError = 18,
        /// <summary>
        /// PelnoVik process is not responding
        /// </summary>
        Hanging = 19,
        /// <summary>
        /// PelnoVik process is identifying itself
        /// </summary>
        Identifying = 20,
        /// <summary>
        /// Status message of a PelnoVik process
        /// </summary>
        Message = 21,
        /// <summary>
        /// Status message of a PelnoVik process that is kept until the next state change
        /// </summary>
        MessageOneShot = 22,
        /// <summary>
        /// Number of pending operations of a PelnoVik process
        /// </summary>
        Gas = 23,
        /// <summary>
        /// The crash dump of a PelnoVik process is written and the process has ended
        /// </summary>
        ExceptionDump = 24
    }
    #endregion
           
    #region Communication Message Structure
    /// <summary>
    /// CommunicationMessage represents all data or generic communication method with all product eg.WindowMessage, .NetRemoting, etc
    /// </summary>
    public struct CommunicationMessage
    {
        /// <summary>
        /// Default ID for broadcasting a message to all processes
        /// </summary>
        public const int BroadCastID = 0;

        /// <summary>
        /// ID for this message represents instance of PelnoVik process
        /// this value will equate to either a Process object or a ProcessID
        /// </summary>
        public object ID;

        /// <summary>
        /// ID represents the process ID
        /// </summary>
        public int ProcessID;

        /// <summary>
        /// Message Type 
        /// </summary>
        public CommunicationMessageTypeEnum MsgType;

        /// <summary>
        /// Integer field attached to this mesasge
        /// </summary>
        public Int32 IntField;

        /// <summary>
        /// String field attached to this Message
        /// </summary>
        public string StringField;

        /// <summary>
        /// Constructor, use this method to initialise Communication Message
        /// </summary>
        /// <param name="id">ID of the PelnoVik process</param>
        /// <param name="processID">ID of the PelnoVik process</param>
        /// <param name="msgType">Type of this communication message</param>
        /// <param name="msgIntField">Additional integer data to be passed</param>
        /// <param name="msgStringField">Additional string data to be passed</param>        
        public CommunicationMessage(object id, int processID, CommunicationMessageTypeEnum msgType, int msgIntField, string msgStringField)
        {
            this.ID = id;
            this.ProcessID = processID;
            this.MsgType = msgType;
            this.IntField = msgIntField;
            this.StringField = msgStringField;
        }
    }

    /// <summary>
    /// Delegate for handling events when message is received
    /// </summary>
    /// <param name="sender">ojbect sending the event</param>
    /// <param name="e">message received event args</param>
    public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);
    #endregion

    /// <summary>
    /// Window Message Communcation
    /// </summary>
    public class WindowMessageCommunication : NativeWindow, ICommunication
    {
        //wm_copydata come from winuser.h
        /// <summary>
        /// Message used to Copy data
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Variable for indicating the hiddenform window title 
        /// </summary>
        private const string hiddenWindowText = "PelnoVikRuntimeManagerHiddenWindow";

        /// <summary>
        /// Constants for the strings use to create the windows message
        /// </summary>        
        private const string wmCtStartingString = "WM_CTSTARTING";
        private const string wmCtStartedString = "WM_CTSTARTED";
        private const string wmCtStoppingString = "WM_CTSTOPPING";
        private const string wmCtHeartBeatString = "WM_CTHEARTBEAT";
        private const string wmCtStopString = "WM_CTSTOP";
        private const string wmCtStatusString = "WM_CTSTATUS";
        private const string wmCtKernelString = "WM_CTKERNEL";
        private const string wmCtRestartProcessString = "WM_RESTARTPROCESS";
        private const string wmCtExceptionString = "WM_CTEXCEPTION";
        private const string wmCtExceptionCompletedString = "WM_CTEXCEPTION_COMPLETED";
        private const string wmCtReloadRDBString = "WM_CTRELOADRDB";

        #region verbose info structure
        /// <summary>
        /// The layout must match the sender's native structure byte for byte: a type code, a count,
        /// then a fixed 1024-byte message buffer. Marshal.SizeOf of this struct is the only size
        /// check on incoming WM_COPYDATA data.
        /// </summary>
        protected struct VerboseInfo
        {
            public VerboseTypeEnum nType;			// Comms msg for Open , Gate, Closed, or message
            public int nGas;						// Gas count
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            public byte[] sMsg;					// Message

        }

        protected enum VerboseTypeEnum
        {
            Open = 0,
            Gas = 1,
            Msg = 2,
            Close = 3,
            ErrMsg = 4,
            VerboseTrace = 5
        }
        #endregion

        #region copy data structure
        protected struct CopyDataStruct
        {
            /// <summary>
            /// dwData is read as a signed 32-bit process id.
            /// </summary>
            public IntPtr dwData;   // Declared pointer-sized to match the native ULONG_PTR, and
            //converted to an Integer when read.
            public Int32 cbData;
            public IntPtr lpData;
        }
        #endregion

        #region Windows Message Values
        private readonly int wmCtStarting;
        private readonly int wmCtStarted;
        private readonly int wmCtStopping;
        private readonly int wmCtHeartBeat;
        private readonly int wmCtStop;
        private readonly int wmCtStatus;
        private readonly int wmCtKernel;
        private readonly int wmCtRestartProcess;
        private readonly int wmCtException;
        private readonly int wmCtExceptionCompleted;
        private readonly int wmCtReloadRDB;
        #endregion
        //the form in the current app domain that receives the window messages
        private Form hiddenForm;
        protected Hashtable channels;
        private MessageReceivedEventHandler h;
        /// <summary>
        /// Zero tells the sender the message was not handled. WM_COPYDATA replies use this value
        /// for rejected or unreadable payloads.
        /// </summary>
        protected readonly IntPtr msgNotProcessed = IntPtr.Zero;
        /// <summary>
        /// Registered start, stop and progress messages from an unknown process id get -1 rather
        /// than zero, so the sender can tell "seen but unknown" apart from "not handled".
        /// </summary>
        private readonly IntPtr msgProcessedError = new IntPtr(-1);
        protected readonly IntPtr msgProcessed = new IntPtr(1);


        /// <summary>
        /// Constructor
        /// </summary>
        public WindowMessageCommunication() : this(hiddenWindowText)
        {
        }

        /// <summary>
        /// Constructor of a hidden window with the given title
        /// </summary>
        public WindowMessageCommunication(string windowText)
        {
            //create the form and assign it to this window so can can receive message
            hiddenForm = new Form();
            hiddenForm.Text = windowText;
            hiddenForm.ShowInTaskbar = false;
            hiddenForm.WindowState = FormWindowState.Minimized;
            // The hidden form's handle is borrowed so WndProc below receives this process's
            // messages. Reading Handle creates the window on the calling thread, which must
            // therefore run a message loop.
            this.AssignHandle(hiddenForm.Handle);
            channels = new Hashtable();

            // RegisterWindowMessage returns the same number for the same string in every process,
            // and this is how sender and receiver agree on ids. Changing a string breaks
            // compatibility with processes using the old one.
            wmCtStarting = (Int32)InterOpUtil.RegisterWindowMessage(wmCtStartingString);
            wmCtStarted = (Int32)InterOpUtil.RegisterWindowMessage(wmCtStartedString);
            wmCtStopping = (Int32)InterOpUtil.RegisterWindowMessage(wmCtStoppingString);
            wmCtHeartBeat = (Int32)InterOpUtil.RegisterWindowMessage(wmCtHeartBeatString);
            wmCtStop = (Int32)InterOpUtil.RegisterWindowMessage(wmCtStopString);
            wmCtStatus = (Int32)InterOpUtil.RegisterWindowMessage(wmCtStatusString);
            wmCtKernel = (Int32)InterOpUtil.RegisterWindowMessage(wmCtKernelString);
            wmCtRestartProcess = (Int32)InterOpUtil.RegisterWindowMessage(wmCtRestartProcessString);
            wmCtException = (Int32)InterOpUtil.RegisterWindowMessage(wmCtExceptionString);
            wmCtExceptionCompleted = (Int32)InterOpUtil.RegisterWindowMessage(wmCtExceptionCompletedString);
            wmCtReloadRDB = (Int32)InterOpUtil.RegisterWindowMessage(wmCtReloadRDBString);


        }

        /// <summary>
        /// WndProc overridden function used by the hidden form
        /// once the object is AssignedHandle it will received messages through this function
        /// </summary>
        /// <param name="m">current message</param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            #region wndproc
            Boolean processed = false;
            if (m.Msg == wmCtStarting)
            {
                #region wmCtStragingMessage

                // Only Starting registers a channel unconditionally for a known process, which
                // replaces any handle stored earlier for the same id. The handle comes from
                // lParam.
                Int32 id = m.WParam.ToInt32();
                object Process=RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                if (Process != null)
                {                                                            
                    addChannel(id, m.LParam);
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(Process, id, 
                        CommunicationMessageTypeEnum.Starting, 0, string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;

                processed = true;

                #endregion
            }
            else if (m.Msg == wmCtStarted)
            {
                #region wmCtStartedMessage

                //read the process id
                Int32 id = m.WParam.ToInt32();
                object process = RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                //add the process id to the hash table so that subsquent window messages from the process
                //can be identified
                if (!channels.ContainsKey(id) && process != null)
                    addChannel(id, m.LParam);

                if (channels.ContainsKey(id))
                {
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(process, id,
                        CommunicationMessageTypeEnum.Started, 0, string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;

                processed = true;

                #endregion
            }
            else if (m.Msg == wmCtHeartBeat)
            {
                #region wmCtHeartBeat

                Int32 id = m.WParam.ToInt32();

                // Heartbeat, Stop, RestartProcess and Exception reports are only accepted from a
                // process that already has a channel. A process still gets a null ID here if it
                // has left the process list since registering.
                if (channels.ContainsKey(id))
                {
                    object process=RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(process, id,
                        CommunicationMessageTypeEnum.HeartBeat, 0, string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;

                processed = true;

                #endregion
            }
            else if (m.Msg == wmCtStopping)
            {
                #region wmCtStopping

                Int32 id = m.WParam.ToInt32();
                object Process = RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                //add the process id to the hash table so that subsquent window messages from the process
                //can be identified
                if (!channels.ContainsKey(id) && Process!=null)
                    addChannel(id, m.LParam);

                if (channels.ContainsKey(id))
                {
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(Process, id,
                        CommunicationMessageTypeEnum.Stopping, 0, string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;
                processed = true;

                #endregion
            }
            else if (m.Msg == wmCtStop)
            {
                #region wmCtStop

                Int32 id = m.WParam.ToInt32();

                if (channels.ContainsKey(id))
                {
                    object Process = RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(Process, id,
                         CommunicationMessageTypeEnum.Stop, m.LParam.ToInt32(), string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;
                processed = true;

                #endregion
            }
            else if (m.Msg == wmCtRestartProcess)
            {
                #region wmCtRestartProcess

                Int32 id = m.WParam.ToInt32();

                if (channels.ContainsKey(id))
                {
                    object Process = RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(Process, id,
                         CommunicationMessageTypeEnum.RestartProcess, m.LParam.ToInt32(), string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;
                processed = true;

                #endregion
            }
            else if (m.Msg == wmCtException)
            {
                #region wmCtException

                Int32 id = m.WParam.ToInt32();

                if (channels.ContainsKey(id))
                {
                    object Process = RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(Process, id,
                         CommunicationMessageTypeEnum.Exception, m.LParam.ToInt32(), string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;
                processed = true;

                #endregion
            }
            else if (m.Msg == wmCtExceptionCompleted || m.Msg == wmCtReloadRDB)
            {
                #region wmCtExceptionCompleted, wmCtReloadRDB

                // A process answers a reload request with the result in lParam (RDBReloadReturnStateEnum).
                Int32 id = m.WParam.ToInt32();

                if (channels.ContainsKey(id))
                {
                    object Process = RuntimeManager.Instance.TorlerenProcesses.FindMatchProcess(id);
                    OnMessageReceived(new MessageReceivedEventArgs(new CommunicationMessage(Process, id,
                         m.Msg == wmCtReloadRDB ? CommunicationMessageTypeEnum.ReloadRDBError : CommunicationMessageTypeEnum.ExceptionCompleted, m.LParam.ToInt32(), string.Empty)));
                    m.Result = msgProcessed;
                }
                else
                    m.Result = msgProcessedError;
                processed = true;

                #endregion
            }
            else if (m.Msg == WM_COPYDATA)
            {
                #region copyData
                // Any failure reading the payload is swallowed and answered as not handled, so a
                // malformed sender cannot break the message loop.
                try
                {
                    //variable to indicate is valid copydata message
                    bool validMsg = false;
                    IntPtr handle = m.WParam;
                    //read the copy data structure from the lparam member of the message parameter
                    CopyDataStruct copyData = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));

                    // For WM_COPYDATA the process id comes from dwData and the sender window from
                    // wParam, unlike the registered messages, which carry the id in wParam.
                    Int32 id = copyData.dwData.ToInt32();
                    object process = RuntimeManager.Instance.
                        TorlerenProcesses.FindMatchProcess(id);
                    //add the process id to the hash table so that subsquent window messages from the process
                    //can be identified
                    if (!channels.ContainsKey(id) && process != null)
                        addChannel(id, handle);

                    // A WM_COPYDATA payload is accepted only when the sender's window handle
                    // matches the one stored for this process id and cbData equals the marshalled
                    // size of VerboseInfo. A size mismatch leaves the message unread and returns
                    // zero, so any layout change to VerboseInfo must be made on both sides.
                    if (channels.ContainsKey(id) && (IntPtr)channels[id] == handle &&
                        copyData.cbData == Marshal.SizeOf(typeof(VerboseInfo)))
                    {
                        // Interpret the Copy Data that was sent by using the Marshaller
                        validMsg = true;
                        VerboseInfo verboseInfo = (VerboseInfo)Marshal.PtrToStructure(copyData.lpData, typeof(VerboseInfo));
                        CommunicationMessage commMsg = new CommunicationMessage();
                        commMsg.ID = process;
                        commMsg.ProcessID = id;
                        commMsg.StringField = string.Empty;
                        switch (verboseInfo.nType)
                        {
                            case VerboseTypeEnum.Open:
                                commMsg.MsgType = CommunicationMessageTypeEnum.VerboseOpen;
                                break;
                            case VerboseTypeEnum.Gas:
                                commMsg.MsgType = CommunicationMessageTypeEnum.VerboseGas;
                                commMsg.IntField = verboseInfo.nGas;
                                break;
                            case VerboseTypeEnum.Msg:
                            case VerboseTypeEnum.ErrMsg:
                                commMsg.MsgType = ((verboseInfo.nType == VerboseTypeEnum.Msg) ?
                                    CommunicationMessageTypeEnum.VerboseMsg :
                                    CommunicationMessageTypeEnum.VerboseErrMsg);
                                // The buffer is decoded with the system ANSI code page and cut at
                                // the first null, so bytes after the terminator are ignored. Split
                                // always returns at least one element, so temp[0] exists even for
                                // an all-null buffer.
                                String[] temp = System.Text.Encoding.Default.GetString(verboseInfo.sMsg).Split('\0');
                                if (temp.Length > 0)
                                {
                                    // Newlines become spaces before trimming so a multi-line
                                    // report stays on one line. For example, "Disk\nfull\n"
                                    // becomes "Disk full".
                                    string message = temp[0].Replace('\n', ' ');
                                    commMsg.StringField = message.Trim();
                                }
                                break;
                            case VerboseTypeEnum.Close:
                                commMsg.MsgType = CommunicationMessageTypeEnum.VerboseClose;
                                break;
                            // A type code outside the known values is rejected here, and the
                            // message is answered as not handled.
                            default:
                                validMsg = false;
                                break;
                        }

                        if (validMsg)
                        {
                            OnMessageReceived(new MessageReceivedEventArgs(commMsg));
                            m.Result = msgProcessed;
                        }
                        else
                            m.Result = msgNotProcessed;
                    }
                    else
                    {
                        m.Result = msgNotProcessed;
                    }
                }
                catch (Exception)
                {
                    m.Result = msgNotProcessed;
                }
                processed = true;

                #endregion
            }

            //only if message has not been processed or not handled pass it to the native window to fill in
            if (!processed)
            {
                base.WndProc(ref m);
            }
            #endregion
        }
        #region events
        /// <summary>
        /// Trigger the event listner with the event args
        /// </summary>
        /// <param name="e">message received event args</param>
        protected virtual void OnMessageReceived(MessageReceivedEventArgs e)
        {
            // The delegate is invoked on the window's message-loop thread, so handlers run inside
            // WndProc and delay the reply to the sender.
            if (h != null)
            {
                h(this, e);
            }
        }
        #endregion
        /// <summary>
        /// Add the process Id and the windows handle into the hashlist, use for routing the messages back to the 
        /// correct window handle associated with the process
        /// </summary>
        /// <param name="id">process id associated with the window handle</param>
        /// <param name="handle">window handle</param>
        protected void addChannel(Int32 id, IntPtr handle)
        {
            channels[id] = handle;
        }


        #region ICommunication Members

        /// <summary>
        /// Triggered when a valid message is received
        /// </summary>
        public event MessageReceivedEventHandler MessageReceived
        {
            // Synchronized add and remove lock on this instance, so subscriptions from other
            // threads do not lose handlers. ClearMessageReceived does not take that lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {h += value;}
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {h -= value;}
        }

        /// <summary>
        /// Clear Message Received
        /// </summary>
        public void ClearMessageReceived()
        {
            h = null;
        }
        /// <summary>
        /// Send a ICommunication by the Window Message comm methods
        /// This function is invoked by ICommunication.SendMessage
        /// </summary>
        /// <param name="comMsg">new ICommunication to send to the target process</param>
        /// <returns>true if message is successfully sent</returns>
        public virtual bool SendMessage(CommunicationMessage comMsg)
        {
            Boolean retVal = false;
            //choose the window handle based on the process ID, all Globals use HWND_BROADCAST
            //and all specific process use the process ID
            IntPtr windowHandle = IntPtr.Zero;
            Int32 processId = comMsg.ProcessID;
            // Process id zero, CommunicationMessage.BroadCastID, posts to every top-level window.
            // Any other id must already have a channel, or an ArgumentOutOfRangeException is
            // thrown.
            if (processId == 0)
                windowHandle = InterOpUtil.HWND_BROADCAST;
            else if (channels.ContainsKey(processId))
                windowHandle = (IntPtr)channels[processId];
            else
                throw new ArgumentOutOfRangeException("comMsg.ID");


            Boolean send = false;
            //step through the message types that are supported
            //once a valid message is found set the send
            uint message = 0;
            IntPtr wParam = IntPtr.Zero;
            switch (comMsg.MsgType)
            {
                case CommunicationMessageTypeEnum.Stop:
                    message = (uint)wmCtStop;
                    wParam = ((IntPtr)comMsg.IntField);
                    send = true;
                    break;
                case CommunicationMessageTypeEnum.Status:
                    message = (uint)wmCtStatus;
                    // Status sends this window's own handle in wParam, so the receiver knows where
                    // to reply. Stop, Kernel and ReloadRDB pass IntField as their argument instead.
                    wParam = hiddenForm.Handle;
                    send = true;
                    break;
                case CommunicationMessageTypeEnum.Kernel:
                    message = (uint)wmCtKernel;
                    wParam = ((IntPtr)comMsg.IntField);
                    send = true;
                    break;
                case CommunicationMessageTypeEnum.ReloadRDB:
                    message = (uint)wmCtReloadRDB;
                    wParam = ((IntPtr)comMsg.IntField);
                    send = true;
                    break;
                // Only Stop, Status, Kernel and ReloadRDB can be sent. Every other type throws, so send is
                // always true after the switch.
                default:
                    throw new ArgumentOutOfRangeException("comMsg.MsgType");
            }

            //only send the message if there was a valid message
            if (send)
            {
                // PostMessage only queues the message and does not wait. A true result means it
                // was posted, not that it was acted on.
                retVal = InterOpUtil.PostMessage(windowHandle, message, wParam, System.IntPtr.Zero);
            }

            return retVal;
        }

        #endregion
    }
}
