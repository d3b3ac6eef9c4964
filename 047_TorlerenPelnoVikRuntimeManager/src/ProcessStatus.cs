using System;
using Torleren.PelnoVik.InterProcessComms;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Represents the status of a process, including its state, assigned 
    /// state message and instance statistics.
    /// </summary>
    public class ProcessStatus
    {
        #region State events.
        /// <summary>
        /// Occurs when the state of a process has changed.
        /// </summary>
        public event EventHandler StateChanged;


        /// <summary>
        /// Occurs when the state message of a process has changed.
        /// </summary>
        public event EventHandler MessageChanged;


        /// <summary>
        /// Occurs when the gas gauge (statistic) of a process has changed.
        /// </summary>
        public event EventHandler GasChanged;
        #endregion

        #region State
        /// <summary>
        /// Gets or sets the state of a process
        /// </summary>
        public InstanceStateEnum State
        {
            get
            {
                return this.state;
            }
            
            set
            {
                lock (stateLock)
                {
                    if (this.state != value)
                    {
                        // A change to Stopped keeps any existing exit flags and records how the
                        // process ended; a change to any other state clears all three flags.
                        if (value == InstanceStateEnum.Stopped)
                        {
                            // After a SysAbort shutdown, neither the exception flag nor the
                            // abnormal flag is set.
                            if (sysAbortExit == false)
                            {
                                if (this.state == InstanceStateEnum.Exception)
                                {
                                    exceptionExit = true;
                                }
                                else
                                {
                                    // Stopping from Stopping or Hanging counts as a normal end;
                                    // stopping from any other state, such as Running, counts as
                                    // abnormal.
                                    switch (this.state)
                                    {
                                        case InstanceStateEnum.Stopping:
                                        case InstanceStateEnum.Hanging:
                                            break;

                                        default:
                                            abnormalExit = true;
                                            break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            exceptionExit = false;
                            abnormalExit = false;
                            sysAbortExit = false;
                        }

                        this.state = value;
                        // gas is reset to zero without raising GasChanged; listeners see the new
                        // value only through StateChanged.
                        this.gas = 0;

                        onStateChanged(EventArgs.Empty);

                        // While keepMessage is set, a one-shot or error message stays in place
                        // across state changes.
                        if (this.keepMessage == false)
                        {
                            // Reset the message
                            this.message = string.Empty;
                            onMessageChanged(EventArgs.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get if Stopped with an abnormal exit
        /// </summary>
        public bool AbnormalExit
        {
            get
            {
                return this.abnormalExit;
            }
        }

        /// <summary>
        /// Get if Stopped with an exception
        /// </summary>
        public bool ExceptionExit
        {
            get
            {
                return this.exceptionExit;
            }
        }

        /// <summary>
        /// Get if Stopped with a SysAbort
        /// </summary>
        public bool SysAbortExit
        {
            get
            {
                return this.sysAbortExit;
            }
        }

        /// <summary>
        /// Gets or sets the message of a process state.
        /// </summary>
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                // All events are raised while stateLock is held, so handlers must not wait on
                // another thread that sets this status.
                lock (stateLock)
                {
                    if (message != value)
                    {
                        message = value;
                        this.gas = 0;
                        onMessageChanged(EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the statistics of the process.
        /// </summary>
        public int Gas
        {
            get
            {
                return gas;
            }
            set
            {
                // The value is clamped to 0..100, so -5 is stored as 0 and 150 as 100.
                int newGas = ((value < 0) ? 0 : value);
                newGas = ((newGas > 100) ? 100 : newGas);

                lock (stateLock)
                {
                    if (gas != newGas)
                    {
                        gas = newGas;
                        onGasChanged(EventArgs.Empty);
                    }
                }
            }
        }
        #endregion

        #region Public implementation

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proc">
        /// The current process.
        /// </param>        
        public ProcessStatus( ITorlerenProcess proc ) : this()
        {
            // The handler is never removed, so this status stays referenced for as long as proc
            // is.
            proc.InstanceMessageReceived += new MessageReceivedEventHandler(instanceMessageReceived);
        }

        /// <summary>
        /// Returns a textual description of a process state represented by
        /// an instance of ProcessStatus.
        /// </summary>
        public override string ToString()
        {
            return "State(" + this.state + ", " + this.message + ", " + this.gas + ")";
        }
        #endregion

        #region Private Implementation
        /// <summary>
        /// private constructor
        /// </summary>
        private ProcessStatus()
        {
            gas = 0;
            state = InstanceStateEnum.Stopped;
        }


        /// <summary>
        /// process a message handler
        /// </summary>
        /// <param name="sender">
        /// the sender of the message.
        /// </param>
        /// <param name="e">
        /// the message being processed.
        /// </param>
        private void instanceMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            if (e.Message.MsgType == CommunicationMessageTypeEnum.Starting)
            {
                multipleUpdate( InstanceStateEnum.Starting, string.Empty, 0 );
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.Started)
            {
                multipleUpdate( InstanceStateEnum.Running, string.Empty, 0 );
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.Stop)
            {
                State = InstanceStateEnum.Stopping;
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.ReloadRDB)
            {
                // A reload request is ignored while in the Exception state so that the exception
                // state is not overwritten.
                if (this.State != InstanceStateEnum.Exception)
                {
                    multipleUpdate(InstanceStateEnum.Reloading, string.Empty, 0);
                    this.keepMessage = false;
                }
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.ReloadRDBError)
            {
                // Only do it if not in exception state. If in exception state the $ExceptionEx_RDB_Reload database function will
                // update Cicrt.ini [StatusUpdate] Section. 
                if (this.State != InstanceStateEnum.Exception)
                {
                    // IntField is the reload result. 0 means complete and clears keepMessage. 1 to
                    // 3 set a fixed text and leave keepMessage unchanged. Any other value shows
                    // the code and sets keepMessage.
                    switch (e.Message.IntField)
                    {
                        case 0:
                            multipleUpdate(
                                InstanceStateEnum.Running,
                                string.Format(
                                    global::Torleren.PelnoVik.RuntimeManager.Resources.UIResources.strRDBReloadComplete,
                                    System.DateTime.Now.ToLongTimeString(),
                                    System.DateTime.Now.ToLongDateString()
                                ),
                                0
                            );
                            this.keepMessage = false;
                            break;
                        case 1:
                            multipleUpdate(
                                InstanceStateEnum.Running,
                                global::Torleren.PelnoVik.RuntimeManager.Resources.UIResources.strRDBReloadBusy,
                                0
                            );
                            break;
                        case 2:
                            multipleUpdate(
                                InstanceStateEnum.Running,
                                global::Torleren.PelnoVik.RuntimeManager.Resources.UIResources.strRDBReloadFailure,
                                0
                            );
                            break;
                        case 3:
                            multipleUpdate(
                                InstanceStateEnum.Running,
                                global::Torleren.PelnoVik.RuntimeManager.Resources.UIResources.strRDBReloadDisabled,
                                0
                            );
                            break;
                        default:
                            multipleUpdate(
                                InstanceStateEnum.Running,
                                string.Format(
                                    global::Torleren.PelnoVik.RuntimeManager.Resources.UIResources.strRDBReloadUnknownError,
                                    e.Message.IntField
                                ),
                                0
                            );
                            // So we keep this message until the db reload message is processed
                            this.keepMessage = true;
                            break;
                    }
                }
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.Hanging
                     || e.Message.MsgType == CommunicationMessageTypeEnum.Identifying)
            {
                // A hang or identify notice clears the message and gas, but keeps the state and
                // keeps a held message.
                if (this.keepMessage == false)
                {
                    multipleUpdate(this.state, string.Empty, 0);
                }
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.Message)
            {
                if (this.keepMessage == false)
                {
                    Message = e.Message.StringField;
                }
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.MessageOneShot)
            {
                // A one-shot message is always applied and then held until a reload request, a
                // successful reload result, or a Stopped message clears keepMessage.
                Message = e.Message.StringField;
                this.keepMessage = true;
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.Gas)
            {
                if (this.keepMessage == false)
                {
                    Gas = e.Message.IntField;
                }
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.Exception)
            {
                State = InstanceStateEnum.Exception;
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.ExceptionDump)
            {
                State = InstanceStateEnum.Stopped;
            }
            else if (e.Message.MsgType == CommunicationMessageTypeEnum.Stopped)
            {
                RuntimeManager.ShutdownModes shutMode = (RuntimeManager.ShutdownModes)e.Message.IntField;
                // sysAbortExit must be set before the State change, because the Stopped setter
                // reads it to decide which exit flags to record.
                if (shutMode == RuntimeManager.ShutdownModes.SysAbort)
                {
                    sysAbortExit = true;
                }
                
                State = InstanceStateEnum.Stopped;
                // keepMessage is cleared only after the state change, so the held message survives
                // the Stopped transition itself.
                this.keepMessage = false;
            }
        }


        /// <summary>
        /// allows for multiple status updates in one operation.
        /// </summary>
        /// <param name="state">
        /// the state of the process.
        /// </param>
        /// <param name="message">
        /// the message to be displayed, if any with respect
        /// to the process.
        /// </param>
        /// <param name="gas">
        /// a statistic, if any, with respect to the process.
        /// </param>
        private void multipleUpdate(InstanceStateEnum state, string message, int gas)
        {
            // This path sets the fields directly, so it neither updates nor clears the exit flags
            // and does not reset gas the way the State setter does.
            lock (stateLock)
            {
                if (this.state != state)
                {
                    this.state = state;
                    onStateChanged(EventArgs.Empty);
                }

                if (this.message != message)
                {
                    this.message = message;
                    onMessageChanged(EventArgs.Empty);
                }

                if (this.gas != gas)
                {
                    this.gas = gas;
                    onGasChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// throws a state change event.
        /// </summary>
        /// <param name="e">
        /// the event arguments.
        /// </param>
        private void onStateChanged(EventArgs e)
        {
            if (StateChanged != null)
            {
                StateChanged(this, e);
            }
        }


        /// <summary>
        /// throws a message change event.
        /// </summary>
        /// <param name="e">
        /// the message changed event arguments.
        /// </param>
        private void onMessageChanged(EventArgs e)
        {
            if (MessageChanged != null)
            {
                MessageChanged(this, e);
            }
        }


        /// <summary>
        /// throws a process' stats changed event.
        /// </summary>
        /// <param name="e">
        /// the event arguments.
        /// </param>
        private void onGasChanged(EventArgs e)
        {
            if (GasChanged != null)
            {
                GasChanged(this, e);
            }
        }
        #endregion

        #region Private Attributes
        /// <summary>
        /// stores the process state.
        /// </summary>
        private InstanceStateEnum state;


        /// <summary>
        /// syncronization obejct for state.
        /// </summary>
        private object stateLock = new object();


        /// <summary>
        /// stores the process message.
        /// </summary>
        private string message = String.Empty;


        /// <summary>
        /// stores the process gas.
        /// </summary>
        private int gas;


        /// <summary>
        /// Stores if the process exited abnormally.
        /// </summary>
        private bool abnormalExit = false;


        /// <summary>
        /// Stores if the process exited with an exception.
        /// </summary>
        private bool exceptionExit;


        /// <summary>
        /// Stores if the process exited after SysAbort was issued.
        /// </summary>
        private bool sysAbortExit = false;


        /// <summary>
        /// Stores status in the message function until it is released
        /// </summary>
        private bool keepMessage = false;
        #endregion
    }
}
