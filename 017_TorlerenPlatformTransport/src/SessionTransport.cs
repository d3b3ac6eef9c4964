/*
 * Runs one peer-to-peer session over a TransportHost: client connect retries, cipher-suite and
 * identify negotiation, a receive loop, batched sending with water-mark events, heartbeats, and an
 * orderly stop. Every asynchronous completion from the host is wrapped in a Task and enqueued on
 * _taskQueue, so state changes run as tasks on that queue. A server is treated as connected at
 * Start and begins receiving at once. A client stays Disconnected and retries Connect on a timer
 * until a connect succeeds. On a disconnect, the host's pending messages and the local queue are
 * merged for resend, and the sent-message id is adjusted. A stop sets Stopping, and EndStop runs
 * once no connect, send, receive or disconnect is still outstanding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Performance;
using Torleren.Platform.Transport.Performance;

namespace Torleren.Platform.Transport
{
	/// <summary>
	/// Provides communication between a pair of peers.
	/// </summary>
	internal sealed class SessionTransport
	{
		/// <summary>
		/// Connecting fires when a client connect completes and state moves to Negotiating.
		/// Connected fires later, after identify and any negotiation succeed.
		/// </summary>
		public event TransportHostEventHandler Connected;
		public event TransportHostEventHandler Connecting;
		public event TransportHostEventHandler Negotiated;
		/// <summary>
		/// Fires only while the first connect attempt after Start is still outstanding. Later
		/// failures raise nothing.
		/// </summary>
		public event TransportHostEventHandler ConnectFailed;
		/// <summary>
		/// Not raised when the disconnect comes from a cipher-suite error.
		/// </summary>
		public event TransportHostEventHandler Disconnected;
		/// <summary>
		/// Receives each non-empty batch together with the host's ReceivedMessageId.
		/// </summary>
		public event ReceivedMessagesEventHandler Received;
		/// <summary>
		/// HighWaterMark and LowWaterMark fire on crossings only, with hysteresis between the two
		/// thresholds (see CheckHighWaterMark).
		/// </summary>
		public event TransportHostEventHandler HighWaterMark;
		public event TransportHostEventHandler LowWaterMark;


		/// <summary>
		/// The server flag selects the whole lifecycle: servers never connect or reconnect, and
		/// only clients may start cipher-suite or identify exchanges. A null delayedEnqueueManager
		/// is resolved later.
		/// </summary>
		public SessionTransport(ITaskQueue taskQueue, TransportHost transportHost, bool server, DelayedEnqueueManager delayedEnqueueManager, bool autoReconnect = true)
		{
			_transportHost = transportHost;
			_taskQueue = taskQueue;
			_server = server;
			_state = ConnectionState.Idle;
			_sendQueue = new Queue<IMessage>();
			_sendQueueSize = 0;
			_active = false;
			_sentMessageId = 0;
			_heartBeatTimerTask = null;
			_heartBeatMonitorTimerTask = null;
			_connectTimerTask = null;
			_messagesReceived = false;
            TryCipherSuiteMessage = true;
			_delayedEnqueueManager = delayedEnqueueManager;
		    _autoReconnect = autoReconnect;
		}

		/// <summary>
		/// Falls back to DelayedEnqueueManager.Default on first use and keeps that choice.
		/// </summary>
		private DelayedEnqueueManager DelayedEnqueueManager
		{
			get
			{
                if (_delayedEnqueueManager == null)
                {
                    _delayedEnqueueManager = DelayedEnqueueManager.Default;
                }
				return _delayedEnqueueManager;
			}
		}

		public MessageVersion MessageVersion
		{
			get { return _transportHost.MessageVersion; }
		}

		public ProtocolVersion ProtocolVersion
		{
			get { return _transportHost.ProtocolVersion; }
		}

		public ConnectionState State
		{
			get { return _state; }
		}

		public ITaskQueue TaskQueue
		{
			get { return _taskQueue; }
		}

		/// <summary>
		/// Returns the live queue. After a disconnect it holds the host's pending messages first,
		/// then the messages that were never handed to the host.
		/// </summary>
		public Queue<IMessage> UnsentMessages
		{
			get { return _sendQueue; }
		}

		/// <summary>
		/// Reset to zero by Activate and set only in OnTransportDisconnected, so it is meaningful
		/// only after a disconnect.
		/// </summary>
		public UInt32 SentMessageId
		{
			get { return _sentMessageId; }
		}

		public int PeerId
		{
			get { return _transportHost.PeerId; }
		}

		public bool HighWaterMarkReached
		{
			get { return _highWaterMarkReached; }
		}

		public string SecurityDescription
		{
			get { return _transportHost?.SecurityDescription; }
        }

        public bool TryCipherSuiteMessage { get; set; }

		public override string ToString()
		{
			return _transportHost.ToString();
		}

		public void BeginCipherSuite()
		{
			if (_server)
			{
				throw new InvalidOperationException("Only client connections should begin the cipher suite process");
			}
			// Negotiating lets a later Stop take the disconnect path in BeginStop.
			_state = ConnectionState.Negotiating;
			SendCipherSuiteMessage();
		}

		/// <summary>
		/// sessionId travels as the identify message's service id. negotiate decides whether
		/// NegotiateConnection runs after a successful identify.
		/// </summary>
		public void BeginPeerIdentify(int sessionId, bool negotiate)
		{
			if (_server)
			{
				throw new InvalidOperationException("Only client connections should begin the peer identify process");
			}
			_state = ConnectionState.Negotiating;
			SendIdentifyMessage(sessionId, negotiate);
		}

		public void EndPeerIdentify()
		{
			if (_server)
			{
				throw new InvalidOperationException("Peer identify should only be initiated for client sessions");
			}
			// Starts the client receive loop. BeginReceiveData re-arms only while state is
			// Connected.
			BeginReceiveData();
		}

		/// <summary>
		/// Sends the cipher-suite message and then waits for the peer's reply. If
		/// BeginSendCipherSuite refuses to start, this is treated as a disconnect.
		/// </summary>
		private void SendCipherSuiteMessage()
		{
			CipherSuiteMessage message = new CipherSuiteMessage();

			if (!_transportHost.BeginSendCipherSuite(message, asyncResult =>
			{
				new Task(_taskQueue, e =>
				{
					bool result = _transportHost.EndSendCipherSuite(asyncResult);

					// During a stop, the last outstanding operation to finish calls EndStop. This
					// completion therefore ends the stop only if no disconnect or receive is still
					// pending.
					if (_state == ConnectionState.Stopping)
					{
						if (!_transportHost.PendingDisconnect && !_transportHost.PendingReceive)
						{
							EndStop();
						}
					}
					else
					{
						if (result)
						{
							ReceiveCipherSuiteMessage();
						}
						else
						{
							OnTransportDisconnected(false);
						}
					}
				}).Enqueue();
			}))
			{
				OnTransportDisconnected(false);
			}
		}

		private void SendIdentifyMessage(int serviceId, bool negotiate)
		{
			// A server answers with the lower of the requested version and its own. For example,
			// requested 3 against its own 2 yields 2. A client sends the version it requests.
			MessageVersion messageVersion = _server
				? (MessageVersion) Math.Min((short) _transportHost.RequestedMessageVersion, (short) _transportHost.MessageVersion)
				: _transportHost.RequestedMessageVersion;
			// A server echoes its host's protocol version, and a client advertises
			// PacketAdapter.ProtocolVersion.
			ProtocolVersion protocolVersion =
				_server ? _transportHost.ProtocolVersion : PacketAdapter.ProtocolVersion;

			IdentifyMessage message = new IdentifyMessage(serviceId, (short) protocolVersion, (short) messageVersion);

			if (!_transportHost.BeginSendIdentify(message, asyncResult =>
			{
				new Task(_taskQueue, e =>
				{
					bool result = _transportHost.EndSendIdentify(asyncResult);

					if (_state == ConnectionState.Stopping)
					{
						if (!_transportHost.PendingDisconnect && !_transportHost.PendingReceive)
						{
							EndStop();
						}
					}
					else
					{
						if (result)
						{
							ReceiveIdentifyMessage(negotiate);
						}
						else
						{
							OnTransportDisconnected(false);
						}
					}
				}).Enqueue();
			}))
			{
				OnTransportDisconnected(false);
			}
		}


		/// <summary>
		/// A server becomes Connected and reads at once. A client becomes Disconnected and creates
		/// a timer that calls Connect first after 0 or ClientRetryTime (when delayStart), then
		/// every ClientRetryTime.
		/// </summary>
		public void Start(int sessionId, bool delayStart = false)
		{
			if (_transportHost == null)
			{
				throw new InvalidOperationException("Add a transport before calling Start");
			}

			if (_server)
			{
				_state = ConnectionState.Connected;
				BeginReceiveData();
			}
			else
			{
				int delay = delayStart ? _transportHost.ClientRetryTime : 0;

				_state = ConnectionState.Disconnected;
				// Lets only the first failure after this Start raise ConnectFailed.
				_firstConnectAttemptPending = true;
				_connectTimerTask = new TimerTask(delay, _transportHost.ClientRetryTime, _taskQueue, Connect);
				_connectTimerTask.CompleteManually = true;
			}
		}

		/// <summary>
		/// Adds every message's size, computed under the current message version, to
		/// _sendQueueSize. It then checks the high water mark once for the whole batch before
		/// trying to send. Throws unless Activate has run.
		/// </summary>
		public void SendMessages(Queue<IMessage> sendQueue, bool delayedSendAllowed)
		{
			if (!_active)
			{
				throw new InvalidOperationException("Can only send on the active transport");
			}

			foreach (IMessage msg in sendQueue)
			{
				_sendQueueSize += msg.Size(_transportHost.MessageVersion);
				_sendQueue.Enqueue(msg);
				if (_perfCounters != null) _perfCounters.IncrementNumberOfMessagesInSendQueue();
			}

			CheckHighWaterMark();

			SendMessages(delayedSendAllowed);
		}

		public void SendMessage(IMessage message, bool delayedSendAllowed)
		{
			if (!_active)
			{
				throw new InvalidOperationException("Can only send on the active transport");
			}

			_sendQueueSize += message.Size(_transportHost.MessageVersion);
			_sendQueue.Enqueue(message);
			if (_perfCounters != null) _perfCounters.IncrementNumberOfMessagesInSendQueue();

			CheckHighWaterMark();

			SendMessages(delayedSendAllowed);
		}

		/// <summary>
		/// The first activation starts the heartbeat timers. On protocols at or above
		/// PacketAdapter's, the host continues numbering from sentMessageId. Any messages still in
		/// the local queue are dropped by this call.
		/// </summary>
		public void Activate(UInt32 sentMessageId, bool highWaterMarkReached)
		{
			if (!_active)
			{
				_active = true;
				StartHeartBeatTimerTasks();
			}

			// Only required when using a higher protocol
			if (_transportHost.ProtocolVersion >= PacketAdapter.ProtocolVersion)
			{
				_transportHost.SentMessageId = sentMessageId;
			}

			_sendQueue.Clear();
			_sendQueueSize = 0;
			_sentMessageId = 0;
			_highWaterMarkReached = highWaterMarkReached;
		}

		/// <summary>
		/// Building the task does not stop anything. When the task runs, BeginStop executes, and
		/// the task completes only in EndStop, after all outstanding host operations have finished.
		/// </summary>
		public ITask Stop()
		{
			Task stopTask = new Task(TaskQueue, BeginStop);
			stopTask.CompleteManually = true;
			return stopTask;
		}


		/// <summary>
		/// Runs on each connect-timer tick and does nothing unless state is Disconnected. A refused
		/// BeginConnect is handled immediately without waiting for a callback.
		/// </summary>
		private void Connect(ITask task)
		{
			if (_state == ConnectionState.Disconnected)
			{
				if (!_transportHost.BeginConnect(asyncResult =>
				{
					new Task(_taskQueue, cTask =>
					{
						bool success = _transportHost.EndConnect(asyncResult);
					    // The connect finished during a stop. A successful connection is
					    // disconnected first and EndStop waits for that. If a disconnect is
					    // already pending, its own completion finishes the stop. If
					    // BeginDisconnect refuses, or the connect failed, the stop ends here.
					    if (_state == ConnectionState.Stopping)
					    {
					        if (success)
					        {
					            var stopping = _transportHost.PendingDisconnect;
					            if (!stopping)
					            {
					                stopping = _transportHost.BeginDisconnect(disconnectResult => new Task(_taskQueue, dTask =>
					                {
					                    _transportHost.EndDisconnect(disconnectResult);
					                    EndStop();
					                }).Enqueue());
					            }
					            if (!stopping)
					            {
					                EndStop();
					            }
					        }
					        else
					        {
					            EndStop();
					        }
					    }
					    else
					    {
					        if (success)
					        {
					            // Connect succeeded, so the retry timer is removed for good.
					            // OnTransportDisconnected creates a new one if needed.
					            _connectTimerTask.Stop();
					            _connectTimerTask.Dispose();
					            _connectTimerTask = null;

					            _state = ConnectionState.Negotiating;

					            TransportHostEventHandler h = Connecting;
					            if (h != null)
					            {
					                h(this);
					            }
					        }
					        else
					        {
					            OnTransportConnectFailed();
					            _connectTimerTask.Complete();
					        }
					    }
					}).Enqueue();
				}))
				{
					OnTransportConnectFailed();
					_connectTimerTask.Complete(); // Stop retrying
				}
			}
		}

		/// <summary>
		/// _firstConnectAttemptPending is cleared here and in OnTransportConnected, so at most one
		/// ConnectFailed is raised per Start.
		/// </summary>
		private void OnTransportConnectFailed()
		{
			if (_firstConnectAttemptPending)
			{
				_firstConnectAttemptPending = false;

				TransportHostEventHandler h = ConnectFailed;
				if (h != null)
				{
					h(this);
				}
			}
		}

		// Gets called to initiate sending on this transport
		// Or when the send queue changes
		private void SendMessages(bool delayedSendAllowed)
		{
			// Nothing is sent until the host is ready. The completion of each batch calls back
			// here, which keeps draining the queue. Host protocol messages are sent even while
			// inactive.
			if (_transportHost.ReadyToSend)
			{
				if ((_active && _sendQueue.Count > 0) || _transportHost.ProtocolMessagesToSend)
				{
					if (delayedSendAllowed)
					{
						// With delay allowed, a full packet's worth goes out now. Otherwise a
						// single delayed send is scheduled, and messages added before it runs join
						// the same batch.
						if (_transportHost.FullPacketToSend(_sendQueue, _sendQueueSize))
						{
							if (_perfCounters != null) _perfCounters.IncrementSentImmediately();
							DoSendMessages(delayedSendAllowed);
						}
						else
						{
							// Keeps at most one scheduled send outstanding. The scheduled task
							// re-checks readiness and the queue because both can change during the
							// delay.
							if (!_hasPendingScheduledSendMessage)
							{
								_hasPendingScheduledSendMessage = true;

								Task task = new Task(_taskQueue, e =>
								{
									if (_transportHost.ReadyToSend)
									{
										if ((_active && _sendQueue.Count > 0) || _transportHost.ProtocolMessagesToSend)
										{
											if (_perfCounters != null) _perfCounters.IncrementDelayedSent();
											DoSendMessages(delayedSendAllowed);
										}
									}
									_hasPendingScheduledSendMessage = false;
								});

								DelayedEnqueueManager.EnqueueDelayed(task, TcpipTransportSettings.Default.MessageSendDelayInterval);
							}
						}
					}
					else
					{
						DoSendMessages(delayedSendAllowed);
					}
				}
			}
		}

		/// <summary>
		/// Hands the queue to the host. _sendQueueSize is passed by ref so the host can adjust it
		/// as it takes messages. The completion continues with SendMessages, and a failed start is
		/// treated as a disconnect.
		/// </summary>
		private void DoSendMessages(bool delayedSendAllowed)
		{
			if (_transportHost.ReadyToSend)
			{
				if (_transportHost.ProtocolMessagesToSend || _sendQueue.Count > 0)
				{
					int bytesSent;

					bool sendMessagesInProgress = _transportHost.BeginSendMessages(_sendQueue,
						asyncResult =>
						{
							new Task(_taskQueue, e =>
							{
								bool result = _transportHost.EndSendMessages(asyncResult);

								if (_state == ConnectionState.Stopping)
								{
									if (!_transportHost.PendingDisconnect && !_transportHost.PendingReceive)
									{
										EndStop();
									}
								}
								else
								{
									if (result)
									{
										SendMessages(delayedSendAllowed);
									}
									else
									{
										OnTransportDisconnected(false);
									}
								}
							}).Enqueue();
						},
						out bytesSent,
						ref _sendQueueSize);

					// The low water mark is checked right after the host has taken messages, which
					// is the only point where the queue shrinks.
					CheckLowWaterMark();

                    if (_perfCounters != null)
                    {
                        _perfCounters.SetBatchBytesSent(bytesSent);
                        _perfCounters.IncrementTotalBytesSentBy(bytesSent);
                        _perfCounters.UpdateAvgBatchBytesSentPerSecond();
                    }

					if (!sendMessagesInProgress)
					{
						OnTransportDisconnected(false);
					}
				}
			}
		}


		private void OnTransportConnected()
		{
			_state = ConnectionState.Connected;
			_firstConnectAttemptPending = false;
            // One counter instance per process and peer is created here and released in
            // OnTransportDisconnected.
            _perfCounters = BaseCounters<SessionTransportCounters>.CreateInstance($"ProcID:{Process.GetCurrentProcess().Id} PeerID:{_transportHost.PeerId}");
			_perfCounters.SetPreferredSendSize(_transportHost.PreferredSendSize);

			TransportHostEventHandler h = Connected;
			if (h != null)
			{
				h(this);
			}
		}

		/// <summary>
		/// Ignored when already Disconnected, so several failing operations report a single
		/// disconnect. The host's pending messages are placed ahead of the unsent queue for resend.
		/// Cipher-suite errors suppress the Disconnected event and make a client retry immediately,
		/// even when auto reconnect is off.
		/// </summary>
		private void OnTransportDisconnected(bool isCipherSuiteError)
		{
			if (_state != ConnectionState.Disconnected)
			{
				if (_active)
				{
					Deactivate();

					Queue<IMessage> pendingMessages = new Queue<IMessage>(_transportHost.PendingMessages);

					// Only required when using a higher protocol
					if (_transportHost.ProtocolVersion >= PacketAdapter.ProtocolVersion)
					{
						// Once disconnected we want our sentMessageId available for reference when we create a new instance of
						// the transport host which basically becomes a resend mechanism
						_sentMessageId = _transportHost.SentMessageId;

						// If the transport host was create and set to connect back to the peer
						// then we need throw an exception to tell the Client to create a transport
						// host as resume is not supported
						if (_sentMessageId == 0 && pendingMessages.Count > 0)
						{
							throw new InvalidOperationException(
								$"The last sent message Id is not correct. _sentMessageId: {_sentMessageId}, Pending Messages Count: {pendingMessages.Count}");
						}

						// Resent messages will require a new message id so the receiving client does not think
						// they are a duplicate, so remove the pending messages from the count
						if (_sentMessageId > 0)
						{
						    // Takes the pending messages off the last sent id so that resent ones
						    // get new ids. For example, id 10 with 3 pending gives 7. When the
						    // pending count equals the id or exceeds it, one more is taken off
						    // first.
						    if (pendingMessages.Count == _sentMessageId ||
						        (uint)(_sentMessageId - pendingMessages.Count) > _sentMessageId)
						    {
						        _sentMessageId -= 1;
						    }

						    _sentMessageId -= (uint)pendingMessages.Count;
						}
					}

					// The transport host does not know how big the message is
					// if it's pending so we need to account for it here
					if (pendingMessages.Count > 0)
					{
						foreach (IMessage msg in pendingMessages.ToArray())
						{
							// _sendQueueSize counts only the local queue, so pending messages'
							// sizes are added here.
							_sendQueueSize += msg.Size(_transportHost.MessageVersion);
						}
					}

					if (_sendQueue.Count > 0)
					{
						// Local messages go behind pending ones, which keeps the original send
						// order.
						while (_sendQueue.Count > 0)
						{
							IMessage msg = _sendQueue.Dequeue();
							pendingMessages.Enqueue(msg);
						}
					}

					_sendQueue = pendingMessages;
					if (_perfCounters != null) _perfCounters.SetNumberOfMessagesInSendQueue(_sendQueue.Count);
				}

				_transportHost.Reset();
				_state = ConnectionState.Disconnected;

                if (!isCipherSuiteError)
				{
					TransportHostEventHandler h = Disconnected;
					if (h != null)
					{
						h(this);
					}
				}

				if (_perfCounters != null)
				{
					_perfCounters.ReleaseInstance();
					_perfCounters = null;
				}

			    if (!_server)
			    {
			        if ((_autoReconnect && !_server) || isCipherSuiteError)
			        {
			            int delay = isCipherSuiteError ? 0 : _transportHost.ClientRetryTime;
			            _connectTimerTask = new TimerTask(delay, delay, _taskQueue, Connect);
			            _connectTimerTask.CompleteManually = true;
			        }
			    }
			}
		}


		/// <summary>
		/// An identify success goes through NegotiateConnection first when negotiate is set,
		/// otherwise straight to connected. A disconnected result is a plain disconnect. Any other
		/// result tears the connection down through RestartTransport.
		/// </summary>
		private void ReceiveIdentifyMessage(bool negotiate)
		{
			if (!_transportHost.BeginReceiveIdentify(
				asyncResult => new Task(_taskQueue, e =>
				{
					IdentifyResult result = _transportHost.EndReceiveIdentify(asyncResult);

					if (_state == ConnectionState.Stopping)
					{
						if (!_transportHost.PendingDisconnect && !_transportHost.PendingSend)
						{
							EndStop();
						}
					}
					else
					{
						switch (result)
						{
							case IdentifyResult.success:
							{
								if (negotiate)
								{
									_transportHost.NegotiateConnection(TaskQueue,
										() => OnTransportConnected(),
										() => OnTransportConnectFailed());
								}
								else
								{
									OnTransportConnected();
								}
								break;
							}

							case IdentifyResult.disconnected:
							{
								OnTransportDisconnected(false);
								break;
							}

							// We got a response, but the identify result is something else
							// In that situation, this peer, which received the Response is trying to restart.
							default:
							{
								RestartTransport(false);
								break;
							}
						}
					}
				}).Enqueue()))
			{
				OnTransportDisconnected(false);
			}
		}


		private void ReceiveCipherSuiteMessage()
		{
			if (!_transportHost.BeginReceiveCipherSuite(
				asyncResult =>
					new Task(_taskQueue,
						e =>
						{
							SecureConnectionResult result = _transportHost.EndReceiveCipherSuite(asyncResult);

							if (_state != ConnectionState.Stopping)
							{
								// Only proceedIncomplete continues, and the outcome is reported
								// through Negotiated. Any other result restarts the transport,
								// counted as a cipher-suite error only when the result is invalid,
								// which makes the retry immediate.
								if (result == SecureConnectionResult.proceedIncomplete)
								{
									_transportHost.NegotiateConnection(_taskQueue, () =>
											{
												if (Negotiated != null) Negotiated(this);
											},
										OnTransportConnectFailed);
								}
								else
								{
									RestartTransport(result == SecureConnectionResult.invalid);
								}
							}
							else
							{
								if (!_transportHost.PendingDisconnect && !_transportHost.PendingSend)
								{
									EndStop();
								}
							}
						}).Enqueue()))
			{
				OnTransportDisconnected(isCipherSuiteError: false);
			}
		}

		/// <summary>
		/// Each completion re-arms the receive while state is Connected. An InvalidDataException
		/// from the host restarts the transport, while other failures are handled as a plain
		/// disconnect.
		/// </summary>
		private void BeginReceiveData()
		{
			if (!_transportHost.BeginReceiveMessages(
				asyncResult => new Task(_taskQueue, e =>
                    {
                        Queue<IMessage> receivedMessages = null;
                        bool result = false;
                        InvalidDataException receiveError = null;

                        try
                        {
                            result = _transportHost.EndReceiveMessages(asyncResult, out receivedMessages);
                        }
                        catch (InvalidDataException idex)
                        {
                            receiveError = idex;
                        }

                        // Stopping
                        if (_state == ConnectionState.Stopping)
                        {
                            if (!_transportHost.PendingDisconnect && !_transportHost.PendingSend)
                            {
                                EndStop();
                            }
                        }
                        else if (result)
                        {
                            if (receivedMessages != null && receivedMessages.Count > 0)
                            {
                                if (Received != null)
                                {
                                    Received(receivedMessages, _transportHost.ReceivedMessageId);
                                }

                                // Flushes queued and protocol messages at once, without the
                                // batching delay.
                                SendMessages(false);
                            }

                            // Set even for an empty batch. This is the only evidence of peer
                            // activity that ReceivedMessagesMonitor checks.
                            _messagesReceived = true;
                            if (_state == ConnectionState.Connected)
                            {
                                BeginReceiveData();
                            }
                        }
                        else
                        {
                            // Error with received data
                            if (receiveError != null)
                            {
                                // Invalid data received from the peer. Restart transport.
                                RestartTransport(isCipherSuiteError: false);
                            }
                            else
                            {
                                // Network receive issue.
                                OnTransportDisconnected(isCipherSuiteError: false);
                            }
                        }
                    })
					.Enqueue())
				)
			{
				OnTransportDisconnected(isCipherSuiteError: false);
			}
		}

		/// <summary>
		/// Disconnects first and reports the disconnect from the completion. If a disconnect is
		/// already pending, that completion handles it. If BeginDisconnect refuses, the disconnect
		/// is reported at once.
		/// </summary>
		private void RestartTransport(bool isCipherSuiteError)
		{
			bool disconnect = _transportHost.PendingDisconnect;
			if (!disconnect)
			{
				disconnect = _transportHost.BeginDisconnect(
					asyncResult => new Task(_taskQueue, e =>
					{
						_transportHost.EndDisconnect(asyncResult);

						if (_state == ConnectionState.Stopping)
						{
							if (!_transportHost.PendingReceive && !_transportHost.PendingSend)
							{
								EndStop();
							}
						}
						else
						{
							OnTransportDisconnected(isCipherSuiteError);
						}
					}).Enqueue());
			}

			if (!disconnect)
			{
				OnTransportDisconnected(isCipherSuiteError);
			}
		}

		private void SendHeartBeatMessage(Task sendHeartBeatMessageTask)
		{
			// Runs every HeartBeatPeriod and bypasses batching.
			SendMessage(new HeartbeatMessage(), delayedSendAllowed: false);
		}

		/// <summary>
		/// Clears the flag on each tick, so silence is caught on the next tick. With a timeout of
		/// 10, a peer silent since just after a tick is detected 20 later, and one silent since
		/// just before a tick is detected after about 10.
		/// </summary>
		private void ReceivedMessagesMonitor(Task receivedMessagesMonitorTask)
		{
			if (_messagesReceived)
			{
				_messagesReceived = false;
			}
			else
			{
				Logger.Write("SessionTransport::ReceivedMessagesMonitor(): timeout occured prior to receiving messages from peer, restarting the transport", 0, TraceEventType.Error, "Transport");
				RestartTransport(false);
			}
		}

		private void BeginStop(Task stopTask)
		{
			// Only Idle and Stopping are rejected, so a stop is allowed from Disconnected,
			// Negotiating or Connected.
			if (_state == ConnectionState.Idle || _state == ConnectionState.Stopping)
			{
				throw new InvalidOperationException("Stop called twice.");
			}

			ConnectionState prevState = _state;

			// Queued messages are dropped rather than kept for resend, and deactivation stops the
			// heartbeats.
			_sendQueue.Clear();
			_sendQueueSize = 0;
			Deactivate();

			_pendingStopTask = stopTask;

			_state = ConnectionState.Stopping;

			// disconnect as soon as possible
			if (prevState == ConnectionState.Connected ||
				prevState == ConnectionState.Negotiating)
			{
				// If a disconnect is already pending, its completion finishes the stop.
				bool stopping = _transportHost.PendingDisconnect;
				if (!stopping)
				{
					stopping = _transportHost.BeginDisconnect(asyncResult => new Task(_taskQueue, e =>
												   {
													   _transportHost.EndDisconnect(asyncResult);
													   if (!_transportHost.PendingReceive && !_transportHost.PendingSend)
													   {
														   EndStop();
													   }
												   }).Enqueue());
				}

				// if we are not waiting on Receive/Send for a prior disconnect
				// or not waiting on a disconnect
				// don't deal with the disconnect...just reset
				if (!stopping)
				{
					if (!_transportHost.PendingReceive && !_transportHost.PendingSend)
					{
						EndStop();
					}
				}
			}
			else
			{
				if (!_server)
				{
					// A client that is not yet connected cancels the connect attempt and removes
					// the retry timer so that Connect does not run again.
					if (_transportHost.PendingConnect)
					{
						_transportHost.CancelConnect();
					}

					if (_connectTimerTask != null)
					{
						_connectTimerTask.Stop();
						_connectTimerTask.Dispose();
						_connectTimerTask = null;
					}
				}

				// While a connect is still pending, its completion in Connect calls EndStop.
				if (!_transportHost.PendingConnect && !_transportHost.PendingReceive && !_transportHost.PendingSend)
				{
					EndStop();
				}
			}
		}

		/// <summary>
		/// Completes the task returned by Stop and resets the host. State returns to Idle, so Stop
		/// may be called again later.
		/// </summary>
		private void EndStop()
		{
			_state = ConnectionState.Idle;
			_pendingStopTask.Complete();
			_transportHost.Reset();
			_pendingStopTask = null;
		}

		/// <summary>
		/// A period or timeout of zero or less disables that timer.
		/// </summary>
		private void StartHeartBeatTimerTasks()
		{
			int heartBeatPeroid = _transportHost.HeartBeatPeriod;
			int heartBeatTimeout = _transportHost.HeartBeatTimeout;

			if (heartBeatPeroid > 0)
			{
				_heartBeatTimerTask =
					new TimerTask(heartBeatPeroid, heartBeatPeroid, TaskQueue, SendHeartBeatMessage);
			}

			if (heartBeatTimeout > 0)
			{
				_heartBeatMonitorTimerTask = 
					new TimerTask(heartBeatTimeout, heartBeatTimeout, TaskQueue, ReceivedMessagesMonitor);
			}
		}

		private void StopHeartBeatTimerTasks()
		{
			if (_heartBeatTimerTask != null)
			{
				_heartBeatTimerTask.Dispose();
				_heartBeatTimerTask = null;
			}

			if (_heartBeatMonitorTimerTask != null)
			{
				_heartBeatMonitorTimerTask.Dispose();
				_heartBeatMonitorTimerTask = null;
			}
		}

		private void CheckHighWaterMark()
		{
			// Counts messages, not bytes. For example, with a high mark of 100 and a low mark of
			// 20, HighWaterMark fires when the queue reaches 100. It fires again only after the
			// queue has dropped to 20 or fewer and LowWaterMark has fired.
			if (!_highWaterMarkReached &&
				_sendQueue.Count >= _transportHost.HighWaterMark)
			{
				_highWaterMarkReached = true;

				if (HighWaterMark != null)
				{
					HighWaterMark(this);
				}
			}
		}

		private void CheckLowWaterMark()
		{
			if (_highWaterMarkReached
				&& (_sendQueue.Count <= _transportHost.LowWaterMark))
			{
				_highWaterMarkReached = false;

				if (LowWaterMark != null)
				{
					LowWaterMark(this);
				}
			}
		}

		private void Deactivate()
		{
			if (_active)
			{
				_active = false;
				StopHeartBeatTimerTasks();
			}
		}

		private DelayedEnqueueManager _delayedEnqueueManager;
		private TimerTask _connectTimerTask;
		private TransportHost _transportHost;
		private Queue<IMessage> _sendQueue;
		/// <summary>
		/// Bytes of the messages in _sendQueue, sized under the host's current message version.
		/// </summary>
		private int _sendQueueSize;
		private bool _server;
		private ConnectionState _state;
		private ITaskQueue _taskQueue;
		private bool _active;
		private uint _sentMessageId;
		private TimerTask _heartBeatTimerTask;
		private TimerTask _heartBeatMonitorTimerTask;
		private bool _messagesReceived;
        private Task _pendingStopTask;
		private bool _firstConnectAttemptPending;
        /// <summary>
        /// Set while a delayed send task is scheduled and cleared when that task runs.
        /// </summary>
        private bool _hasPendingScheduledSendMessage;

		private SessionTransportCounters _perfCounters;
		private bool _highWaterMarkReached;
	    private readonly bool _autoReconnect;
    }
}
