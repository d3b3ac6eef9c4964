using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Result of an operation performed on a <see cref="StreamTransport{TStream}"/>. Optimized for success.
    /// </summary>
    internal sealed class OperationResult<T>
    {
        /// <summary>
        /// Only the value constructor sets this, so a default-valued result can still be told apart
        /// from a failure.
        /// </summary>
        private readonly bool _valid;
        private readonly T _value;

        public OperationResult(T value)
        {
            _value = value;
            _valid = true;
        }

        public OperationResult()
        {
            _value = default;
            _valid = false;
        }

        /// <summary>
        /// Returns the fallback only when no result was produced, for example because the stream
        /// was missing or a socket-type exception was caught.
        /// </summary>
        public T Otherwise(T value)
        {
            return _valid ? _value : value;
        }

        /// <summary>
        /// Does nothing. It only marks that a result is deliberately ignored.
        /// </summary>
        public void Discard()
        {
        }
    }

    /// <summary>
    /// Result of an asynchronous operation performed on a <see cref="StreamTransport{TStream}"/>.
    /// </summary>
    public class SyncAsyncResult<TStream> : IAsyncResult where TStream : Stream
    {
        /// <summary>
        /// Created only after the secure connection task has finished, so it always reports
        /// completion. It has no wait handle, so callers must use the callback and never block on
        /// AsyncWaitHandle.
        /// </summary>
        public bool IsCompleted => true;
        public WaitHandle AsyncWaitHandle => null;
        public object AsyncState => null;
        public bool CompletedSynchronously => false;

        public bool IsCancelled { get; }
        public Exception Exception { get; }

        /// <summary>
        /// Constructs a new instance of <see cref="SyncAsyncResult{TStream}"/>
        /// </summary>
        public SyncAsyncResult(bool isCancelled, Exception exception)
        {
            IsCancelled = isCancelled;
            Exception = exception;
        }
    }

    /// <summary>
    /// Base class for the standard transport mechanism. Exposes the send/receive methods for other classes to operate.
    /// </summary>
    public abstract class StreamTransport<TStream> where TStream : Stream
    {
        private readonly ISecureStreamConfigurationFactory _secureStreamConfigurationFactory;
        private readonly ISecurityDescriptionProvider _securityDescriptionProvider;
        private ISecureStreamConfiguration _secureStreamConfiguration;
        /// <summary>
        /// Shared by every transport. It is bumped with Interlocked so each instance gets a
        /// distinct Instance number across threads.
        /// </summary>
        private static long _staticInstance;
        private readonly ITaskQueue _taskQueue;
        private readonly string _secureResourceName;
        private SecureConnectionWorker<TStream> _secureConnectionWorker;
        private Stream _disconnectedStream;

        /// <summary>Reader/writer timeout.</summary>
        private static int _clientRetryTime = TcpipTransportSettings.Default.ClientRetryTime;
        /// <summary>Threshold at which to set priority to low.</summary>
        private static int _highWaterMark = TcpipTransportSettings.Default.HighWaterMark;
        /// <summary>Threshold at which to set priority back to high.</summary>
        private static int _lowWaterMark = TcpipTransportSettings.Default.LowWaterMark;

        /// <summary>Begin creating the underlying stream.</summary>
        protected abstract bool BeginCreateStream(AsyncCallback createCompletionHandler);

        /// <summary>Finish creating the underlying stream.</summary>
        protected abstract TStream EndCreateStream(IAsyncResult asyncResult);

        /// <summary>Begin the transport specific disconnection.</summary>
        protected abstract bool BeginSpecificDisconnect(AsyncCallback disconnectCompletionHandler);

        /// <summary>Finish the transport specific disconnection.</summary>
        protected abstract void EndSpecificDisconnect(IAsyncResult asyncResult);

        #region Constructors/Destructors

        /// <summary>
        /// Protected constructor for the client.
        /// </summary>
        protected StreamTransport(ITaskQueue taskQueue, string remoteCommonName, string remoteAddress, string secureResourceName,
            IDiagnosticService diagnostics, ISecureStreamConfigurationFactory secureStreamConfigurationFactory = null,
            ISecurityDescriptionProvider securityDescriptionProvider = null)
        {
            IsServer = false;
            // Incremented before anything else can fail, so each constructed instance consumes one
            // number even if a later argument check throws.
            Instance = Interlocked.Increment(ref _staticInstance);
            RemoteCommonName = remoteCommonName ?? string.Empty;
            // A missing address falls back to the common name, which itself falls back to an empty
            // string, so neither property is ever null.
            RemoteAddress = remoteAddress ?? RemoteCommonName;
            _secureResourceName = secureResourceName;
            _taskQueue = taskQueue;
            _secureStreamConfigurationFactory = secureStreamConfigurationFactory;
            _securityDescriptionProvider = securityDescriptionProvider ?? new StandardSecurityDescriptionProvider(true, true, true);
            // The diagnostics check runs here, after the fields above are set. A null argument
            // still throws before the object can be used.
            SecurityDiagnostics = new SecureConnectionWorkerDiagnosticService(diagnostics ?? throw new ArgumentNullException(nameof(diagnostics)));

            if (Logger.ShouldLog((int)Logger.Priority.High, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write($@"StreamTransport<{typeof(TStream).Name}> for machine '{RemoteCommonName}' using address '{RemoteAddress}'",
                    (int)Logger.Priority.High, TraceEventType.Verbose, "Transport");
            }
        }

        /// <summary>
        /// Protected constructor for the server.
        /// </summary>
        protected StreamTransport(ITaskQueue taskQueue, string remoteCommonName, string remoteAddress,
            TStream insecureStream, ISecureConnectionWorkerDiagnosticService diagnostics,
            ISecureStreamConfigurationFactory secureStreamConfigurationFactory = null, ISecurityDescriptionProvider securityDescriptionProvider = null)
        {
            IsServer = true;
            Instance = Interlocked.Increment(ref _staticInstance);
            RemoteCommonName = remoteCommonName ?? string.Empty;
            RemoteAddress = remoteAddress ?? RemoteCommonName;
            _taskQueue = taskQueue;
            _secureStreamConfigurationFactory = secureStreamConfigurationFactory;
            _securityDescriptionProvider = securityDescriptionProvider ?? new StandardSecurityDescriptionProvider(true, true, true);
            SecurityDiagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));

            // Without a factory there is no configuration, so SecurityMode evaluates to Insecure.
            if (_secureStreamConfigurationFactory != null)
            {
                // Get & listen for configuration changes
                _secureStreamConfiguration = _secureStreamConfigurationFactory.CreateServerConfiguration();
                // The server registers at construction because it already has its stream. The
                // client registers later, in BeginConnect.
                _secureStreamConfigurationFactory.ServerConfigurationChanged.Register(_taskQueue, OnConfigurationChanged);
            }

            // Server side gets an empty secure resource name; only the client constructor supplies
            // one.
            _secureConnectionWorker = new SecureConnectionWorker<TStream>(_taskQueue, insecureStream, ToString(), IsServer, RemoteCommonName, RemoteAddress,
                string.Empty, _secureStreamConfiguration, _securityDescriptionProvider, SecurityDiagnostics, _secureStreamConfigurationFactory?.SecurityModel);

            if (Logger.ShouldLog((int)Logger.Priority.High, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write($@"StreamTransport<{typeof(TStream).Name}> for machine '{RemoteCommonName}' using address '{RemoteAddress}'",
                    (int)Logger.Priority.High, TraceEventType.Verbose, "Transport");
            }
        }
        #endregion

        #region Properties

        /// <summary>Remote address of this instance.</summary>
        public string RemoteAddress { get; private set; }

        /// <summary>Remote common name of this instance.</summary>
        public string RemoteCommonName { get; private set; }

        /// <summary>Whether this instance is the server end of the connection.</summary>
        public bool IsServer { get; private set; }

        /// <summary>Whether this is a local connection.</summary>
        public bool IsLocal { get; protected set; }

        /// <summary>Reader/writer timeout, as configured in the transport settings.</summary>
        public int ClientRetryTime => _clientRetryTime;
        /// <summary>Threshold at which to set priority to low, as configured in the transport settings.</summary>
        public int HighWaterMark => _highWaterMark;
        /// <summary>Threshold at which to set priority back to high, as configured in the transport settings.</summary>
        public int LowWaterMark => _lowWaterMark;

        /// <summary>Stream security description, e.g. "TLS1.2/AES256/SHA256", null if not secured.</summary>
        public string SecurityDescription { get; private set; }

        /// <summary>Return the effective <see cref="SecurityMode"/> based on the configuration and the server certificate.</summary>
        public SecurityMode SecurityMode => (!IsLocal && _secureStreamConfiguration != null) 
            ? (!IsServer || IsServerCertificateUsable(_secureStreamConfiguration.ServerCertificate))
                ? _secureStreamConfiguration.SecurityMode 
                : (_secureStreamConfiguration.SecurityMode == SecurityMode.OptionalAllowInsecureConnectionOnServer) 
                    ? SecurityMode.OptionalDenyInsecureConnectionOnServer 
                    : SecurityMode.Insecure // Override when there is no acceptable certificate.
            : SecurityMode.Insecure; // Decay to insecure when there is no configuration.

        /// <summary>Unique instance of this object.</summary>
        public long Instance { get; private set; }

        /// <summary>System diagnostic logging support provider.</summary>
        protected ISecureConnectionWorkerDiagnosticService SecurityDiagnostics { get; }
        #endregion

        #region Methods

        /// <summary>
        /// Send the specified buffer to the other end of the connection.
        /// </summary>
        /// <returns><c>true</c> if the stream is valid, otherwise <c>false</c>.</returns>
        public bool BeginSend(byte[] sendBuffer, int bytesToSend, AsyncCallback sendCompletionHandler)
        {
            // Zero bytes is reported as false without writing. The byte count is passed as the
            // async state so EndSend can return it.
            return ResultOfOperation(Logger.Priority.Medium,
                stream => bytesToSend != 0 && stream.BeginWrite(sendBuffer, 0, bytesToSend, sendCompletionHandler, bytesToSend) != null, false, "BeginSend")
                .Otherwise(false);
        }

        /// <summary>
        /// Completes a pending send started by <see cref="BeginSend"/>.
        /// </summary>
        /// <returns>Number of bytes sent if the stream is valid.</returns>
        public int EndSend(IAsyncResult asyncResult)
        {
            return ResultOfOperation(Logger.Priority.Medium, stream =>
            {
                stream.EndWrite(asyncResult);
                // AsyncState holds the bytesToSend given to BeginSend. This returns the requested
                // count, not a count measured from the stream.
                return (int)asyncResult.AsyncState;
            }, true, "EndSend").Otherwise(0);
        }

        /// <summary>
        /// Request that incoming data be copied into <paramref name="receiveBuffer"/> at <paramref name="offset"/>.
        /// </summary>
        /// <param name="receiveBuffer">Incoming data will be placed in receiveBuffer beginning at offset.</param>
        /// <param name="offset">Offset to begin copying into the buffer.</param>
        /// <param name="receiveCompletionHandler">The AsyncCallback to call when the BeginReceive operation is complete.</param>
        /// <returns><c>true</c> if the stream is valid, otherwise <c>false</c>.</returns>
        public bool BeginReceive(byte[] receiveBuffer, int offset, AsyncCallback receiveCompletionHandler)
        {
            // The read runs as a task: Mono's SslStream lets a pending BeginRead hold up BeginWrite.
            return ResultOfOperation(Logger.Priority.Medium, 
                stream => stream.ReadAsync(receiveBuffer, offset, receiveBuffer.Length - offset).ContinueWith(t => receiveCompletionHandler(t)) != null, false, "BeginReceive")
                .Otherwise(false);
        }

        /// <summary>
        /// Retrieves the number of bytes already read into the receive buffer during <see cref="BeginReceive"/>.
        /// Thus, the number of new bytes added to the (head) end of the buffer.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult response from <see cref="BeginReceive"/>.</param>
        /// <returns>Number of bytes new bytes read.</returns>
        public int EndReceive(IAsyncResult asyncResult)
        {
            // Zero means end of stream, no stream, or a handled failure. Each of these tears the
            // connection down.
            int result = ResultOfOperation(Logger.Priority.Medium, stream => ((System.Threading.Tasks.Task<int>)asyncResult).GetAwaiter().GetResult(), true, "EndReceive").Otherwise(0);
            if (result == 0) CleanupConnection();
            return result;
        }

        /// <summary>
        /// Begin connecting to the remote end. Call <see cref="EndConnect"/> to finish the connection.
        /// </summary>
        /// <param name="connectCompletionHandler">The AsyncCallback to be called upon completion of the connection attempt.</param>
        /// <returns><c>true</c> if the stream is valid, otherwise <c>false</c>.</returns>
        public bool BeginConnect(AsyncCallback connectCompletionHandler)
        {
            return ResultOfOperation(Logger.Priority.High, () =>
            {
                // Only the first connect creates and registers a client configuration. Once
                // CleanupConnection has cleared the configuration, the next connect creates and
                // registers it again.
                if (_secureStreamConfigurationFactory != null && _secureStreamConfiguration == null)
                {
                    _secureStreamConfiguration = _secureStreamConfigurationFactory.CreateClientConfiguration();
                    _secureStreamConfigurationFactory.ClientConfigurationChanged.Register(_taskQueue, OnConfigurationChanged);
                }

                return BeginCreateStream(connectCompletionHandler);
            }, "BeginConnect").Otherwise(false);
        }

        /// <summary>
        /// Finish connecting and prepare the new stream for securing.
        /// </summary>
        /// <returns><c>true</c> if connected, otherwise <c>false</c> (report exception).</returns>
        public bool EndConnect(IAsyncResult asyncResult)
        {
            return ResultOfOperation(Logger.Priority.High, () =>
            {
                var insecureStream = EndCreateStream(asyncResult);
                // A null stream fails the connect without creating a worker, so later sends and
                // receives find no stream.
                if (insecureStream == null)
                {
                    return false;
                }

                _secureConnectionWorker = new SecureConnectionWorker<TStream>(_taskQueue, insecureStream, ToString(), IsServer, RemoteCommonName, RemoteAddress,
                    _secureResourceName, _secureStreamConfiguration, _securityDescriptionProvider, SecurityDiagnostics,
                    _secureStreamConfigurationFactory?.SecurityModel);
                return true;
            }, "EndConnect").Otherwise(false);
        }

        /// <summary>
        /// Cancels this connection. CleanupConnection is called.
        /// </summary>
        public void CancelConnect()
        {
            DoOperation(Logger.Priority.High, CleanupConnection);
        }

        /// <summary>
        /// Begin disconnecting from the remote end.
        /// </summary>
        public bool BeginDisconnect(AsyncCallback disconnectCompletionHandler)
        {
            return ResultOfOperation(Logger.Priority.High, () => BeginSpecificDisconnect(disconnectCompletionHandler), "BeginDisconnect").Otherwise(false);
        }

        /// <summary>
        /// Finish disconnecting. When this method returns, CleanupConnection has been called.
        /// </summary>
        public void EndDisconnect(IAsyncResult asyncResult)
        {
            DoOperation(Logger.Priority.High, () =>
            {
                try
                {
                    EndSpecificDisconnect(asyncResult);
                }
                finally
                {
                    CleanupConnection();
                }
            });
        }

        /// <summary>
        /// Begin making the connection secure.
        /// </summary>
        public bool BeginSecureConnection(AsyncCallback handler, bool useLocalACL)
        {
            return ResultOfOperation(Logger.Priority.High, () =>
            {
                // Throws if EndConnect has not created a worker. That NullReferenceException is
                // not socket-type, so it propagates to the caller.
                var secureConnectionTask = _secureConnectionWorker.SecureConnection(useLocalACL);
                // The handler is registered before Enqueue so a fast completion cannot be missed.
                secureConnectionTask.Completed.Register(_taskQueue, task =>
                {
                    var syncAsyncResult = new SyncAsyncResult<TStream>(secureConnectionTask.IsCanceled, secureConnectionTask.Exception);
                    handler(syncAsyncResult);
                });
                secureConnectionTask.Enqueue();
                return true;
            }, "BeginSecureConnection").Otherwise(false);
        }

        /// <summary>
        /// Finish making the connection secure.
        /// If the connection fails then CleanupConnection is called.
        /// </summary>
        public bool EndSecureConnection(IAsyncResult asyncResult)
        {
            return ResultOfOperation(Logger.Priority.High, () =>
            {
                // Only if the worker created is successful.
                if (_secureConnectionWorker != null)
                {
                    var securityCallback = (SyncAsyncResult<TStream>)asyncResult;
                    // Copied before the success test so a failed attempt still records whatever
                    // description the worker holds. CleanupConnection below then clears it.
                    SecurityDescription = _secureConnectionWorker.SecurityDescription;

                    // On success, leave secure stream running
                    if (_secureConnectionWorker.IsSameConfiguration(_secureStreamConfiguration) && _secureConnectionWorker.ConnectionEstablished)
                    {
                        return true;
                    }
                }
                CleanupConnection();
                return false;
            }, "EndSecureConnection").Otherwise(false);
        }

        /// <summary>
        /// Clean-up after streams may have been disposed.
        /// </summary>
        protected virtual void CleanupConnection()
        {
            // Clearing the configuration makes SecurityMode Insecure and lets the next
            // BeginConnect load a fresh one.
            SecurityDescription = null;
            _secureStreamConfiguration = null;

            if (_secureStreamConfigurationFactory != null)
            {
                if (IsServer)
                {
                    // Stop monitoring for configuration changes
                    if (_secureStreamConfigurationFactory.ServerConfigurationChanged.HasRegistered(OnConfigurationChanged))
                    {
                        _secureStreamConfigurationFactory.ServerConfigurationChanged.Unregister(OnConfigurationChanged);
                    }
                }
                else
                {
                    // Stop monitoring for configuration changes
                    if (_secureStreamConfigurationFactory.ClientConfigurationChanged.HasRegistered(OnConfigurationChanged))
                    {
                        _secureStreamConfigurationFactory.ClientConfigurationChanged.Unregister(OnConfigurationChanged);
                    }
                }
            }

            if (_secureConnectionWorker != null)
            {
                // Must run before CleanupStreams so the stream reference is captured while the
                // worker still holds it.
                if (this is NamedPipeTransport)
                {
                    // Keep the named pipe stream for operations that complete after disconnection.
                    _disconnectedStream = (Stream)_secureConnectionWorker.SecureStream ?? _secureConnectionWorker.InsecureStream;
                }

                // Stream cleanup is queued, not awaited. The worker is dropped at once, so any
                // later operation sees no stream.
                _secureConnectionWorker.CleanupStreams().Enqueue();
                _secureConnectionWorker = null;
            }
        }

        /// <summary>
        /// Disconnect an unsecured connection when the security mode changes.
        /// </summary>
        protected virtual void OnConfigurationChanged(ISecureStreamConfiguration configuration)
        {
            DoOperation(Logger.Priority.High, () =>
            {
                // Drops only connections that never became secure, and only when the new mode can
                // or must secure them (not Insecure), so that they reconnect under it.
                if (_secureConnectionWorker != null &&
                    _secureConnectionWorker.SecureStream == null &&
                    configuration.SecurityMode != SecurityMode.Insecure)
                {
                    CleanupConnection();
                }
            });
        }

        /// <summary>
        /// Containerize the common use case of an operation on the current stream, using the disconnected stream when allowed.
        /// </summary>
        private OperationResult<T> ResultOfOperation<T>(Logger.Priority loggingPriority, Func<Stream, T> operationCallback, bool allowDisconnectedStream, [CallerMemberName] string callerMemberName = null)
        {
            return ResultOfOperation(loggingPriority, () =>
            {
                try
                {
                    Stream stream = null;
                    if (_secureConnectionWorker != null)
                    {
                        // The secure stream takes precedence once it exists. Otherwise the raw
                        // stream is used, for example before or during securing.
                        stream = _secureConnectionWorker.SecureStream ?? (Stream)_secureConnectionWorker.InsecureStream;
                    }
                    else if (allowDisconnectedStream)
                    {
                        stream = _disconnectedStream;
                    }
                    return stream != null ? new OperationResult<T>(operationCallback(stream)) : new OperationResult<T>();
                }
                finally
                {
                    // Runs on every call, so a kept disconnected stream serves at most one
                    // completion and is then released, whether or not that call used it.
                    _disconnectedStream = null;
                }
            }, callerMemberName).Otherwise(new OperationResult<T>());
        }

        /// <summary>
        /// Containerize the common use case where nothing is expected as the result of an operation.
        /// </summary>
        private void DoOperation(Logger.Priority loggingPriority, Action operationCallback, [CallerMemberName] string callerMemberName = null)
        {
            ResultOfOperation(loggingPriority, () =>
            {
                operationCallback();
                return true;
            }, callerMemberName).Discard();
        }

        /// <summary>
        /// Containerize the common use case for an operation on the streams.
        /// </summary>
        private OperationResult<T> ResultOfOperation<T>(Logger.Priority loggingPriority, Func<T> operationCallback, [CallerMemberName] string callerMemberName = null)
        {
            try
            {
                if (Logger.ShouldLog((int)loggingPriority, TraceEventType.Start, "Transport"))
                {
                    Logger.Write($"{GetType().Name}::{callerMemberName}() {this} ENTRY StreamTransport", (int)loggingPriority, TraceEventType.Start, "Transport");
                }
                // A null or failed callback result is still wrapped here. Only a caught exception
                // yields an invalid result.
                return new OperationResult<T>(operationCallback());
            }
            catch (Exception ex)
            {
                // Socket-type exceptions, including ones found only as an inner exception, end the
                // connection and produce an invalid result. Any other exception is rethrown after
                // it has been logged.
                if (!HandleSocketException(ex, true, callerMemberName))
                {
                    throw;
                }
                CleanupConnection();
                return new OperationResult<T>();
            }
            finally
            {
                if (Logger.ShouldLog((int)loggingPriority, TraceEventType.Stop, "Transport"))
                {
                    Logger.Write($"{GetType().Name}::{callerMemberName}() {this} EXIT StreamTransport", (int)loggingPriority, TraceEventType.Stop, "Transport");
                }
            }
        }

        /// <summary>
        /// Common exception handling for the IpcStream/Securestream I/O operations.
        /// </summary>
        /// <param name="ex">The SocketException to process.</param>
        /// <param name="outputException">Log the exception to the security diagnostics if <c>true</c>, otherwise just check.</param>
        /// <returns>true if a SocketException for cleanup, otherwise false to rethrow.</returns>
        private bool HandleSocketException(Exception ex, bool outputException, string callerMemberName)
        {
            if (outputException)
            {
                // Only the outermost exception is logged. Recursive calls for inner exceptions
                // pass false.
                SecurityDiagnostics.LogException(ex, $"{GetType().Name}::{callerMemberName}() {this}");
            }

            if (ex.IsSocketException())
            {
                return true;
            }

            // Walks the whole InnerException chain, so a socket error wrapped at any depth counts.
            return ex.InnerException != null && HandleSocketException(ex.InnerException, false, callerMemberName);
        }

        /// <summary>
        /// Test that the certificate has an accessible private key and a valid chain.
        /// </summary>
        private bool IsServerCertificateUsable(X509Certificate2 serverCertificate)
        {
            if (serverCertificate == null)
            {
                return false;
            }

            try
            {
                // Reading PrivateKey can throw when the key is not accessible. Both a throw and a
                // null mean the certificate is unusable.
                if (serverCertificate.PrivateKey == null)
                {
                    return false;
                }
            }
            catch
            {
                SecurityDiagnostics.PrivateKeyUnreadable(ToString(), "Certificate private key is not accessible");
                return false;
            }

            try
            {
                var chain = new X509Chain();
                // Revocation is not checked, so an unreachable revocation server cannot fail the
                // test.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(serverCertificate);

                // Any status other than NoError, such as expiry or an untrusted root, rejects the
                // certificate.
                for (int i = 0; i != chain.ChainStatus.Length; i++)
                {
                    if (chain.ChainStatus[i].Status != X509ChainStatusFlags.NoError)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
