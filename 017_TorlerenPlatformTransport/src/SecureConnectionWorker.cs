/*
 * Wraps a connected stream and, run as a queued iterative task, either checks the peer over a
 * throwaway local named pipe or runs a TLS handshake followed by a 4-byte confirmation exchange.
 * SecureConnection builds the IterativeTask. SecureConnectionTasks yields sub-tasks for
 * authenticate, send, receive and pipe connect, each of which completes manually from a callback
 * re-enqueued on the shared task queue. SetSecureConnectionState then records the outcome in
 * SecureStream, SecurityDescription and ConnectionEstablished. The client's certificate callback
 * stores its verdict in a field that the later send step reads, so the handshake must finish
 * before the confirmation is chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Security;
using System.Security.AccessControl;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using PCS.Security.ResourceProtection;

namespace Torleren.Platform.Transport
{
	#region[SecureConnectionWorker]

	///<Summary>
	/// Negotiates secure and unsecure streams, including certificate validation using My local-machine certificate store
	/// when remote common name "localhost", and the specified secureStreamConfiguration information where defined
	///</Summary>
	internal sealed class SecureConnectionWorker<TStream> where TStream : Stream
	{
		#region[Private Substructures]
		#endregion

		#region[Private Fields]
		/// <summary>
		/// Queue on which every sub-task and every I/O completion continuation runs.
		/// </summary>
		private readonly ITaskQueue _taskQueue;
		/// <summary>
		/// Picks the side of each exchange: the server authenticates with its own certificate and
		/// connects to the peer's pipe; the client validates the certificate and hosts the pipe.
		/// </summary>
		private readonly bool _isServer;
		/// <summary>
		/// Target host name for the client handshake; compared case-insensitively with "localhost"
		/// to require a certificate from the local machine store.
		/// </summary>
		private readonly string _remoteCommonName;
		private readonly string _remoteAddress;
		/// <summary>
		/// Appears only in log and diagnostic text.
		/// </summary>
		private readonly string _identity;
		/// <summary>
		/// Supplies the certificate, revocation flag and security mode. The state and certificate
		/// logic check it for null; the handshake methods read its members directly.
		/// </summary>
		private readonly ISecureStreamConfiguration _secureStreamConfiguration;
		private readonly ISecurityDescriptionProvider _securityDescriptionProvider;
		private readonly ISecureConnectionWorkerDiagnosticService _diagnostics;
		/// <summary>
		/// Together with _secureResourceName, chooses the pipe ACL in
		/// InitiateServerSecurityRequestTasks; the name must be non-empty on that path.
		/// </summary>
		private readonly ISecurityModel _securityModel;
		private readonly string _secureResourceName;

		/// <summary>
		/// Verdict of the client's certificate callback during the TLS handshake, read after the
		/// handshake to pick the good or bad confirmation bytes.
		/// </summary>
		private bool _certificateCheckSucceeded;
		#endregion

		#region[Constructors]

		public SecureConnectionWorker(ITaskQueue taskQueue, TStream insecureStream, string identity, bool isServer, string remoteCommonName, string remoteAddress, string secureResourceName, ISecureStreamConfiguration secureStreamConfiguration, ISecurityDescriptionProvider securityDescriptionProvider, ISecureConnectionWorkerDiagnosticService diagnostics, ISecurityModel securityModel)
		{
			// ReceiveBytes reads ConnectionGoodBytes.Length bytes whichever message the peer sent,
			// so both messages must have the same length for one read to consume exactly one
			// message.
			if (ConnectionGoodBytes.Length != ConnectionBadBytes.Length)
			{
				throw new InvalidOperationException("Check of size failed (connectionGoodText.Length != connectionBadText.Length)");
			}

			_taskQueue = taskQueue;
			InsecureStream = insecureStream;
			_identity = identity;
			_isServer = isServer;
			_remoteCommonName = remoteCommonName;
			_remoteAddress = remoteAddress;
			_secureResourceName = secureResourceName;
			_secureStreamConfiguration = secureStreamConfiguration;
			_securityDescriptionProvider = securityDescriptionProvider;
			_diagnostics = diagnostics;
			_securityModel = securityModel;
			ConnectionEstablished = false;
		}
		#endregion

		#region[Properties]

		/// <summary>
		/// Stays open when SecureStream is closed, because the SslStream is created with
		/// leaveInnerStreamOpen set; only CleanupStreams closes it.
		/// </summary>
		public TStream InsecureStream
		{
			get;
			private set;
		}

		/// <summary>
		/// Set as soon as the SslStream is created, before the handshake; reset to null on fallback
		/// to the insecure stream or on cleanup.
		/// </summary>
		public SslStream SecureStream
		{
			get;
			private set;
		}

		/// <summary>
		/// "Local ACL" on the pipe path, otherwise text built by the description provider from the
		/// authenticated SslStream; left unset on failure.
		/// </summary>
		public string SecurityDescription
		{
			get;
			private set;
		}

		/// <summary>
		/// True after success, and also after a completed but unconfirmed TLS exchange when the
		/// security mode allows unsecured traffic; false on the other failures.
		/// </summary>
		public bool ConnectionEstablished
		{
			get;
			private set;
		}
		#endregion

		#region[Methods]
		/// <summary>
		/// Reference identity, not value equality: separate instances with identical settings
		/// compare unequal.
		/// </summary>
		public bool IsSameConfiguration(ISecureStreamConfiguration secureStreamConfiguration)
		{
			return ReferenceEquals(_secureStreamConfiguration, secureStreamConfiguration);
		}

		/// <summary>
		/// Returns a task without running anything; the steps in SecureConnectionTasks run when the
		/// queue drives the IterativeTask. useLocalACL selects the named pipe check instead of TLS.
		/// </summary>
		public ITask SecureConnection(bool useLocalACL)
		{
			return new IterativeTask(_taskQueue, t => SecureConnectionTasks(t, useLocalACL));
		}

		/// <summary>
		/// Each yielded task completes before the enumerator resumes, so reads, writes and
		/// handshakes run strictly in sequence. The local ACL path ends early on failure without
		/// calling SetSecureConnectionState, so ConnectionEstablished stays false there; the TLS
		/// path always reports its outcome.
		/// </summary>
		private IEnumerator<ITask> SecureConnectionTasks(ITask parentTask, bool useLocalACL)
		{
			bool authenticationSucceeded = false;
			bool hasException = false;

			// Static fields are per closed generic type, so the switch is set once for each
			// TStream, by whichever instance gets here first.
			if (Interlocked.CompareExchange(ref _enabledSchUseStrongCrypto, 1, 0) == 0)
			{
				AppContext.SetSwitch("Switch.System.Net.DontEnableSchUseStrongCrypto", false);
			}
			if (useLocalACL)
			{
				#region[Establish Pipe Identity]

				if (_isServer)
				{
					var acceptServerSecurityRequestTask = AcceptServerSecurityRequest(InsecureStream);
					yield return acceptServerSecurityRequestTask;

					// Prop1 of the iterative task holds the pipe check result.
					authenticationSucceeded = acceptServerSecurityRequestTask.Prop1;
				}
				else
				{
					var initiateServerSecurityRequestTask = InitiateServerSecurityRequest(InsecureStream);
					yield return initiateServerSecurityRequestTask;

					authenticationSucceeded = initiateServerSecurityRequestTask.Prop1;
				}

				if (!authenticationSucceeded)
				{
					_diagnostics.ConnectionAccessDenied(_remoteAddress, "Failed to verify identity of pipe server");
					yield break;
				}

				#endregion
			}
			else
			{
				#region[Encrypt the stream]
				byte[] localSecureConnectionMessage;
				byte[] remoteSecureConnectionMessage;
				if (_isServer)
				{
					// Provide the server certificate
					var secureStream = new SslStream(InsecureStream, true);
					// Published before authentication so SetSecureConnectionState and
					// CleanupStreams can dispose it after any later failure.
					SecureStream = secureStream;
					var authenticateAsServerTask = AuthenticateAsServer(secureStream);
					yield return authenticateAsServerTask;

					if (authenticateAsServerTask.Exception != null)
					{
						this.SetSecureConnectionState(false, false, true);

						yield break;
					}

					// The server waits for the client's verdict first, then always answers with
					// the good bytes; whether the link counts as secured is decided once both
					// messages are known.
					var remoteSecureConnectionMessageTask = ReceiveBytes(secureStream, ConnectionGoodBytes.Length);
					yield return remoteSecureConnectionMessageTask;

					if (remoteSecureConnectionMessageTask.Exception != null)
					{
						this.SetSecureConnectionState(false, false, true);

						yield break;
					}

					remoteSecureConnectionMessage = remoteSecureConnectionMessageTask.Prop1;

					localSecureConnectionMessage = ConnectionGoodBytes;
					var sendBytesTask = SendBytes(secureStream, ConnectionGoodBytes);
					yield return sendBytesTask;

					// A failed send is recorded rather than ending early, so
					// SetSecureConnectionState sees hasException true.
					hasException = sendBytesTask.Exception != null;
				}
				else
				{
					// IsValidCertificateCheck always lets the handshake proceed and records its
					// real verdict in _certificateCheckSucceeded.
					var secureStream = new SslStream(InsecureStream, true, this.IsValidCertificateCheck);
					SecureStream = secureStream;
					var authenticateAsClientTask = AuthenticateAsClient(secureStream);
					yield return authenticateAsClientTask;

					if (authenticateAsClientTask.Exception != null)
					{
						this.SetSecureConnectionState(false, false, true);

						yield break;
					}

					// Handshake step 2: client sends confirmation
					localSecureConnectionMessage = _certificateCheckSucceeded ? ConnectionGoodBytes : ConnectionBadBytes;

					// Sends the good bytes when the certificate passed, otherwise the bad bytes,
					// so the server learns of a rejected certificate over the encrypted channel.
					var sendBytesTask = SendBytes(secureStream, localSecureConnectionMessage);
					yield return sendBytesTask;

					if (sendBytesTask.Exception != null)
					{
						this.SetSecureConnectionState(false, false, true);

						yield break;
					}

					var remoteSecureConnectionMessageTask = ReceiveBytes(secureStream, ConnectionGoodBytes.Length);
					yield return remoteSecureConnectionMessageTask;

					// Prop1 holds the buffer even when the read failed, so hasException guards its
					// use.
					remoteSecureConnectionMessage = remoteSecureConnectionMessageTask.Prop1;
					hasException = remoteSecureConnectionMessageTask.Exception != null;
				}

				// Success needs both messages to equal the good bytes. Example: the client rejects
				// the certificate and sends "DROP"; its local message fails the test, and the
				// server's remote message does too, so both sides end with authenticationSucceeded
				// false and no exception.
				if (!hasException && SecureStream != null)
				{
					// handshake is successful when both sides confirmed
					authenticationSucceeded = localSecureConnectionMessage?.SequenceEqual(ConnectionGoodBytes) == true && remoteSecureConnectionMessage?.SequenceEqual(ConnectionGoodBytes) == true;
				}

				#endregion
			}
			this.SetSecureConnectionState(useLocalACL, authenticationSucceeded, hasException);
		}

		/// <summary>
		/// Failure outcomes are checked in this order: SecureOnly mode is critical and never
		/// established; otherwise a clean but unconfirmed exchange drops the SslStream and
		/// continues on the insecure stream as a warning; otherwise an I/O or authentication error
		/// is critical. A null configuration counts as not SecureOnly.
		/// </summary>
		private void SetSecureConnectionState(bool useLocalACL, bool authenticationSucceeded, bool hasException)
		{
			if (authenticationSucceeded)
			{
				SecurityDescription = useLocalACL ? "Local ACL" : _securityDescriptionProvider.CreateSecurityDescription(SecureStream);

				if (Logger.ShouldLog(0, System.Diagnostics.TraceEventType.Information, "Transport"))
					Logger.Write($"SecureConnectionWorker<{typeof(TStream).Name}>::SecureConnection() {_identity} Secure connection established {SecurityDescription}", 0, System.Diagnostics.TraceEventType.Information, "Transport");

				ConnectionEstablished = true;
			}
			else
			{
				string reason = null;

				AlertLevel alert;
				System.Diagnostics.TraceEventType traceEventType;
				if (_secureStreamConfiguration?.SecurityMode == SecurityMode.SecureOnly)
				{
					alert = AlertLevel.Critical;
					traceEventType = System.Diagnostics.TraceEventType.Error;

					reason = "Failed to secure connection and unsecured connection is NOT permitted";
				}
				else if (!hasException)
				{
					alert = AlertLevel.Warning;
					traceEventType = System.Diagnostics.TraceEventType.Warning;

					reason = "Failed to secure connection but unsecured connection is permitted";

					// clean secure stream up
					if (SecureStream != null)
					{
						// Closing the SslStream leaves InsecureStream open, and the fallback then
						// uses it.
						SecureStream.Close();
						SecureStream.Dispose();
						SecureStream = null;
					}

					ConnectionEstablished = true;
				}
				else
				{
					alert = AlertLevel.Critical;
					traceEventType = System.Diagnostics.TraceEventType.Error;

					reason = "Connection error occurred";
				}

				_diagnostics.TlsExchangeFailed($"SecureConnectionWorker<{typeof(TStream).Name}>::SecureConnection() {_identity}", reason, alert, traceEventType);
			}
		}

		/// <summary>
		/// Runs as a queued task and closes the SslStream before the stream it wraps. Each
		/// reference is nulled, so a repeated call does nothing further.
		/// </summary>
		internal ITask CleanupStreams()
		{
			return new Task(_taskQueue, (t) =>
			{

				if (SecureStream != null)
				{
					SecureStream.Close();
					SecureStream.Dispose();
					SecureStream = null;
				}

				if (InsecureStream != null)
				{
					InsecureStream.Close();
					InsecureStream.Dispose();
					InsecureStream = null;
				}
			});
		}

		/// <summary>
		/// Always returns true, so the handshake never fails here on certificate grounds; the
		/// verdict goes to _certificateCheckSucceeded and reaches the server as the confirmation
		/// message. Policy errors fail the check. Without them, a "localhost" target also needs a
		/// match in the local store, and the configuration must exist and approve the certificate.
		/// </summary>
		private bool IsValidCertificateCheck(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			string reason = $"SecureConnectionWorker<{typeof(TStream).Name}>::IsValidCertificateCheck() {_identity}";

			this._certificateCheckSucceeded = true;

			using (var cert = new X509Certificate2(certificate))
			{
				if (sslPolicyErrors != SslPolicyErrors.None)
				{
					var sb = sslPolicyErrors.ToString();

					if (sslPolicyErrors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch))
					{
						// Formats each Subject Alternative Name extension as multi-line text and
						// keeps each non-blank line as one entry.
						var extensions = cert.Extensions.OfType<X509Extension>()
							.Where(x => String.Compare(x.Oid.FriendlyName, "Subject Alternative Name", StringComparison.OrdinalIgnoreCase) == 0)
							.SelectMany(x => new AsnEncodedData(x.Oid, x.RawData).Format(true).Split(new char[] { '\r', '\n' }).Where(y => !String.IsNullOrWhiteSpace(y)))
							.ToArray();
						// Joins the entries as "a, b and c"; one entry gives just "a", none gives
						// an empty string.
						sb = $"{sb} The client is expecting to connect to DNS Name={_remoteCommonName} and the server certificate reports {(extensions.Length > 1 ? $"{string.Join(", ", extensions.Take(extensions.Length - 1))} and {extensions[extensions.Length - 1]}" : String.Join(", ", extensions))}";
					}

					_diagnostics.PolicyCheckFailed(reason, sb);

					this._certificateCheckSucceeded = false;
				}
				else
				{
					if (String.Compare(_remoteCommonName, "localhost", StringComparison.OrdinalIgnoreCase) == 0)
					{
						// is the certificate valid in the local machine's certificate store?
						var thumbprint = cert.Thumbprint;

						// Compares by thumbprint, ignoring case, only with store certificates that
						// hold a private key; fails when none match.
						if (FindCertificates(StoreName.My, StoreLocation.LocalMachine).Where(x => x.HasPrivateKey).All(x => String.Compare(x.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase) != 0))
						{
							_diagnostics.PolicyCheckFailed(reason, $"{reason} DNS Name is set to 'localhost', but the certificate is not a local certificate");

							this._certificateCheckSucceeded = false;
						}
					}

					// Combines the localhost verdict with the configuration check;
					// short-circuiting skips IsValidCertificate once the flag is false or the
					// configuration is null.
					this._certificateCheckSucceeded = this._certificateCheckSucceeded && _secureStreamConfiguration != null && _secureStreamConfiguration.IsValidCertificate(sender, certificate, chain, sslPolicyErrors);

				}
				return true;
			}
		}

		/// <summary>
		/// Wraps the Begin/End handshake. CompleteManually keeps the task open after the outer
		/// delegate returns, and the callback enqueues a new Task so EndAuthenticateAsServer and
		/// Complete run on the task queue. Only authentication and socket exceptions are caught and
		/// stored on the task.
		/// </summary>
		private Task AuthenticateAsServer(SslStream secureStream)
		{
			var task = new Task(_taskQueue, t =>
			{
				try
				{
					// No client certificate is required, and only TLS 1.2 and 1.3 are offered.
					secureStream.BeginAuthenticateAsServer(_secureStreamConfiguration.ServerCertificate, false, SslProtocols.Tls12 | SslProtocols.Tls13, _secureStreamConfiguration.CheckCertificateRevocation, asyncResult =>
					{
						new Task(_taskQueue, et =>
						{
							try
							{
								secureStream.EndAuthenticateAsServer(asyncResult);
							}
							catch (Exception ex) when (ex.IsAuthenticationException() || ex.IsSocketException())
							{
								_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);

								t.Exception = ex;
							}
							finally
							{
								t.Complete();
							}
						}).Enqueue();

					}, null);
				}
				catch (Exception ex) when (ex.IsAuthenticationException() || ex.IsSocketException())
				{
					_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);

					t.Exception = ex;
					return;
				}
			});
			task.CompleteManually = true;
			return task;
		}

		/// <summary>
		/// Same pattern as AuthenticateAsServer, authenticating against _remoteCommonName with an
		/// empty client certificate collection.
		/// </summary>
		private ITask AuthenticateAsClient(SslStream secureStream)
		{
			var task = new Task(this._taskQueue, (t) =>
			{
				try
				{
					secureStream.BeginAuthenticateAsClient(_remoteCommonName, new X509Certificate2Collection(), SslProtocols.Tls12 | SslProtocols.Tls13, _secureStreamConfiguration.CheckCertificateRevocation, attr =>
					{
						new Task(this._taskQueue, (et) =>
						{
							try
							{
								secureStream.EndAuthenticateAsClient(attr);
							}
							catch (Exception ex) when (ex.IsAuthenticationException() || ex.IsSocketException())
							{
								_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);

								t.Exception = ex;
							}
							finally
							{
								t.Complete();
							}
						}).Enqueue();
					}, null);
				}
				catch (Exception ex) when (ex.IsAuthenticationException() || ex.IsSocketException())
				{
					_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);

					t.Exception = ex;
					return;
				}
			});

			task.CompleteManually = true;
			return task;
		}

		/// <summary>
		/// Writes the whole buffer in one BeginWrite; socket and pipe errors are reported as access
		/// denied and stored on the task, which completes from the write callback.
		/// </summary>
		private ITask SendBytes(Stream stream, byte[] bytesToSend)
		{
			var task = new Task(_taskQueue, attr =>
			{
				try
				{
					stream.BeginWrite(bytesToSend, 0, bytesToSend.Length, asyncResult =>
					{
						new Task(_taskQueue, ew =>
						{
							try
							{
								stream.EndWrite(asyncResult);
							}
							catch (Exception ex) when (ex.IsSocketException() || ex.IsPipeException())
							{
								_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);
								attr.Exception = ex;
							}
							finally
							{
								attr.Complete();
							}
						}).Enqueue();
					}, null);
				}
				catch (Exception ex) when (ex.IsSocketException() || ex.IsPipeException())
				{
					_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);

					attr.Exception = ex;
					return;
				}
			});
			task.CompleteManually = true;
			return task;
		}

		/// <summary>
		/// Keeps issuing reads until exactly bytesToReceive bytes arrive. With 4 bytes: a first
		/// read of 3 sets offset to 3 and requests 1 more; a read of 1 reaches 4 and completes. A
		/// zero-byte read means the peer closed early and sets an EndOfStreamException.
		/// </summary>
		private ITask<byte[]> ReceiveBytes(Stream stream, int bytesToReceive)
		{
			var task = new Task<byte[]>(_taskQueue, t =>
			{
				try
				{
					var buf = new byte[bytesToReceive];
					int offset = 0;
					AsyncCallback readCallback = null;
					readCallback = asyncResult =>
					{
						new Task(_taskQueue, er =>
						{
							// done becomes false only when another read is queued, so Complete is
							// called once, by the final callback.
							bool done = true;
							try
							{
								int read = stream.EndRead(asyncResult);
								if (read == 0)
								{
									t.Exception = new EndOfStreamException("Stream closed before the expected bytes were received");
								}
								else
								{
									offset += read;
									if (offset < bytesToReceive)
									{
										stream.BeginRead(buf, offset, bytesToReceive - offset, readCallback, null);
										done = false;
									}
								}
							}
							catch (Exception ex) when (ex.IsSocketException() || ex.IsPipeException())
							{
								_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);
								t.Exception = ex;
							}
							finally
							{
								if (done) t.Complete();
							}
						}).Enqueue();
					};
					stream.BeginRead(buf, 0, bytesToReceive, readCallback, null);
					// The buffer is handed out at once and filled in place by the pending reads;
					// it is whole only after the task completes.
					t.Prop1 = buf;
				}
				catch (Exception ex) when (ex.IsSocketException() || ex.IsPipeException())
				{
					_diagnostics.ConnectionAccessDenied(_remoteAddress, ex.Message);

					t.Exception = ex;
					return;
				}
			});
			task.CompleteManually = true;
			return task;
		}

		/// <summary>
		/// Waits for a peer to open the pipe, with a timer that cancels the task after
		/// SecurityTimeout milliseconds. The result is true only if the pipe is connected and the
		/// timer has not cancelled first.
		/// </summary>
		private ITask<bool> Connect(NamedPipeServerStream pipe)
		{
			var task = new Task<bool>(false, _taskQueue, t =>
			{
				var cancelTask = new TimerTask(_taskQueue, ct => t.Cancel());
				cancelTask.Change(SecurityTimeout, System.Threading.Timeout.Infinite);

				try
				{
					pipe.BeginWaitForConnection(beginAsyncCallback =>
					{
						new Task(_taskQueue, (et) =>
						{
							try
							{
								pipe.EndWaitForConnection(beginAsyncCallback);
							}
							catch (Exception ex) when (ex is ObjectDisposedException || ex is IOException)
							{
								// On IOException the pipe is disconnected; either exception leaves
								// the result to the IsConnected check below.
								if (ex is IOException) pipe.Disconnect();
							}
							finally
							{
								cancelTask.Stop();
								cancelTask.Dispose();

								t.Prop1 = pipe.IsConnected && !t.IsCanceled;
								t.Complete();
							}
						}).Enqueue();
					}, null);
				}
				catch (Exception ex) when (ex is ObjectDisposedException || ex is IOException)
				{
					cancelTask.Stop();
					cancelTask.Dispose();

					t.Exception = ex;
					return;
				}
			});
			task.CompleteManually = true;
			return task;
		}
		#endregion

		#region[Private Methods]
		private ITask<bool> InitiateServerSecurityRequest(TStream clientStream)
		{
			return new IterativeTask<bool>(_taskQueue, t => InitiateServerSecurityRequestTasks(t, clientStream));
		}

		/// <summary>
		/// Client side of the pipe check: hosts a pipe named by a fresh GUID, sends the GUID's 16
		/// bytes over the main stream, waits for the peer to connect to that pipe, then reads 16
		/// bytes from it. Prop1 is true when that read finishes without an exception.
		/// </summary>
		private IEnumerator<ITask> InitiateServerSecurityRequestTasks(ITask<bool> parentTask, TStream clientStream)
		{
			if (String.IsNullOrEmpty(_secureResourceName))
				throw new InvalidOperationException("Empty resource name for client side transport");

			PipeSecurity clientSecurity = null;
			// A NamedPipe resource in the security model whose name matches, ignoring case,
			// supplies the ACL; otherwise a default is built, except on Unix, where clientSecurity
			// stays null.
			if (_securityModel?.Resources.Any(r => r.Type == SecureResourceType.NamedPipe && String.Equals(r.Name, _secureResourceName, StringComparison.CurrentCultureIgnoreCase)) == true)
			{
				clientSecurity = (PipeSecurity)_securityModel.GetSecurityForResource(_secureResourceName);
			}
			else if (Environment.OSVersion.Platform != PlatformID.Unix) // pipes on Unix have no ACL
			{
				clientSecurity = new PipeSecurity();

				// The current user may read, write, create further instances and synchronize;
				// LocalSystem and Administrators get full control.
				clientSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.Synchronize, AccessControlType.Allow)); // current user

				var LocalSystemIdentifier = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
				clientSecurity.AddAccessRule(new PipeAccessRule(LocalSystemIdentifier, PipeAccessRights.FullControl, AccessControlType.Allow));

				var ClientAdministratorsGroup = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
				clientSecurity.AddAccessRule(new PipeAccessRule(ClientAdministratorsGroup, PipeAccessRights.FullControl, AccessControlType.Allow));
			}

			// Deny access over the network
			var ClientNetworkIdentifier = new SecurityIdentifier(WellKnownSidType.NetworkSid, null);
			// Added to whichever ACL was chosen, including one from the security model; skipped
			// when there is no ACL.
			clientSecurity?.AddAccessRule(new PipeAccessRule(ClientNetworkIdentifier, PipeAccessRights.FullControl, AccessControlType.Deny));

			// create a new security channel
			var localPipeServer = Guid.NewGuid();
			var localPipeServerBytes = localPipeServer.ToByteArray();
			using (var securityChecker = NamedPipeServerStreamConstructors.New(localPipeServer.ToString(), PipeDirection.InOut, 254, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, clientSecurity, HandleInheritability.None, 0))
			{
				var sendBytesTask = this.SendBytes(clientStream, localPipeServerBytes);
				yield return sendBytesTask;

				if (sendBytesTask.Exception != null)
				{
					parentTask.Prop1 = false;
					yield break;
				}

				var connectTask = Connect(securityChecker);
				yield return connectTask;

				if (!connectTask.Prop1)
				{
					parentTask.Prop1 = false;
					yield break;

				}

				// 16 is the GUID byte length, matching what the peer writes back.
				var bufTask = ReceiveBytes(securityChecker, 16);
				yield return bufTask;

				securityChecker.Close();

				parentTask.Prop1 = bufTask.Exception == null;
			}
		}

		private ITask<bool> AcceptServerSecurityRequest(TStream serverStream)
		{
			return new IterativeTask<bool>(_taskQueue, t => AcceptServerSecurityRequestTasks(t, serverStream));
		}

		/// <summary>
		/// Server side of the pipe check: reads the 16-byte GUID, connects as a pipe client on the
		/// local machine and writes the same bytes back. Prop1 is false on a read error or connect
		/// timeout.
		/// </summary>
		private IEnumerator<ITask> AcceptServerSecurityRequestTasks(ITask<bool> parentTask, TStream serverStream)
		{
			var bufTask = ReceiveBytes(serverStream, 16);
			yield return bufTask;

			if (bufTask.Exception != null)
			{
				parentTask.Prop1 = false;
				yield break;
			}

			var localPipeServerBytes = bufTask.Prop1;
			var localPipeServer = new Guid(localPipeServerBytes).ToString();

			// use this new security channel
			using (var securityChecker = new NamedPipeClientStream(".", localPipeServer, PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Anonymous))
			{
				// A yield cannot sit inside a try that has a catch, so the timeout is recorded in
				// a flag and handled after the try.
				bool timedout = false;
				try
				{
					// Synchronous connect, blocking the current queue thread for up to
					// SecurityTimeout milliseconds.
					securityChecker.Connect(SecurityTimeout);
				}
				catch (TimeoutException)
				{
					timedout = true;
				}

				if (timedout)
				{
					parentTask.Prop1 = false;
					yield break;
				}

				var sendBytesTask = SendBytes(securityChecker, localPipeServerBytes);
				yield return sendBytesTask;

				securityChecker.Close();

				parentTask.Prop1 = sendBytesTask.Exception == null;
			}
		}

		#region[Private Static Methods]
		/// <summary>
		/// Copies the store's certificates into a list and closes the store before returning;
		/// OpenExistingOnly makes the open fail rather than create a missing store.
		/// </summary>
		private static IEnumerable<X509Certificate2> FindCertificates(StoreName storeName, StoreLocation storeLocation)
		{
			List<X509Certificate2> foundCertCollection = new List<X509Certificate2>();

			using (X509Store store = new X509Store(storeName, storeLocation))
			{
				store.Open(OpenFlags.OpenExistingOnly);

				try
				{
					foundCertCollection.AddRange((from X509Certificate2 x in store.Certificates select x).ToList());
				}
				finally
				{
					store.Close();
				}
			}
			return foundCertCollection;
		}
		#endregion

		#region[Private Static Fields]
		/// <summary>
		/// Milliseconds, used for the pipe connect wait and the cancel timer.
		/// </summary>
		private const int SecurityTimeout = 1000;
		/// <summary>
		/// Both messages are 4 ASCII bytes; the constructor checks that their lengths match.
		/// </summary>
		private static readonly byte[] ConnectionGoodBytes = Encoding.ASCII.GetBytes("GOOD");
		private static readonly byte[] ConnectionBadBytes = Encoding.ASCII.GetBytes("DROP");
		/// <summary>
		/// 0 until the crypto switch is set, then 1; changed only through
		/// Interlocked.CompareExchange.
		/// </summary>
		private static int _enabledSchUseStrongCrypto = 0;
		#endregion

		#endregion
	}

	#endregion
}
