using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Linq;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using PCS.Security.ResourceProtection;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// NamedPipeListener class represents a transport listener for named pipes connections.
    /// </summary>
    public class NamedPipeListener : TransportListener
    {
        #region Data Members

        /// <summary>
        /// A name associated with this named pipe transport.
        /// </summary>
        private string _pipeName;

        /// <summary>
        /// The source NamedPipeServerStream.
        /// </summary>
        private NamedPipeServerStream _listenerStream;

        /// <summary>
        /// True if remote clients are allowed to connect.
        /// </summary>
        private readonly bool _allowRemote;

        /// <summary>
        /// The listen timer task is used to periodically attempt to create a named pipe for listening.
        /// </summary>
        private TimerTask _listenTimerTask;

        /// <summary>
        /// The SSL stream configuration factory.
        /// </summary>
        private readonly ISecureStreamConfigurationFactory _sslStreamConfigurationFactory;

        /// <summary>
        /// The diagnostics service
        /// </summary>
        private readonly ISecureConnectionWorkerDiagnosticService _diagnostics;

        /// <summary>
        /// The security model
        /// </summary>
        private readonly ISecurityModel _securityModel;

        /// <summary>
        /// The name of the secure resource
        /// </summary>
        private readonly string _secureResourceName;

        #endregion

        /// <summary>
        /// Initializes a new instance of <c>NamedPipeListener</c> class.
        /// </summary>
        /// <param name="taskQueue">A task queue to use internally for managing open/close work.</param>
        /// <param name="pipeName">A name associated with this named pipe transport.</param>
        /// <param name="allowRemote">True if remote clients are allowed to connect.</param>
        /// <param name="diagnostics">The diagnostic service.</param>
        /// <param name="sslStreamConfigurationFactory">The SSL stream configuration factory.</param>
        public NamedPipeListener(ITaskQueue taskQueue, string pipeName, string secureResourceName, bool allowRemote, IDiagnosticService diagnostics, ISecureStreamConfigurationFactory sslStreamConfigurationFactory = null)
            : base(taskQueue, null)
        {
            _pipeName = pipeName;
            _secureResourceName = secureResourceName;
            _allowRemote = allowRemote;
            // diagnostics is required; the SSL factory is optional and, when absent, leaves no
            // security model.
            _diagnostics = new SecureConnectionWorkerDiagnosticService(diagnostics ?? throw new ArgumentNullException(nameof(diagnostics)));
            _sslStreamConfigurationFactory = sslStreamConfigurationFactory;
            _securityModel = _sslStreamConfigurationFactory?.SecurityModel;
        }

        #region TransportListener Overrides

        /// <summary>
        /// Executed within the task queue, start the listener by creating a timer task that invokes the Listening method
        /// </summary>
        /// <param name="startupTask">The task executing this method.</param>
        protected override void Startup(Task startupTask)
        {
            // Runs on the task queue, which serialises it with Shutdown and the accept callbacks
            // that check State.
            Debug.Assert(State == ConnectionState.Opening);

            State = ConnectionState.Listening;

            // Creates have to be retried as the there is only a finite number of named pipes allowed on a per host basis.
            // This allows us to work with other transport listeners gracefully.
            _listenTimerTask = new TimerTask(
                TcpipTransportSettings.Default.ListenerRetryTime,
                TcpipTransportSettings.Default.ListenerRetryTime,
                TaskQueue,
                Listening);

            _listenTimerTask.Execute();
        }

        /// <summary>
        /// Executed within the task queue, clean-up as required.
        /// </summary>
        /// <param name="shutdownTask">The task executing this method.</param>
        protected override void Shutdown(Task shutdownTask)
        {
            // The timer is disposed before the stream so no new accept is started against a
            // listener that is closing.
            Debug.Assert(State == ConnectionState.Closing);

            // Dispose of timer tasks.
            if (_listenTimerTask != null)
            {
                _listenTimerTask.Dispose();
                _listenTimerTask = null;
            }

            // Store the state.
            if (_listenerStream != null)
            {
                // Disposing the waiting server stream ends any pending BeginWaitForConnection; its
                // callback then sees a non-Listening state and does nothing.
                _listenerStream.Dispose();
                _listenerStream = null;
            }

            State = ConnectionState.Closed;
        }

        #endregion

        #region Private
        /// <summary>
        /// Begins an asychronous wait for an incoming connection request.
        /// </summary>
        private void BeginAccept()
        {
            NamedPipeServerStream serverStream = null;

            PipeSecurity pipeSecurity = null;

            // A configured named-pipe resource whose name matches case-insensitively supplies the
            // ACL; otherwise the default grants the current user read/write plus new instances,
            // and gives LocalSystem and Administrators full control. Pipes on Unix have no ACL.
            if (_securityModel?.Resources.Any((r) => (r.Type == SecureResourceType.NamedPipe) && string.Equals(r.Name, _secureResourceName, StringComparison.CurrentCultureIgnoreCase)) == true)
            {
                pipeSecurity = (PipeSecurity)this._securityModel.GetSecurityForResource(_secureResourceName);
            }
            else if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                pipeSecurity = new System.IO.Pipes.PipeSecurity();

                pipeSecurity.AddAccessRule(new System.IO.Pipes.PipeAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User,
                    System.IO.Pipes.PipeAccessRights.ReadWrite | System.IO.Pipes.PipeAccessRights.CreateNewInstance | System.IO.Pipes.PipeAccessRights.Synchronize, System.Security.AccessControl.AccessControlType.Allow));

                pipeSecurity.AddAccessRule(new System.IO.Pipes.PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null),
                    System.IO.Pipes.PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));

                pipeSecurity.AddAccessRule(new System.IO.Pipes.PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null),
                    System.IO.Pipes.PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            }

            // Denying the Network SID blocks clients coming over the network, and deny rules take
            // precedence over the allow rules above; this applies to both the configured and the
            // default ACL.
            if (!_allowRemote && pipeSecurity != null)
            {
                pipeSecurity.AddAccessRule(new System.IO.Pipes.PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NetworkSid, null),
                    System.IO.Pipes.PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Deny));
            }

            // Allows up to 254 server instances of this pipe name, byte mode, asynchronous I/O,
            // and default buffer sizes of 0.
            serverStream = NamedPipeServerStreamConstructors.New(
                _pipeName,
                PipeDirection.InOut,
                254,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                0,
                0,
                pipeSecurity);

            // Store the state.
            _listenerStream = serverStream;

            // Wait for a connection.
            serverStream.BeginWaitForConnection(
                (asyncResult) =>
                {
                    // Return processing to the listener task queue.
                    new Task(TaskQueue, (t) =>
                    {
                        // Make sure we are in the correct state because they
                        // may have moved us into shutdown while we were waiting.
                        if (State == ConnectionState.Listening)
                        {
                            // Finish waiting for the connection.
                            serverStream.EndWaitForConnection(asyncResult);

                            // Create a Transport and finish the session initialisation.
                            NamedPipeTransport transport = new NamedPipeTransport(TaskManager.CreateQueue(serverStream.ToString()),
                                serverStream, _pipeName, _diagnostics, _sslStreamConfigurationFactory);

                            // Accepted the new client connect by calling the base class.
                            OnAccepted(transport);

                            // Fires the timer at once so a fresh server instance is listening for
                            // the next client, then retries on the usual interval if that fails.
                            _listenTimerTask.Change(0, TcpipTransportSettings.Default.ListenerRetryTime);
                        }
                    }).Enqueue();
                } , null);
               
        }

        /// <summary>
        /// Called periodically after the listener has successfully started 
        /// until the listener close method is called.
        /// The task is used to ensure there is always a connection registered to listen for incoming clients connections.
        /// </summary>
        private void Listening(Task listeningTask)
        {
            try
            {
                BeginAccept();

                ((TimerTask)listeningTask).Stop();
            }
            catch (Exception ex)
            {
                // A failure here, such as no free pipe instances or access denied, is expected
                // during retries, so it is logged only at verbose level.
                if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
                {
                    Logger.Write("NamedPipeListener::Listening(): " + ex, 30, TraceEventType.Verbose, "Transport");
                }
            }
        }

        #endregion
    }
}
