using System;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Manages the identification of a client for a host session.
    /// </summary>
    internal sealed class TransportHostIdentifier
    {
        private readonly SessionHostListener _sessionHostListener;
        private readonly TransportHost _transportHost;
        private readonly byte[] _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransportHostIdentifier"/> class.
        /// </summary>
        /// <param name="sessionHostListener">The session host listener under which this identifier operates.</param>
        /// <param name="transportHost">transport host subject to exchange identify messages.</param>
        public TransportHostIdentifier(SessionHostListener sessionHostListener, TransportHost transportHost)
        {
            _sessionHostListener = sessionHostListener;
            _transportHost = transportHost;
            // The buffer matches the transport's receive buffer size, so one receive can hold a
            // whole initial message of either kind.
            _buffer = new byte[_transportHost.ReceivedBufferSize];
        }

        /// <summary>
        /// Identifies the transport host will start exchanging identify messages.
        /// </summary>
        /// <param name="onSuccess">The function called when the identification has succeeded.</param>
        /// <param name="onFailure">The function called when the identification has failed.</param>
        public void IdentifyTransportHost(Action onSuccess, Action onFailure)
        {
            if (_transportHost.BeginReceiveInitialMessage(
                    _buffer,
                    (asyncResult) =>
                    {
                        new Task(
                            _sessionHostListener.TaskQueue,
                            (bt) =>
                            {
                                int bytesReceived =
                                    _transportHost.EndReceiveInitialMessage(asyncResult);
                                // A receive that completes during shutdown is dropped, and neither
                                // callback runs.
                                if (_sessionHostListener.State != ConnectionState.disconnecting &&
                                    _sessionHostListener.State != ConnectionState.disconnected)
                                {
                                    // The two kinds of initial message are told apart only by
                                    // length. A message of exactly CipherSuiteMessage.ByteCount
                                    // bytes is treated as a cipher suite; any other length is
                                    // treated as identify.
                                    if (bytesReceived == CipherSuiteMessage.ByteCount)
                                    {
                                        ProcessCipherSuite(onSuccess, onFailure);
                                    }
                                    else
                                    {
                                        ProcessIdentify(onSuccess, onFailure);
                                    }
                                }
                            }).Enqueue();
                    }) == false)
            {
                // If the receive could not start, no callback will follow, so failure is reported
                // here.
                onFailure();
            }
        }

        /// <summary>   Processes the identify described by onSuccess. </summary>
        /// <param name="onSuccess">    The on success.  </param>
        /// <param name="onFailure">    The on failure.  </param>
        private void ProcessIdentify(Action onSuccess, Action onFailure)
        {
            SecureConnectionResult ipResult = ExtractIdentifyMessage();

            // Identify first, then negotiate. Security negotiation runs after this side's identify
            // reply has been sent.
            if (ipResult == SecureConnectionResult.proceedIncomplete ||
                ipResult == SecureConnectionResult.connectedSecured ||
                ipResult == SecureConnectionResult.connectedNotSecuredRejection ||
                ipResult == SecureConnectionResult.connectedNotSecuredCapabilities ||
                ipResult == SecureConnectionResult.connectedNotSecuredConfiguration)
            {
                SendIdentifyMessage(onSuccess, onFailure, true);
            }
            else
            {
                onFailure();
            }
        }

        /// <summary>   Extracts the identify message using the specified buffer. </summary>
        private SecureConnectionResult ExtractIdentifyMessage()
        {
            // The whole buffer is parsed, including bytes beyond those received.
            _transportHost.ExtractIdentifyMessage(_buffer);
            SecureConnectionResult ipResult = _transportHost.CalculateSecureConnectionResult();
            // Array.Initialize does not zero a byte array, because byte has no constructor to run.
            // The old contents remain.
            _buffer.Initialize();
            return ipResult;
        }

        /// <summary>   Processes the cipher suite described by onSuccess.</summary>
        /// <param name="onSuccess">    The on success.  </param>
        /// <param name="onFailure">    The on failure.  </param>
        private void ProcessCipherSuite(Action onSuccess, Action onFailure)
        {
            // Cipher suite first: this side replies with its own cipher suite, negotiates, and
            // only then exchanges identify messages.
            SecureConnectionResult ipResult = ExtractCipherSuiteMessage();

            if (ipResult == SecureConnectionResult.proceedIncomplete ||
                ipResult == SecureConnectionResult.connectedSecured ||
                ipResult == SecureConnectionResult.connectedNotSecuredRejection)
            {
                SendCipherSuiteMessage(onSuccess, onFailure);
            }
            else
            {
                onFailure();
            }
        }

        /// <summary>   Extracts the cipher suite message using the specified buffer. </summary>
        private SecureConnectionResult ExtractCipherSuiteMessage()
        {
            CipherSuiteMessage cipherSuiteMessage = new CipherSuiteMessage(_buffer);
            _transportHost.GetSecurityRequirement(cipherSuiteMessage);
            SecureConnectionResult secureConnectionResult = _transportHost.CalculateSecureConnectionResult();
            _buffer.Initialize();
            return secureConnectionResult;
        }

        /// <summary>   Sends the identify message described by onSuccess.  </summary>
        /// <param name="onSuccess">    The on success.  </param>
        /// <param name="onFailure">    The on failure.  </param>
        private void SendCipherSuiteMessage(Action onSuccess, Action onFailure)
        {
            CipherSuiteMessage cipherSuiteMessage = new CipherSuiteMessage();

            // Send reply so client knows the server is there
            if (_transportHost.BeginSendCipherSuite(
                    cipherSuiteMessage,
                    (asyncResult) =>
                    {
                        new Task(
                            _sessionHostListener.TaskQueue,
                            (bt) =>
                            {
                                if (_transportHost.EndSendCipherSuite(asyncResult))
                                {
                                    // Cipher suite sent - let's negotiate.
                                    _transportHost.NegotiateConnection(
                                        _sessionHostListener.TaskQueue,
                                        () => OnNegotiated(onSuccess, onFailure),
                                        onFailure);
                                }
                                else
                                {
                                    onFailure();
                                }
                            }).Enqueue();
                    }) == false)
            {
                // No send - skip
                onFailure();
            }
        }

        /// <summary>
        /// Begins the identify.
        /// </summary>
        /// <param name="onSuccess">The on success.</param>
        /// <param name="onFailure">The on failure.</param>
        private void BeginIdentify(Action onSuccess, Action onFailure)
        {
            if (!_transportHost.BeginReceiveIdentify((asyncResult) =>
                {
                    new Task(_sessionHostListener.TaskQueue, et =>
                    {
                        IdentifyResult identifyResult = _transportHost.EndReceiveIdentify(asyncResult);

                        // The receive is ended before the shutdown check, so the pending flag is
                        // cleared even when the result is dropped.
                        if (_sessionHostListener.State == ConnectionState.disconnected ||
                            _sessionHostListener.State == ConnectionState.disconnecting)
                        {
                            // Client shutdown, skip.
                            return;
                        }

                        switch (identifyResult)
                        {
                            // The peer identified itself after negotiation, so this side replies
                            // without negotiating again.
                            case IdentifyResult.success:
                                SendIdentifyMessage(onSuccess, onFailure, false);
                                break;
                            case IdentifyResult.disconnected:
                                onFailure();
                                break;
                            default:
                                onFailure();
                                break;
                        }
                    }).Enqueue();
                }))
            {
                onFailure();
            }
        }

        /// <summary>
        /// Called when we are connected and wish to follow up with a the exchange of identification messages.
        /// </summary>
        /// <param name="onSuccess">The on success.</param>
        /// <param name="onFailure">The on failure.</param>
        private void OnNegotiated(Action onSuccess, Action onFailure)
        {
            BeginIdentify(onSuccess, onFailure);
        }

        /// <summary>   Sends the identify message.    </summary>
        /// <param name="onSuccess">    The on success.  </param>
        /// <param name="onFailure">    The on failure.  </param>
        /// <param name="negotiate">     If true negotiate before sending identify.  </param>
        private void SendIdentifyMessage(Action onSuccess, Action onFailure, bool negotiate)
        {
            // The reply carries the agreed protocol version and the lower of the requested and
            // agreed message versions. ProtocolVersion throws if identification did not succeed.
            IdentifyMessage identifyMessage =
                new IdentifyMessage(
                    _sessionHostListener.GetServiceId(_transportHost),
                    (short)_transportHost.ProtocolVersion,
                    (short)Math.Min((short)_transportHost.RequestedMessageVersion, (short)_transportHost.MessageVersion));

            // Send reply so client knows the server is there
            if (!_transportHost.BeginSendIdentify(
                    identifyMessage,
                    (asyncResult) =>
                    {
                        new Task(
                            _sessionHostListener.TaskQueue,
                            (bt) =>
                            {
                                if (_transportHost.EndSendIdentify(asyncResult))
                                {
                                    // On the identify-first path, negotiation starts only after
                                    // this side's identify reply has been sent.
                                    if (negotiate == true)
                                    {
                                        _transportHost.NegotiateConnection(_sessionHostListener.TaskQueue, onSuccess, onFailure);
                                    }
                                    else
                                    {
                                        onSuccess();
                                    }
                                }
                                else
                                {
                                    onFailure();
                                }
                            }).Enqueue();
                    }))
            {
                // No send - skip
                onFailure();
            }
        }
    }
}
