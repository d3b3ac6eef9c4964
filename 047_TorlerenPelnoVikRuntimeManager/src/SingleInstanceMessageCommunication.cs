using System.Windows.Forms;
using Torleren.PelnoVik.InterProcessComms;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Extends Window Message Communication, focusing on communication messagse. 
    /// </summary>
    public class SingleInstanceMessageCommunication : WindowMessageCommunication
    {
        /// <summary>
        /// The WM_COPYDATA windows message.
        /// </summary>
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="firstInstance">
        /// whether this is the first instance of this process.
        /// </param>
        public SingleInstanceMessageCommunication(bool firstInstance)
            : base(firstInstance ?"PelnoVikRuntimeManagerSingleInstanceHiddenWindow" : "")
        {
            // A later instance has no hidden window of its own; it sends to the first instance
            // through channel -1 and is not connected if that window cannot be found.
            if (firstInstance == false)
            {
                // if this is not the first instance then we need to know where
                // the first instance is!
                IntPtr hWnd = InterOpUtil.FindWindow(null, "PelnoVikRuntimeManagerSingleInstanceHiddenWindow");
                
                if (hWnd != IntPtr.Zero)
                {
                    addChannel(-1, hWnd);
                }
            }
        }

        /// <summary>
        /// WndProc processing of non-standard messages. Process the
        /// messages coming in from the COPYDATASTRUCT Windows mechanism.
        /// </summary>
        /// <param name="m">
        /// message being sent to the hidden window.
        /// </param>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            bool handled = false;

            // From WinUser.h and as a work around for .Net Winforms not
            // handling the WM_COPYDATA windows messages.
            if (m.Msg == WM_COPYDATA)
            {
                bool copyDataHandled = true;

                CopyDataStruct cpData = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));
                // The payload is always treated as a VerboseInfo whatever dwData holds; only nType
                // decides whether the message is used.
                VerboseInfo verboseData = (VerboseInfo)Marshal.PtrToStructure(cpData.lpData, typeof(VerboseInfo));

                CommunicationMessage rcvMsg = new CommunicationMessage();
                rcvMsg.ID = null;
                rcvMsg.ProcessID = -1;
                rcvMsg.StringField = String.Empty;

                switch (verboseData.nType)
                {
                    case VerboseTypeEnum.VerboseTrace:
                    {
                        rcvMsg.MsgType = CommunicationMessageTypeEnum.VerboseTrace;
                        
                        // The text ends at the first zero byte or at the end of the array. A
                        // leading zero gives an empty StringField.
                        int length = 0;
                        // This must be done because the count of bytes might be 0
                        long bytes = 0;
                        // Verbose error messages are ARRAY [0..1024] of BYTE NOARRAY;
                        while (bytes < verboseData.sMsg.LongLength && verboseData.sMsg[bytes] != 0)
                        {
                            ++length;
                            ++bytes;
                        }
                        if (length > 0)
                        {
                            rcvMsg.StringField = Encoding.Default.GetString(verboseData.sMsg, 0, length);
                        }
                    } 
                    break;

                    default:
                    {
                        copyDataHandled = false;
                    }
                    break;
                }

                if (copyDataHandled)
                {
                    OnMessageReceived(new MessageReceivedEventArgs(rcvMsg));
                    m.Result = msgProcessed;
                }
                else
                {
                    m.Result = msgNotProcessed;
                }

                // Every WM_COPYDATA is answered here and never passed to the base class, even when
                // its type is not handled.
                handled = true;
            }

            if (handled == false)
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// alternate send mechanism.
        /// </summary>
        /// <param name="hWnd">
        /// the window handle to send the message to.
        /// </param>
        /// <param name="verboseInfo">
        /// the message to send.
        /// </param>
        /// <returns>
        /// whether the message was sent successfully.
        /// </returns>
        private bool SendVerboseMessage(IntPtr hWnd, VerboseInfo verboseInfo)
        {
            CopyDataStruct cpData = new CopyDataStruct();
            cpData.dwData = new IntPtr(-1);
            cpData.cbData = Marshal.SizeOf(verboseInfo);
            // Allocate memory for the data and copy
            IntPtr ptrCopyData = Marshal.AllocHGlobal(cpData.cbData);
            try
            {
                Marshal.StructureToPtr(verboseInfo, ptrCopyData, false);
                cpData.lpData = ptrCopyData;
                
                IntPtr ptrCpData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CopyDataStruct)));
                try
                {
                    Marshal.StructureToPtr(cpData, ptrCpData, false);
                    return InterOpUtil.SendMessage(hWnd, (uint)WM_COPYDATA, this.Handle, ptrCpData);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptrCpData);
                }
            }
            finally
            {
                // cpData.lpData holds the same pointer as ptrCopyData, so the outer block frees
                // that first buffer. Both buffers may be freed once SendMessage returns, because
                // that call is synchronous.
                Marshal.FreeHGlobal(cpData.lpData);
            }
        }


        /// <summary>
        /// sends a message to the first Torleren Runtime Manager. Override of
        /// base method.
        /// </summary>
        /// <param name="comMsg">
        /// the message containing the Verbose string. 
        /// </param>
        /// <returns>
        /// whether the message was able to be sent.
        /// </returns>
        public override bool SendMessage(CommunicationMessage comMsg)
        {
            int processID = comMsg.ProcessID;
            
            // Only channel -1, the first instance's window, is supported.
            if (processID != -1)
            {
                throw new ArgumentOutOfRangeException("comMsg.ID");
            }

            IntPtr hWnd = (IntPtr)channels[processID];
            
            switch (comMsg.MsgType)
            {
                case CommunicationMessageTypeEnum.VerboseTrace:
                {
                    VerboseInfo verboseWindowMessage = new VerboseInfo
                    {
                        nType = VerboseTypeEnum.VerboseTrace,
                        nGas = 0,
                        sMsg = new byte[1024]
                    };

                    // The length is counted in characters, then reduced until the encoded bytes
                    // fit in sMsg. At exactly 1024 bytes no
                    // terminating zero remains, and the receiver then reads to the end of the
                    // array.
                    int length = Math.Min(comMsg.StringField.Length, 1024);
                    while (Encoding.Default.GetByteCount(comMsg.StringField.Substring(0, length)) > 1024) { --length; }
                    Encoding.Default.GetBytes(comMsg.StringField, 0, length, verboseWindowMessage.sMsg, 0);
                    
                    return SendVerboseMessage(hWnd, verboseWindowMessage);
                }
                default:
                {
                    throw new ArgumentOutOfRangeException( "comMsg.MsgType" );
                }
            }
        }
    }
}
