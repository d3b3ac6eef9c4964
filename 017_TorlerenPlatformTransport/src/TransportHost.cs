using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport.Performance;

namespace Torleren.Platform.Transport
{
    /// <summary>  Encapsulates host specific operations of a network transport. </summary>
    internal sealed class TransportHost
    {
        /// <summary>
        /// Null until the peer is identified and again after Reset. Members that use it directly,
        /// such as PendingMessages, HeartBeatPeriod and PreferredSendSize, throw
        /// NullReferenceException if read before identification succeeds.
        /// </summary>
        private IProtocolAdapter _protocolAdapter;
        /// <summary>
        /// Set during identification to the lower of the peer's protocol version and
        /// PacketAdapter.ProtocolVersion, so it never exceeds what this side supports.
        /// </summary>
        private ProtocolVersion _protocolVersion;
        /// <summary>
        /// Set during identification and never higher than the requested message version.
        /// </summary>
        private MessageVersion _messageVersion;
        private readonly MessageVersion _requestedMessageVersion;
        private readonly ITransport _transport;
        private bool _peerIdentified;
        private readonly IdentifyMessageAdapter _identifyMessageAdapter;
        private int _sendByteCount;
        /// <summary>
        /// Byte offset into the adapter's receive buffer where the next receive writes.
        /// ExtractMessages advances or rewinds it so a message split across reads is completed by
        /// the next receive. Reset sets it back to zero.
        /// </summary>
        private int _receiveOffset;
        /// <summary>
        /// At most one receive, one send, one connect and one disconnect may be outstanding at
        /// once. Each flag is set only when the underlying transport reports that the operation
        /// started.
        /// </summary>
        private bool _pendingReceive;
        private bool _pendingSend;
        private bool _pendingConnect;
        private bool _pendingDisconnect;
        private int _peerId;
        /// <summary>
        /// Created only after a successful identification and released in EndDisconnect, so it is
        /// null before identification and after disconnect. Every use checks for null.
        /// </summary>
        private TransportHostCounters _perfCounters;
        private CipherSuiteMessage _receiveCipherSuiteMessage;
        /// <summary>
        /// Starts as invalid, so CalculateSecureConnectionResult returns
        /// disconnectInvalidConfiguration until a cipher suite message or an identify header from
        /// the peer has been read, and again after an identify message of a protocol version that
        /// no adapter serves.
        /// </summary>
        private SecurityMode _remoteSecurityMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransportHost"/> class.
        /// </summary>
        /// <param name="transport">The transport that this object will represent.</param>
        /// <param name="requestedMessageVersion">The version of the request message protocol that the transport accepts</param>
        public TransportHost(ITransport transport, MessageVersion requestedMessageVersion)
        {
            _transport = transport;
            _requestedMessageVersion = requestedMessageVersion;
            _identifyMessageAdapter = new IdentifyMessageAdapter();
            // An invalid remote mode forces disconnectInvalidConfiguration until the peer's
            // requirement is known.
            _remoteSecurityMode = SecurityMode.invalid;
            InstanceId = SessionHost.GenerateRandomId();
        }

        /// <summary>
        /// Gets the version that was agreed on after identification.
        /// </summary>
        /// <exception cref="InvalidOperationException">thrown if peer has not been identified.</exception>
        public ProtocolVersion ProtocolVersion
        {
            get
            {
                // The agreed version exists only after identification succeeds. Reading it earlier
                // would return a default that was never negotiated.
                if (_peerIdentified == false)
                {
                    throw new InvalidOperationException("Peer version has not been identified");
                }

                return _protocolVersion;
            }
        }

        /// <summary>
        /// Gets the message protocol version agreed on after identification.
        /// <para>
        /// This is a particular primitive type for messages and every service is
        /// provided with out the messages from their particular message factory.
        /// That is the TAG service will receive TAG messages etc.
        /// </para>
        /// </summary>
        /// <exception cref="InvalidOperationException">thrown if peer has not been identified.</exception>
        public MessageVersion MessageVersion
        {
            get
            {
                if (_peerIdentified == false)
                {
                    throw new InvalidOperationException("Peer version has not been identified");
                }

                return _messageVersion;
            }
        }

        /// <summary>
        /// Gets the requested message protocol version supported by the Transport service.
        /// </summary>
        public MessageVersion RequestedMessageVersion
        {
            get { return _requestedMessageVersion; }
        }

        /// <summary>
        /// Gets the duration in milliseconds to wait before reconnecting client transport.
        /// </summary>
        public int ClientRetryTime
        {
            get { return _transport.ClientRetryTime; }
        }

        /// <summary>
        /// Gets the maximum number of messages to have buffered for transmission.
        /// </summary>
        public int HighWaterMark
        {
            get { return _transport.HighWaterMark; }
        }

        /// <summary>
        /// Gets the low water mark of messages buffered for transmission.
        /// </summary>
        public int LowWaterMark
        {
            get { return _transport.LowWaterMark; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a server.
        /// </summary>
        public bool IsServer
        {
            get { return _transport.IsServer; }
        }

        /// <summary>
        /// Gets the unique instance id of the transport host.
        /// </summary>
        public int InstanceId { get; private set; }

        /// <summary>
        /// Gets a human readable text description of the transport's of the transport security.
        /// </summary>
        public string SecurityDescription
        {
            get { return _transport?.SecurityDescription; }
        }

        /// <summary>   Gets the received message id. </summary>
        public uint ReceivedMessageId
        {
            get
            {
                if (_peerIdentified == false)
                {
                    throw new InvalidOperationException("Received message id property requires identified transport");
                }

                // Peers below PacketAdapter.ProtocolVersion use PacketAdapterV100, which has no
                // message ids, so zero is reported. The cast is valid only on the newer branch.
                return _protocolVersion < PacketAdapter.ProtocolVersion ? 0 : ((PacketAdapter)_protocolAdapter).ReceivedMessageId;
            }
        }

        /// <summary>   Gets the sent message id. </summary>
        public uint SentMessageId
        {
            get
            {
                if (_peerIdentified == false)
                {
                    throw new InvalidOperationException("Sent message id property requires identified transport");
                }

                // Same rule as ReceivedMessageId: zero for older protocol versions, where the
                // adapter is not a PacketAdapter.
                return _protocolVersion < PacketAdapter.ProtocolVersion
                    ? 0 : ((PacketAdapter)_protocolAdapter).SentMessageId;
            }

            set
            {
                if (_peerIdentified == false)
                {
                    throw new InvalidOperationException("Sent message id property requires identified transport");
                }

                ((PacketAdapter)_protocolAdapter).SentMessageId = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this object is identified and there is no send in progress.
        /// </summary>
        /// <returns> <c>true</c> if this object can send; otherwise, <c>false</c>.</returns>
        public bool ReadyToSend
        {
            // Identification must come first because the protocol adapter that builds the send
            // buffer exists only after it.
            get { return _peerIdentified && !_pendingSend; }
        }

        /// <summary>
        /// Gets the unique peer id of this transport host.
        /// </summary>
        /// <exception cref="InvalidOperationException">thrown if peer has not been identified.</exception>
        public int PeerId
        {
            get
            {
                if (_peerIdentified == false)
                {
                    throw new InvalidOperationException("Peer version has not been identified");
                }

                return _peerId;
            }
        }

        /// <summary>
        /// Gets the pending messages.
        /// </summary>
        public Queue<IMessage> PendingMessages
        {
            get { return _protocolAdapter.PendingMessages; }
        }

        /// <summary>
        /// Gets the period between transport heart beats in millisec seconds.
        /// </summary>
        /// <returns>period between heart beats.</returns>
        public int HeartBeatPeriod
        {
            get { return _protocolAdapter.HeartBeatPeriod; }
        }

        /// <summary>
        /// Gets the period transport hearts must have had activity or nothing within in milli seconds.
        /// </summary>
        /// <returns> heart beat timeout.</returns>
        public int HeartBeatTimeout
        {
            get { return _protocolAdapter.HeartBeatTimeout; }
        }

        /// <summary>
        /// Gets a value indicating whether the transport has any protocol messages to send.
        /// </summary>
        /// <returns> has protocol messages.</returns>
        public bool ProtocolMessagesToSend
        {
            get { return _protocolAdapter.MessagesToSend; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a connect pending.
        /// </summary>
        /// <returns> has pending connect.</returns>
        public bool PendingConnect
        {
            get { return _pendingConnect; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a disconnect pending.
        /// </summary>
        /// <returns> has pending disconnect.</returns>
        public bool PendingDisconnect
        {
            get { return _pendingDisconnect; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a messages pending for sending.
        /// </summary>
        /// <returns> has pending messages.</returns>
        public bool PendingSend
        {
            get { return _pendingSend; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a receive pending.
        /// </summary>
        /// <returns> has pending messages.</returns>
        public bool PendingReceive
        {
            get { return _pendingReceive; }
        }

        /// <summary>
        /// Gets the preferred payload or MTU of a message packet.  This allows the message sender
        /// to buffer up messages until they would make full use of this packet before sending.
        /// </summary>
        /// <returns>preferred send packet size in bytes.</returns>
        public int PreferredSendSize
        {
            get { return _protocolAdapter.PreferredSendSize; }
        }

        /// <summary>
        /// Gets the address of the peer transport.
        /// </summary>
        /// <value>
        ///   the address of the peer transport.
        /// </value>
        /// <returns>address peer's address.</returns>
        public string RemoteAddress
        {
            get { return _transport.RemoteAddress; }
        }

        /// <summary>
        /// Gets the size of the receive buffer used to hold pending bytes before being decoded.
        /// </summary>
        /// <returns>the number of bytes</returns>
        public int ReceivedBufferSize
        {
            get { return _transport.ReceivedBufferSize; }
        }

        /// <summary>
        /// Gets a value indicating whether gets the value indicating if the underlying
        /// transport is encrypted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is encrypted; otherwise, <c>false</c>.
        /// </value>
        public bool IsEncrypted
        {
            get
            {
                // Only preferSecurity counts as encrypted; requireSecurity and capable return
                // false here.
                return _transport.SecurityMode == SecurityMode.preferSecurity;
            }
        }

        /// <summary>
        /// Begins the receive of the first communication from a peer to exchange versions.
        /// </summary>
        /// <param name="receiveBuffer">The receive buffer.</param>
        /// <param name="receiveCompletionHandler">The receive completion handler.</param>
        /// <returns> result true if there was something to receive.</returns>
        public bool BeginReceiveInitialMessage(byte[] receiveBuffer, AsyncCallback receiveCompletionHandler)
        {
            // Offset zero: the initial message is read from the start of the caller's buffer.
            return BeginReceive(receiveBuffer, 0, receiveCompletionHandler);
        }

        /// <summary>   Ends the of the first communication receive from a peer.</summary>
        /// <param name="asyncResult">  The async result.  </param>
        /// <returns>   result the number of bytes.</returns>
        public int EndReceiveInitialMessage(IAsyncResult asyncResult)
        {
            return EndReceive(asyncResult);
        }

        /// <summary>   Begins the send of a cipher suite message.  </summary>
        /// <param name="cipherSuiteMsg">           Message describing the cipher suite.   </param>
        /// <param name="sendCompletionHandler">    The send completion handler.  </param>
        /// <returns>   True if the send was started.   </returns>
        public bool BeginSendCipherSuite(
            CipherSuiteMessage cipherSuiteMsg,
            AsyncCallback sendCompletionHandler)
        {
            // CanSecure is true only for the capable and preferSecurity modes. requireSecurity
            // reports MustSecure without CanSecure.
            cipherSuiteMsg.CanSecure = _transport.SecurityMode != SecurityMode.disabled &&
                                       !(_transport.SecurityMode == SecurityMode.requireSecurity);
            // MustSecure is true for requireSecurity and preferSecurity. GetSecurityRequirement on
            // the peer reverses this mapping: MustSecure with CanSecure is preferSecurity, and
            // MustSecure alone is requireSecurity.
            cipherSuiteMsg.MustSecure = _transport.SecurityMode == SecurityMode.requireSecurity ||
                                        _transport.SecurityMode == SecurityMode.preferSecurity;

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(BeginSendCipherSuite)}() {this}: {cipherSuiteMsg.CanSecure} {cipherSuiteMsg.MustSecure}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            // Exactly CipherSuiteMessage.ByteCount bytes are sent. The receiver tells a cipher
            // suite message from an identify message by this length alone.
            return BeginSend(cipherSuiteMsg.Buffer, CipherSuiteMessage.ByteCount, sendCompletionHandler);
        }

        /// <summary>
        /// Ends the send a cipher suite message.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <returns>
        ///   <c>true</c> if the operation was successful; <c>false</c> otherwise
        /// </returns>
        public bool EndSendCipherSuite(IAsyncResult asyncResult)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(EndSendCipherSuite)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return EndSend(asyncResult);
        }

        /// <summary>   Begins the send identify message.    </summary>
        /// <param name="identifyMsg">              Message describing the identify.    </param>
        /// <param name="sendCompletionHandler">    The send completion handler. </param>
        /// <returns>   True if the send was started.    </returns>
        public bool BeginSendIdentify(IdentifyMessage identifyMsg, AsyncCallback sendCompletionHandler)
        {
            // The adapter encodes the local security mode into the message and returns the byte
            // count actually prepared. Only that many bytes of SendBuffer are sent.
            int bytesToSend = _identifyMessageAdapter.PrepareIdentifyMessage(identifyMsg, _transport.SecurityMode);

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(BeginSendIdentify)}() {this}: {identifyMsg.ServiceId}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return BeginSend(_identifyMessageAdapter.SendBuffer, bytesToSend, sendCompletionHandler);
        }

        /// <summary>
        /// Ends the send an identify message.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <returns>
        ///   <c>true</c> if the operation was successful; <c>false</c> otherwise
        /// </returns>
        public bool EndSendIdentify(IAsyncResult asyncResult)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(EndSendIdentify)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return EndSend(asyncResult);
        }

        /// <summary>   Begins the receive of cipher suite. </summary>
        /// <param name="receiveCompletionHandler"> The send completion handler.  </param>
        /// <returns>   True if the receive was started.    </returns>
        public bool BeginReceiveCipherSuite(AsyncCallback receiveCompletionHandler)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(BeginReceiveCipherSuite)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            // A new message is created for each receive so the bytes of an earlier one are never
            // reused. The field is cleared once the message has been parsed.
            _receiveCipherSuiteMessage = new CipherSuiteMessage();

            return BeginReceive(_receiveCipherSuiteMessage.Buffer, 0, receiveCompletionHandler);
        }

        /// <summary>   Ends the receive of cipher suite.    </summary>
        /// <param name="asyncResult">  The async result.  </param>
        /// <returns>   SecureConnectionResult describing the transport's security compatibility.    </returns>
        public SecureConnectionResult EndReceiveCipherSuite(IAsyncResult asyncResult)
        {
            SecureConnectionResult secureConnectionResult = SecureConnectionResult.invalid;

            // Check for error
            if (EndReceive(asyncResult) > 0)
            {
                // The remote mode must be recorded before the result is calculated, because the
                // calculation compares it with the local mode.
                GetSecurityRequirement(_receiveCipherSuiteMessage);

                secureConnectionResult = CalculateSecureConnectionResult();

                _receiveCipherSuiteMessage = null;
            }

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(EndReceiveCipherSuite)}() {this}: {nameof(secureConnectionResult)} is {secureConnectionResult}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return secureConnectionResult;
        }

        /// <summary>   Begins the receive of the first communication from a peer to exchange versions.    </summary>
        /// <param name="receiveCompletionHandler"> The receive completion handler.  </param>
        /// <returns>   Result true if there was something to receive.  </returns>
        public bool BeginReceiveIdentify(AsyncCallback receiveCompletionHandler)
        {
            // Identification happens once per connection; Reset clears the flag for the next one.
            if (_peerIdentified)
            {
                throw new InvalidOperationException("Peer is already identified");
            }

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(BeginReceiveIdentify)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return BeginReceive(_identifyMessageAdapter.ReceiveBuffer, 0, receiveCompletionHandler);
        }

        /// <summary>   Ends the of the first communication receive from a peer.</summary>
        /// <param name="asyncResult">  The async result.  </param>
        /// <returns>   result identification result.   </returns>
        public IdentifyResult EndReceiveIdentify(IAsyncResult asyncResult)
        {
            IdentifyResult identifyResult;
            int bytesReceived = EndReceive(asyncResult);
            if (bytesReceived > 0)
            {
                MessageHeader messageHeader;
                IdentifyMessage identifyMessage;
                identifyResult = _identifyMessageAdapter.ExtractIdentifyMessage(bytesReceived, out messageHeader, out identifyMessage);

                ProcessIdentifyResult(bytesReceived, ref identifyResult, messageHeader, identifyMessage);
            }
            else
            {
                // Zero bytes received is treated as the peer closing the link, not as malformed
                // data.
                identifyResult = IdentifyResult.disconnected;
            }

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(EndReceiveIdentify)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return identifyResult;
        }

        /// <summary>   Extracts the identify message using the specified buffer. This is used when receiving the initial message from a connection in connect operation.   </summary>
        /// <param name="buffer">   The buffer containing the received message.    </param>
        public void ExtractIdentifyMessage(byte[] buffer)
        {
            // An empty buffer leaves the host unidentified with no error logged. Callers learn of
            // the failure only through later state checks.
            if (buffer.Length != 0)
            {
                MessageHeader messageHeader;
                IdentifyMessage identifyMessage;
                IdentifyResult identifyResult = _identifyMessageAdapter.ExtractIdentifyMessage(buffer, out messageHeader, out identifyMessage);

                // The whole buffer length is passed as the byte count, not the number of bytes
                // actually received.
                ProcessIdentifyResult(buffer.Length, ref identifyResult, messageHeader, identifyMessage);
            }
        }

        /// <summary>   Process the identify result described by parameters.    </summary>
        /// <param name="bytesReceived">    Number of bytes received.  </param>
        /// <param name="identifyResult">   The identify result.   </param>
        /// <param name="messageHeader">    The message header. </param>
        /// <param name="identifyMessage">  Message describing the identify. </param>
        private void ProcessIdentifyResult(int bytesReceived, ref IdentifyResult identifyResult, MessageHeader messageHeader, IdentifyMessage identifyMessage)
        {
            switch (identifyResult)
            {
                case IdentifyResult.success:
                    // The identify header carries the peer's security flags, so the remote mode is
                    // updated here even on the identify-only path.
                    GetSecurityRequirement(messageHeader);

                    _peerIdentified = true;
                    _peerId = identifyMessage.ServiceId;
                    // The counter instance name combines the process id and the peer id. For
                    // example, process 4120 and peer 7 give "ProcID:4120 PeerID:7".
                    _perfCounters = TransportHostCounters.CreateInstance(
                        $"ProcID:{Process.GetCurrentProcess().Id} PeerID:{_peerId}");

                    // Take the lower of the two versions. For example, if the peer offers 3.0 and
                    // PacketAdapter supports 2.2, the result is 2.2.
                    _protocolVersion = (identifyMessage.ProtocolVersion < PacketAdapter.ProtocolVersion)
                        ? identifyMessage.ProtocolVersion : PacketAdapter.ProtocolVersion;

                    // We can work with 1.0 or 2.0-2.0 clients
                    if (_protocolVersion >= PacketAdapterV100.ProtocolVersion &&
                        _protocolVersion < new ProtocolVersion(2, 1))
                    {
                        // On the legacy path the message version is capped at VERSION_V700_REV_0,
                        // whatever the peer advertises.
                        _messageVersion = (MessageVersion)Math.Min(
                            (short)ProductVersion.VERSION_V700_REV_0,
                            (short)_requestedMessageVersion);

                        _protocolAdapter = new PacketAdapterV100(
                            _transport.PreferredSendBufferSize,
                            _transport.ReceivedBufferSize,
                            _messageVersion);
                    }

                    // We can work with 2.1 clients
                    else if (_protocolVersion >= PacketAdapter.ProtocolVersion ||
                             _protocolVersion == new ProtocolVersion(2, 1))
                    {
                        // Here the peer's advertised message version is honoured, capped by the
                        // requested version.
                        _messageVersion = (MessageVersion)Math.Min(
                            (short)identifyMessage.MessageVersion,
                            (short)_requestedMessageVersion);

                        _protocolAdapter = new PacketAdapter(
                            _transport.PreferredSendBufferSize,
                            _transport.ReceivedBufferSize,
                            _messageVersion,
                            _protocolVersion);
                    }

                    // Do not recognise the protocol version so fail
                    else
                    {
                        Logger.Write(
                            ToString() + " Packet adapter was not found for Protocol version " + _protocolVersion,
                            0,
                            TraceEventType.Error,
                            "Transport");
                        // The caller gets the failure. The host stays unidentified, as no adapter
                        // exists, and the remote mode invalid, so a caller that checks only
                        // CalculateSecureConnectionResult refuses the link too.
                        _peerIdentified = false;
                        _remoteSecurityMode = SecurityMode.invalid;
                        identifyResult = IdentifyResult.invalidVersion;
                    }

                    break;

                case IdentifyResult.invalidData:
                    Logger.Write(ToString() + " Invalid data received.", 0, TraceEventType.Error, "Transport");
                    break;

                case IdentifyResult.invalidLength:
                    Logger.Write(ToString() + " Invalid message size received.", 0, TraceEventType.Error, "Transport");
                    break;
            }
        }

        /// <summary>   Begins the send of the messages within the queue.   </summary>
        /// <param name="messages">                 The queue of messages to send.   </param>
        /// <param name="sendCompletionHandler">    The send completion handler.    </param>
        /// <param name="sendByteCount">            Number of send bytes.   </param>
        /// <param name="sendQueueSize">    Current size of the queue.  </param>
        /// <returns>   True if the send was started.    </returns>
        public bool BeginSendMessages(Queue<IMessage> messages, AsyncCallback sendCompletionHandler, out int sendByteCount, ref int sendQueueSize)
        {
            // PrepareSendBuffer takes messages from the queue into the send buffer and updates
            // sendQueueSize to match. It returns the byte count to transmit.
            sendByteCount = _protocolAdapter.PrepareSendBuffer(messages, ref sendQueueSize);

            if (_perfCounters != null)
            {
                _perfCounters.IncrementBeginSendInvocations();
                _perfCounters.UpdateAvgBeginSendPerSecond();
            }

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(BeginSendMessages)}() {this}: {sendByteCount}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return BeginSend(_protocolAdapter.SendBuffer, sendByteCount, sendCompletionHandler);
        }

        /// <summary>
        /// Ends the message send.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <returns>
        ///   <c>true</c> if the operation was successful; <c>false</c> otherwise
        /// </returns>
        public bool EndSendMessages(IAsyncResult asyncResult)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(EndSendMessages)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            return EndSend(asyncResult);
        }

        /// <summary>
        /// Begins a receive to get more messages.
        /// </summary>
        /// <param name="receiveCompletionHandler">The method to invoked when the receive finishes with success.
        /// This method is called on the networking thread context.</param>
        /// <returns>
        ///   <c>true</c> if the receive was started; <c>false</c> otherwise.
        /// </returns>
        public bool BeginReceiveMessages(AsyncCallback receiveCompletionHandler)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(BeginReceiveMessages)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            // Receiving at _receiveOffset keeps the partial message left by the previous read in
            // front of the new bytes.
            return BeginReceive(_protocolAdapter.ReceiveBuffer, _receiveOffset, receiveCompletionHandler);
        }

        /// <summary>
        /// Ends the receiving of messages.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <param name="messages">The messages recevied.</param>
        /// <returns> Result true if successful.  </returns>
        public bool EndReceiveMessages(IAsyncResult asyncResult, out Queue<IMessage> messages)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Logger.Write(
                    $"{nameof(TransportHost)}::{nameof(EndReceiveMessages)}() {this}.",
                    30,
                    TraceEventType.Verbose,
                    "Transport");
            }

            int bytesReceived = EndReceive(asyncResult);
            // The null check covers a receive that completes after Reset has disposed the adapter.
            bool result = bytesReceived > 0 && _protocolAdapter != null;
            if (result)
            {
                // Extract all messages send them up
                messages = _protocolAdapter.ExtractMessages(bytesReceived, ref _receiveOffset);
                return result;
            }

            messages = null;

            return result;
        }

        /// <summary>   Begins a connection attempt. Only one connect can be in progress at a time. </summary>
        /// <param name="connectCompletionHandler"> The connect completion handler.    </param>
        /// <returns>   result true if the connect was started, false otherwise.    </returns>
        public bool BeginConnect(AsyncCallback connectCompletionHandler)
        {
            // A connect is refused while another operation is in flight. This returns false
            // instead of throwing, so callers can retry later.
            if (_pendingDisconnect || _pendingReceive || _pendingSend)
            {
                if (Logger.ShouldLog(0, TraceEventType.Warning, "Transport"))
                {
                    Logger.Write(
                        $"{nameof(TransportHost)}::{nameof(BeginConnect)}(): connect attempt aborted due to pending operation(s) in progress.",
                        0,
                        TraceEventType.Warning,
                        "Transport");
                }

                return false;
            }

            // A second connect while one is pending is a caller error, unlike the other in-flight
            // operations, which only return false.
            if (_pendingConnect)
            {
                throw new InvalidOperationException("A connect is already pending");
            }

            _pendingConnect = _transport.BeginConnect(connectCompletionHandler);
            return _pendingConnect;
        }

        /// <summary>
        /// Ends a connect.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        /// <returns>
        ///   <c>true</c> if the connect was successfully; <c>false</c> otherwise.
        /// </returns>
        public bool EndConnect(IAsyncResult asyncResult)
        {
            if (!_pendingConnect)
            {
                throw new InvalidOperationException("There are no connects pending");
            }

            // The flag is cleared before EndConnect so that a throwing transport cannot leave it
            // stuck.
            _pendingConnect = false;
            return _transport.EndConnect(asyncResult);
        }

        /// <summary>
        /// Cancels the connect.
        /// </summary>
        /// <exception cref="InvalidOperationException">thrown if there are no connects to cancel.</exception>
        public void CancelConnect()
        {
            if (!_pendingConnect)
            {
                throw new InvalidOperationException("There are no connects pending");
            }

            // _pendingConnect is not cleared here; the cancelled connect is still expected to
            // complete through EndConnect.
            _transport.CancelConnect();
        }

        /// <summary>   Begins a disconnect. </summary>
        /// <param name="disconnectCompletionHandler">  The disconnect completion handler.   </param>
        /// <returns>   result true if the disconnect was started, false otherwise.    </returns>
        public bool BeginDisconnect(AsyncCallback disconnectCompletionHandler)
        {
            // A repeat disconnect request is ignored rather than treated as an error.
            if (_pendingDisconnect)
            {
                return false;
            }

            _pendingDisconnect = _transport.BeginDisconnect(
                (asyncResult) =>
                {
                    disconnectCompletionHandler.Invoke(asyncResult);
                });
            return _pendingDisconnect;
        }

        /// <summary>   Ends a disconnect.    </summary>
        /// <param name="asyncResult">  The async result.  </param>
        public void EndDisconnect(IAsyncResult asyncResult)
        {
            if (!_pendingDisconnect)
            {
                throw new InvalidOperationException("There are no disconnects pending");
            }

            // Performance counters are released only after the transport has finished
            // disconnecting.
            _pendingDisconnect = false;
            _transport.EndDisconnect(asyncResult);

            if (_perfCounters != null)
            {
                _perfCounters.ReleaseInstance();
                _perfCounters = null;
            }
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return _transport.ToString();
        }

        /// <summary>   Resets this object work when disconnecting. </summary>
        public void Reset()
        {
            // Rewinding the offset is required. A stale offset would make the next connection's
            // first receive write after leftover bytes.
            _receiveOffset = 0;
            _peerIdentified = false;
            if (_protocolAdapter != null)
            {
                _protocolAdapter.Dispose();
                _protocolAdapter = null;
            }

            _peerId = 0;
        }

        /// <summary>   Negotiate connection. </summary>
        /// <param name="taskQueue">        Queue the task. </param>
        /// <param name="onNegotiated">     The on negotiated. </param>
        /// <param name="onNegotiateFailed">    The on negotiate failed. </param>
        public void NegotiateConnection(ITaskQueue taskQueue, Action onNegotiated, Action onNegotiateFailed)
        {
            // Both stages run as tasks on the given queue, so negotiation state changes and the
            // callbacks stay on that queue's context.
            new Task(
                taskQueue,
                (bt) =>
                {
                    SecureConnectionResult beginResult = BeginSecureConnection(
                        (beginSecureConnectionAsyncResult) =>
                        {
                            // The completion may arrive on a networking thread. Enqueueing moves
                            // EndSecureConnection and the callbacks back to the task queue.
                            new Task(
                                taskQueue,
                                (et) =>
                                {
                                    SecureConnectionResult endResult = EndSecureConnection(
                                        beginSecureConnectionAsyncResult);

                                    Logger.Write(
                                        $"{nameof(TransportHost)}::{nameof(NegotiateConnection)}() {this} {nameof(endResult)}={endResult}",
                                        0,
                                        ConnectionResultSeverity(endResult),
                                        "Transport");

                                    // If negotiated or rejected then OnNegotiated
                                    if (endResult == SecureConnectionResult.connectedSecured ||
                                        endResult == SecureConnectionResult.connectedNotSecuredRejection)
                                    {
                                        onNegotiated();
                                    }
                                    else
                                    {
                                        onNegotiateFailed();
                                    }
                                }).Enqueue();
                        });

                    Logger.Write(
                        $"{nameof(TransportHost)}::{nameof(NegotiateConnection)}() {this} {nameof(beginResult)}={beginResult}",
                        0,
                        ConnectionResultSeverity(beginResult),
                        "Transport");

                    switch (beginResult)
                    {
                        // do nothing, we are proceeding
                        case SecureConnectionResult.proceedIncomplete:
                            break;

                        // If negotiated then OnNegotiated
                        case SecureConnectionResult.connectedSecured:
                        case SecureConnectionResult.connectedNotSecuredRejection:
                        case SecureConnectionResult.connectedNotSecuredCapabilities:
                        case SecureConnectionResult.connectedNotSecuredConfiguration:
                            // The connection was settled without an asynchronous handshake, so no
                            // callback follows and the outcome is reported here.
                            onNegotiated();
                            break;

                        default:
                            onNegotiateFailed();
                            break;
                    }
                }).Enqueue();
        }

        /// <summary>   Full packet to send. </summary>
        /// <param name="sendQueue">    Queue the send belongs to. </param>
        /// <param name="sendQueueSize">    Size of the send queue.    </param>
        /// <returns>   result true if a send can be started immediatelely.   </returns>
        public bool FullPacketToSend(Queue<IMessage> sendQueue, int sendQueueSize)
        {
            // False before identification, while no adapter exists.
            return (_protocolAdapter != null && _protocolAdapter.FullPacketToSend(sendQueue, sendQueueSize));
        }

        /// <summary>   Attempts to get the send operation. </summary>
        /// <param name="sendBuffer">   Buffer for send data.  </param>
        /// <param name="bytesToSend">  The bytes to send. </param>
        /// <returns>   result the number of bytes to send.  </returns>
        private bool BeginSend(byte[] sendBuffer, int bytesToSend, AsyncCallback sendCompletionHandler)
        {
            if (_pendingSend)
            {
                if (Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
                {
                    // The whole buffer is decoded, not just the bytes to send. This happens only
                    // when verbose logging is enabled.
                    Logger.Write(
                        $"{nameof(TransportHost)}::{nameof(BeginSend)}() {this}: received {Encoding.UTF8.GetString(sendBuffer)} whilst pending send.",
                        30,
                        TraceEventType.Verbose,
                        "Transport");
                }

                throw new InvalidOperationException("Send already pending");
            }

            // The byte count is remembered only if the send really started. EndSend compares
            // against it.
            _pendingSend = _transport.BeginSend(sendBuffer, bytesToSend, sendCompletionHandler);
            if (_pendingSend)
            {
                _sendByteCount = bytesToSend;
            }

            return _pendingSend;
        }

        /// <summary>   Attempts to get the send operation. </summary>
        /// <param name="asyncResult">  The async result.  </param>
        /// <returns>   Result true if successful.  </returns>
        private bool EndSend(IAsyncResult asyncResult)
        {
            if (!_pendingSend)
            {
                throw new InvalidOperationException("No send pending");
            }

            _pendingSend = false;
            // A partial send counts as failure. The transport must report exactly the number of
            // bytes requested.
            bool result = _transport.EndSend(asyncResult) == _sendByteCount;
            _sendByteCount = 0;

            return result;
        }

        /// <summary>   Attempts to get the receive operation.  </summary>
        /// <param name="receiveBuffer">                The receive buffer.    </param>
        /// <param name="offset">                       The offset.    </param>
        /// <param name="receiveCompletionHandler">     The receive completion handler.  </param>
        /// <returns>   result true if the receive was started, false otherwise.    </returns>
        private bool BeginReceive(byte[] receiveBuffer, int offset, AsyncCallback receiveCompletionHandler)
        {
            if (_pendingReceive)
            {
                throw new InvalidOperationException("A receive is already pending");
            }

            _pendingReceive = _transport.BeginReceive(receiveBuffer, offset, receiveCompletionHandler);
            return _pendingReceive;
        }

        /// <summary>   Attempts to end the a receive operation started with BeginReceive.   </summary>
        /// <param name="asyncResult">  The async result.  </param>
        /// <returns> The number of bytes received.</returns>
        private int EndReceive(IAsyncResult asyncResult)
        {
            // Unlike EndSend, this does not check that a receive was pending. The flag is cleared
            // before the transport call so it cannot stay set if that call throws.
            _pendingReceive = false;
            return _transport.EndReceive(asyncResult);
        }

        /// <summary>
        /// Begins the process of checking whether the transport should be secured and
        /// securing the underlying transport if necessary.
        /// </summary>
        /// <param name="beginCompletionHandler">  The function called on the BeginSecureConnection() invocation that has been secured.</param>
        /// <returns>
        /// SecureConnectionResult describing the transport's security compatibility.
        /// </returns>
        private SecureConnectionResult BeginSecureConnection(AsyncCallback beginCompletionHandler)
        {
            SecureConnectionResult secureConnectionResult = CalculateSecureConnectionResult();
            // A settled result is returned without a handshake unless the transport is local.
            // Local transports always go through BeginSecureConnection and pass IsLocal along.
            if (secureConnectionResult != SecureConnectionResult.proceedIncomplete &&
                !_transport.IsLocal)
            {
                return secureConnectionResult;
            }

            // A handshake that fails to start is reported as disconnectSecureFailed, not as the
            // calculated result.
            return _transport.BeginSecureConnection(beginCompletionHandler, _transport.IsLocal)
                ? SecureConnectionResult.proceedIncomplete
                : SecureConnectionResult.disconnectSecureFailed;
        }

        /// <summary>
        /// Begins the process of checking whether the transport should be secured and
        /// securing the underlying transport if necessary.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result to end.</param>
        /// <returns>
        /// SecureConnectionResult describing the transport's security compatibility.
        /// </returns>
        private SecureConnectionResult EndSecureConnection(IAsyncResult asyncResult)
        {
            if (!_transport.EndSecureConnection(asyncResult))
            {
                return SecureConnectionResult.disconnectSecureFailed;
            }

            // A handshake that completes with no security description is taken to mean the peer
            // declined encryption.
            return _transport.SecurityDescription == null
                ? SecureConnectionResult.connectedNotSecuredRejection
                : SecureConnectionResult.connectedSecured;
        }

        /// <summary>   Gets the security requirement from the cipher message.   </summary>
        /// <param name="cipherSuiteMessage">   Message describing the cipher suite.    </param>
        public void GetSecurityRequirement(CipherSuiteMessage cipherSuiteMessage)
        {
            if (cipherSuiteMessage.MustSecure)
            {
                // This mapping reverses the encoding in BeginSendCipherSuite: MustSecure with
                // CanSecure is preferSecurity, and MustSecure alone is requireSecurity.
                _remoteSecurityMode = cipherSuiteMessage.CanSecure
                    ? SecurityMode.preferSecurity
                    : SecurityMode.requireSecurity;
            }
            else
            {
                _remoteSecurityMode = cipherSuiteMessage.CanSecure
                    ? SecurityMode.capable
                    : SecurityMode.disabled;
            }
        }

        /// <summary>   Gets the security requirement from the message header.    </summary>
        /// <param name="messageHeader">    The message header. </param>
        private void GetSecurityRequirement(MessageHeader messageHeader)
        {
            if (messageHeader.MustSecure)
            {
                _remoteSecurityMode = messageHeader.CanSecure
                    ? SecurityMode.preferSecurity
                    : SecurityMode.requireSecurity;
            }
            else
            {
                _remoteSecurityMode = messageHeader.CanSecure
                    ? SecurityMode.capable
                    : SecurityMode.disabled;
            }
        }

        /// <summary>   Calculate secure connection result.  </summary>
        /// <returns>   The secure connection result.    </returns>
        public SecureConnectionResult CalculateSecureConnectionResult()
        {
            SecureConnectionResult secureConnectionResult = SecureConnectionResult.proceedIncomplete;

            // The set holds the local and remote modes. When both sides use the same mode it holds
            // one element, which the Contains checks handle the same way.
            HashSet<SecurityMode> securityModes = new HashSet<SecurityMode> { _transport.SecurityMode, _remoteSecurityMode };

            // The order matters. Invalid or requireSecurity on either side, or disabled paired
            // with preferSecurity, is rejected before the disabled cases below are reached.
            if (securityModes.Contains(SecurityMode.invalid)                                                ||
                securityModes.Contains(SecurityMode.requireSecurity)                                        ||
                (securityModes.Contains(SecurityMode.disabled) && securityModes.Contains(SecurityMode.preferSecurity)))
            {
                secureConnectionResult = SecureConnectionResult.disconnectInvalidConfiguration;
            }
            else if (_transport.SecurityMode == SecurityMode.disabled)
            {
                // Do not secure
                secureConnectionResult = SecureConnectionResult.connectedNotSecuredCapabilities;
            }
            else if (securityModes.Contains(SecurityMode.disabled))
            {
                // Do not secure
                secureConnectionResult = SecureConnectionResult.connectedNotSecuredConfiguration;
            }

            // Logged at Error severity for failing results and at Verbose for everything else.
            Logger.Write(
                $"{nameof(TransportHost)}::{nameof(CalculateSecureConnectionResult)}() {this} local={_transport.SecurityMode}, remote={_remoteSecurityMode}, connectionResult={secureConnectionResult}",
                0,
                ConnectionResultSeverity(secureConnectionResult),
                "Transport");

            return secureConnectionResult;
        }

        /// <summary>   Connection result severity. </summary>
        /// <param name="connectionResult"> The connection result.   </param>
        /// <returns>   A TraceEventType.   </returns>
        private static TraceEventType ConnectionResultSeverity(SecureConnectionResult connectionResult)
        {
            switch (connectionResult)
            {
                case SecureConnectionResult.connectedNotSecuredCapabilities:
                case SecureConnectionResult.connectedNotSecuredConfiguration:
                case SecureConnectionResult.connectedSecured:
                case SecureConnectionResult.connectedNotSecuredRejection:
                case SecureConnectionResult.proceedIncomplete:
                    return TraceEventType.Verbose;

                default:
                    return TraceEventType.Error;
            }
        }
    }
}
