using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using System.Globalization;
using System.Diagnostics;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// The NamedPipeTransport class encapsulates a Named Pipe.
    /// </summary>
    public class NamedPipeTransport : StreamTransport<PipeStream>, ITransport
    {
        /// <summary>
        /// Timeout for connect operation.
        /// </summary>
        const int PipeConnectTimeout = 2000;

        // The pipe name.
        string _name;

        #region Construct / Initialise

        /// <summary>
        /// Constructor for Client side
        /// </summary>
        /// <param name="taskQueue">A task queue to use internally for managing open/close work.</param>
        /// <param name="name">Pipe name.</param>
        /// <param name="secureResourceName">Name of security resource to use for pipe server</param>
        /// <param name="diagnostics">The diagnostic service to use.</param>
        public NamedPipeTransport(ITaskQueue taskQueue, string name, string secureResourceName, IDiagnosticService diagnostics,
                    ISecureStreamConfigurationFactory secureStreamConfigurationFactory = null)
            : base(taskQueue, "localhost", name, secureResourceName, diagnostics, secureStreamConfigurationFactory, new StandardSecurityDescriptionProvider(showSslProtocol: true, showCipherAlgorithm: false, showHashAlgorithm: false))
        {
            // Identity is set after the base constructor, so during base construction ToString
            // returns null.
            _name = name;
            Identity = string.Format(CultureInfo.InvariantCulture, "[CLIENT \\\\.\\{0} #{1}]", _name, Instance);
            IsLocal = true;
        }

        /// <summary>
        /// Constructor for Server side
        /// </summary>
        /// <param name="taskQueue">A task queue to use internally for managing open/close work.</param>
        /// <param name="pipeStream">Pipe Stream.</param>
        /// <param name="name">Pipe Name</param>
        /// <param name="diagnostics">The diganostic service to use.</param>
        public NamedPipeTransport(ITaskQueue taskQueue, PipeStream pipeStream, string name, ISecureConnectionWorkerDiagnosticService diagnostics,
                    ISecureStreamConfigurationFactory secureStreamConfigurationFactory = null)
            : base(taskQueue, "localhost", name, pipeStream, diagnostics, secureStreamConfigurationFactory, new StandardSecurityDescriptionProvider(showSslProtocol: true, showCipherAlgorithm: false, showHashAlgorithm: false))
        {
            _name = name;
            Identity = string.Format(CultureInfo.InvariantCulture, "[\\\\.\\{0} SERVER #{1}]", _name, Instance);
            IsLocal = true;
        }
        #endregion

        #region Public (Transport implementation)

        /// <summary>
        /// The outbound buffer size to use in instantiating outbound buffers.
        /// </summary>
        public int PreferredSendBufferSize
        {
            // Named pipes reuse the TCP/IP send and receive buffer settings.
            get { return TcpipTransportSettings.Default.SendBuffer; }
        }

        /// <summary>
        /// The inbound buffer size to instantiage inbound buffers.
        /// </summary>
        public int ReceivedBufferSize
        {
            get { return TcpipTransportSettings.Default.ReceiveBuffer; }
        }


        /// <summary>
        /// The identity of the connection represented by this Transport.
        /// </summary>
        public string Identity { get; private set; }
        #endregion

        #region Protected Overrides
        /// <summary>
        /// Begins an asynchronous connect to a remote Named Pipe.
        /// </summary>
        /// <param name="connectCompletionHandler">The callback to invoke when an asynchronous operation completes.</param>
        /// <returns>True if the asynchronous connection operation completed immediately.</returns>
        protected override bool BeginCreateStream(AsyncCallback connectCompletionHandler)
        {
            connectCompletionHandler(null);

            return true;

        }

        /// <summary>
        /// The asynchronous connect operation has completed.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <returns>The connected pipe stream, or null if the connection failed.</returns>
        protected override PipeStream EndCreateStream(IAsyncResult asyncResult)
        {
            try
            {
                // "." means the local machine. Anonymous impersonation stops the server from
                // acting with the client's identity.
                NamedPipeClientStream pipe = new NamedPipeClientStream(".", _name, PipeDirection.InOut, PipeOptions.Asynchronous,
                    TokenImpersonationLevel.Anonymous);

                // may be throw timeOUt
                pipe.Connect(PipeConnectTimeout);

                return pipe;
            }
            catch(TimeoutException ex)
            {
                // A timeout, for example when no server instance is free, returns null rather than
                // throwing, which the base class reads as a failed connect.
                if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
                {
                    Logger.Write("NamedPipeTransport::EndCreateStream(): " + ex, 30, TraceEventType.Verbose, "Transport");
                }
                return null;
            }
            catch(UnauthorizedAccessException)
            {
                // An ACL refusal, including the Network deny rule on the server, is reported as a
                // security event instead of being logged as a plain error.
                SecurityDiagnostics.ConnectionAccessDenied(ToString(), $"Access to name pipe connection '{Identity}' is denied.");
                return null;
            }
        }

        /// <summary>
        /// Begins an asynchronous disconnect from a Named Pipe listener.
        /// </summary>
        /// <param name="disconnectCompletionHandler">The callback to invoke when an asynchronous operation has under-taken some I/O.</param>
        /// <returns>True if the asynchronous disconnect completed immediately.</returns>
        protected override bool BeginSpecificDisconnect(AsyncCallback disconnectCompletionHandler)
        {
            disconnectCompletionHandler(null);

            return true;
        }

        /// <summary>
        /// The asynchronous disconnect attempt has completed.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        protected override void EndSpecificDisconnect(IAsyncResult asyncResult)
        {
        }

        /// <summary>
        /// Called when a new configuration is set on this Transport instance.
        /// </summary>
        /// <param name="configuration">The new configuration</param>
        protected override void OnConfigurationChanged(ISecureStreamConfiguration configuration)
        {
            // Configuration is always Off because the Windows OS provides its own security 
            // mechanism for Named Pipes.
        }

        #endregion

        #region Public Overrides

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            return Identity;
        }
        #endregion
    }
}
