/*
 * Frames batches of IMessage objects onto a stream and runs a send-and-acknowledge protocol over
 * it. Callers queue messages with BeginSerialize. A thread-pool work item drains the send queue
 * and the acknowledgement queue in batches and writes each batch as a fixed-length header followed
 * by an optionally gzip-compressed body. Every non-ack batch is kept in a pending table until the
 * peer's ack arrives, and SerializedEventHandler then fires for its messages. BeginDeserialize
 * keeps one asynchronous read outstanding; an arriving ack clears pending entries, while arriving
 * data is queued for acknowledgement and raised on DeserializedEventHandler only after that ack is
 * written. Serialize and Deserialize are synchronous one-message paths that bypass the queues and
 * acks.
 */
namespace Torleren.Platform.Net.Message
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Threading;

    using Torleren.Platform.Instrumentation;
    using Torleren.Platform.Net.Session;
    using Torleren.Platform.Logging;

    // This class is not thread safe, but is safe in use
    public class AsyncFormatter : IFormatter, IDisposable
    {
        /// <summary>
        /// Running byte totals, headers included; _bytesWritten is also compared before and after
        /// each write to log every 1 MiB crossed.
        /// </summary>
        int _bytesWritten;
        int _bytesRead;
        /// <summary>
        /// True while a serializer work item is queued or running; the enqueue paths and the
        /// worker's empty-queue exit change it under the _sendQueue lock.
        /// </summary>
        bool _isSerializing;
        bool _isDeserializing;
        /// <summary>
        /// Numbers every header built here, by Serialize and by each serializer pass, and becomes
        /// the MessageId that the peer's ack refers back to.
        /// </summary>
        int _sendSequence;

        /// <summary>
        /// Stream the serializer writes to and the async reader reads from; BeginDeserialize and
        /// WriteMessage both replace it with the stream they are given.
        /// </summary>
        Stream _stream;

        /// <summary>
        /// Data batches written but not yet acknowledged, keyed by header MessageId. Guarded by its
        /// own lock and emptied by ack arrival, write failure or cancellation.
        /// </summary>
        Dictionary<int, MessageHeader> _pendingQueue = new Dictionary<int, MessageHeader>();
        /// <summary>
        /// Headers of received data batches waiting to be echoed back as an ack batch. It is
        /// guarded by the _sendQueue lock and, unlike the send queue, has no size cap.
        /// </summary>
        Queue<MessageHeader> _ackQueue = new Queue<MessageHeader>();

        /// <summary>
        /// Outbound application messages; its lock also guards _ackQueue and the IsSerializing
        /// transitions in the enqueue paths and the worker's batch choice.
        /// </summary>
        Queue<IMessage> _sendQueue = new Queue<IMessage>();

        // Encoder/Decoder
        RawFormatter _baseFormatter = new RawFormatter();

        // Buffer for sending
        MemoryStream _writeDataStream = new MemoryStream(_sendBufferSize);

        /// <summary>
        /// The stream's ReadTimeout saved by BeginDeserialize before it switches to an infinite
        /// wait, and restored by OnDeserialized once a header starts arriving.
        /// </summary>
        static int _recvTimeout;

        /// <summary>
        /// Limits read once from Settings: serializer passes per work item, send queue cap,
        /// messages per batch, buffer sizes, and whether outgoing bodies are gzip-compressed.
        /// </summary>
        static int _maxDequeueCount = Settings.Default.MaxDequeueCount;
        static int _maxSendQueue = Settings.Default.MaxSendQueue;
        static int _maxMessagesPerSend = Settings.Default.MaxMessagesPerSend;
        static int _sendBufferSize = Settings.Default.SendBufferSize;
        static int _recvBufferSize = Settings.Default.RecvBufferSize;
        static bool _useCompression = Settings.Default.UseCompression;

        StreamingContext _streamingcontext;

        SerializationBinder _binder;

        /// <summary>
        /// Assigned in each constructor, named after the session or, without one, after ToString.
        /// </summary>
        static NetPerfCounter _perfCounter;

        /// <summary>
        /// Session used as trace context and counter name; Dispose cancels outstanding messages
        /// only while it is non-null, then clears it.
        /// </summary>
        ISession _owner;

        /// <summary>
        /// Without a session the counter instance is named from ToString, which includes the
        /// constructing thread's id.
        /// </summary>
        public AsyncFormatter(Stream stream)
            : this(stream, null)
        {
        }

        public AsyncFormatter(Stream stream, ISession session)
        {
            _stream = stream;

            // The assignment to _owner sits inside the conditional, so _owner stays null when no
            // session is passed.
            var instanceName = session == null ? this.ToString() : (_owner = session).Name;
            _perfCounter = NetPerfCounter.CreateInstance(instanceName);
        }

        public bool IsSerializing
        {
            get { return _isSerializing; }
            private set { _isSerializing = value; }
        }

        public bool IsDeserializing
        {
            get { return _isDeserializing; }
            private set { _isDeserializing = value; }
        }

        /// <summary>
        /// Queues msg for the background serializer and returns true if it was accepted. It returns
        /// false without queuing when msg is null, when the send queue already holds _maxSendQueue
        /// messages, or when no work item could be started. Success or failure of the actual send
        /// is reported later on SerializedEventHandler, on ack arrival, write failure or
        /// cancellation.
        /// </summary>
        public bool BeginSerialize(IMessage msg)
        {
            if (msg != null && _sendQueue != null)
            {
                lock (_sendQueue)
                {
                    // For example, with a cap of 100 and 100 messages queued, Count < 100 is
                    // false, so the message is refused and false is returned.
                    if (_sendQueue.Count < _maxSendQueue)
                    {
                        // Grab the queue lock here, to prevent the serialize thread from exiting
                        if (!IsSerializing)
                        {
                            // Kick off the thread
                            IsSerializing = StartSerializeThread();
                        }

                        // The message is queued only when a worker is running or has just been
                        // started.
                        if (IsSerializing)
                        {
                            _sendQueue.Enqueue(msg);
                        }

                        if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
                        {
                            Logger.Trace(TraceEventType.Stop, Category.NetStream, "BeginSerialize", _owner, msg);
                        }

                        return IsSerializing;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Synchronous IFormatter path: writes one message as its own batch straight to the given
        /// stream. No pending entry is made, so no ack is awaited and SerializedEventHandler does
        /// not fire for it. graph is cast with as, so any non-IMessage graph reaches MessageBuffer
        /// as null. It shares _writeDataStream with the background serializer.
        /// </summary>
        public void Serialize(Stream stream, object graph)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "Serialize",
                    _owner,
                    graph);
            }

            // Use new to make sure there is no confusion around the messageheaders
            //
            // Create the headers and stream the buffers
            MessageHeader headers = new MessageHeader(Interlocked.Increment(ref _sendSequence));

            // Make a buffer array of the message
            MessageBuffer messageArray = new MessageBuffer(graph as IMessage);

            // Assign to header
            headers.Message = messageArray;

            // The header is built with the next sequence number and its body is the one-message
            // buffer.
            WriteMessage(stream, headers);

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "Serialize",
                    _owner,
                    graph);
            }
        }

        /// <summary>
        /// Starts one asynchronous read of a full header length and returns null at once. Decoded
        /// messages and errors arrive later through DeserializedEventHandler via OnDeserialized,
        /// which calls back here after each batch, so one read stays outstanding until an error
        /// ends the chain.
        /// </summary>
        public object BeginDeserialize(Stream stream)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "BeginDeserialize",
                    _owner,
                    IsDeserializing);
            }

            SessionException ex = null;

            try
            {
                // The header buffer travels as the async state so OnDeserialized can finish
                // filling the same array.
                byte[] headerBuffer = new byte[MessageHeader.HeaderLength];

                // Store this when we start
                _recvTimeout = _stream.ReadTimeout;

                // Infinite timeout here
                _stream.ReadTimeout = -1;

                // This is an outstanding async read for messages
                AsyncCallback cb = new AsyncCallback(OnDeserialized);

                // Copy locally to prevent the stream from dissapearing
                _stream = stream;

                // BeginRead may complete with fewer bytes than requested; OnDeserialized passes
                // the count it got to ReadExact, which reads the rest.
                _stream.BeginRead(headerBuffer, 0, MessageHeader.HeaderLength, cb, headerBuffer);
            }
            catch (IOException ioe)
            {
                // Either failure is wrapped in a SessionException; handlers then get a single
                // event with a null message and IsDeserializing becomes false.
                ex = new SessionException("Error receiving message", ioe);
            }
            catch (Exception e)
            {
                ex = new SessionException("Error Sending", e);
            }
            finally
            {
                // IsDeserializing ends up true only when BeginRead was issued without throwing.
                IsDeserializing = ex == null;
            }

            if (ex != null)
            {
                InvokeSessionEventHandler(_deserializedEventHandler, null, ex);
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "BeginDeserialize",
                            _owner,
                    IsDeserializing);
            }

            // Always null; results come only through the events.
            return null;
        }

        /// <summary>
        /// Synchronous counterpart: blocks until a header and its body are read, then returns the
        /// first message of the batch. No ack is sent and no event is raised on this path.
        /// </summary>
        public object Deserialize(Stream stream)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "Deserialized",
                    _owner);
            }

            object ret = null;

            // read in raw
            byte[] headerbuffer = new byte[MessageHeader.HeaderLength];
            // The MemoryStream wraps headerbuffer itself, so the bytes ReadExact puts into the
            // array are what the BinaryReader later parses.
            MemoryStream headerstream = new MemoryStream(headerbuffer);

            // Read the header first
            ReadExact(stream, headerbuffer, 0);

            // Copy from raw
            MessageHeader headers = new MessageHeader();

            // De serialize the data structure
            headers.Deserialize(new BinaryReader(headerstream));

            // ReadMessage throws when the header's DataLength is zero or negative.
            ret = ReadMessage(stream, headers);

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "Deserialized",
                    _owner,
                    ret);
            }

            headers.Message = (MessageBuffer)ret;

            // Only the first message of the batch is returned; any others in it are not handed
            // back by this path.
            return headers.Message[0];
        }

        /// <summary>
        /// Queues SerializeThread on the thread pool and returns whether it was queued.
        /// IsSerializing is set before queuing so the new work item cannot start, see false in its
        /// loop condition and exit at once. It is reset to false if QueueUserWorkItem returns
        /// false.
        /// </summary>
        bool StartSerializeThread()
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "StartSerializeThread",
                    _owner,
                    IsSerializing);
            }

            IsSerializing = true;

            WaitCallback cb = new WaitCallback(SerializeThread);

            if (!ThreadPool.QueueUserWorkItem(cb))
            {
                IsSerializing = false;
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "StartSerializeThread",
                            _owner,
                    IsSerializing);
            }

            return IsSerializing;
        }

        /// <summary>
        /// Drains both queues for up to _maxDequeueCount passes, one batch of at most
        /// _maxMessagesPerSend messages per pass. It then either stops because both queues are
        /// empty or requeues itself. Each pass takes a fresh sequence number before it knows
        /// whether anything will be sent.
        /// </summary>
        void SerializeThread(object state)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "SerializeThread",
                    _owner);
            }

            // Limits how many ack batches go out ahead of waiting data. With both queues non-empty
            // the post-increment compares 0, 1, 2, 3 and 4 against 5, so five ack batches are
            // sent. On the sixth pass 5 < 5 fails, a data batch goes and the count resets. While
            // the send queue is empty the count is not touched and acks keep flowing.
            int consecutiveAckMessages = 0;

            // Once a write fails, ex stays set for the rest of this work item. Later passes still
            // dequeue batches but skip writing and fail each batch to SerializedEventHandler with
            // the same exception.
            SessionException ex = null;

            for (int dequeueCount = 0; dequeueCount < _maxDequeueCount && IsSerializing; ++dequeueCount)
            {
                MessageHeader headers = new MessageHeader(Interlocked.Increment(ref _sendSequence));

                IMessage[] outMessageArr = null;

                // The batch choice and the clearing of IsSerializing happen under the same lock
                // that BeginSerialize and BeginAck hold, so an enqueue cannot land between the
                // empty check and the exit.
                lock (_sendQueue)
                {
                    // If they ack queue has data and we have not processed too many or there is nothing else to send
                    if (_ackQueue.Count > 0 && (_sendQueue.Count == 0 || consecutiveAckMessages++ < 5))
                    {
                        // Ack batches carry the received headers themselves as their messages, up
                        // to _maxMessagesPerSend per batch.
                        int messageCount = Math.Min(_ackQueue.Count, _maxMessagesPerSend);
                        outMessageArr = new IMessage[messageCount];

                        for (int i = 0; i < messageCount; ++i)
                        {
                            // Send ack buffer as one outbound message
                            outMessageArr[i] = _ackQueue.Dequeue();
                        }

                        // The flag tells the peer this batch is an ack, and keeps it out of the
                        // local pending table.
                        headers.MessageAck = true;

                        if (Logger.ShouldLog(20, Category.NetStream))
                        {
                            Logger.Trace(
                                20,
                                Category.NetStream,
                                "Acking",
                                _owner,
                                headers.Message);
                        }
                    }
                    // Do all the general send messages if the ack buffer is empty or we have certainly processed enough
                    else if (_sendQueue.Count > 0)
                    {
                        Debug.Assert(_sendQueue.Count > 0);

                        // Example: 25 queued with a limit of 10 gives batches of 10, 10 and 5 over
                        // three passes, with ack batches possibly interleaved.
                        int messageCount = Math.Min(_sendQueue.Count, _maxMessagesPerSend);
                        outMessageArr = new IMessage[messageCount];

                        // Do this before the write per queue not after
                        for (int i = 0; i < messageCount; ++i)
                        {
                            // Send buffer as one outbound message
                            outMessageArr[i] = _sendQueue.Dequeue();
                        }

                        consecutiveAckMessages = 0;

                        if (Logger.ShouldLog(20, Category.NetStream))
                        {
                            Logger.Trace(
                                20,
                                Category.NetStream,
                                "Blocking",
                                _owner,
                                headers.Message);
                        }
                    }
                    else
                    {
                        // If they are empty exit the thread
                        IsSerializing = false;

                        break;
                    }
                }

                try
                {
                    headers.Message = new MessageBuffer(outMessageArr);

                    if (ex == null)
                    {
                        if (!headers.MessageAck)
                        {
                            // The pending entry is added before the write so an ack coming back
                            // quickly on the reader thread already finds it.
                            lock (_pendingQueue)
                            {
                                // Add to pending queue until the ack arrives
                                _pendingQueue.Add(headers.MessageId, headers);
                            }
                        }

                        // For ack batches the write is followed by SentAckBuffer, which is where
                        // the acknowledged messages are finally raised as received.
                        WriteMessage(_stream, headers);

                        // Local Loopback AckMessageIds
                        if (headers.MessageAck)
                        {
                            // Stuff the ack message
                            SentAckBuffer(headers);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (Logger.ShouldLog(TraceEventType.Information, Category.NetStream))
                    {
                        Logger.Trace(
                            TraceEventType.Information,
                            Category.NetStream,
                            "SerializeThread",
                            e,
                            _owner);
                    }

                    ex = new SessionException("SerializeThread Error", e);
                }
                finally
                {
                    // On the failing pass the pending entry added above is removed again; on later
                    // passes nothing was added, and Dictionary.Remove of a missing key does
                    // nothing.
                    if (ex != null)
                    {
                        if (!headers.MessageAck)
                        {
                            lock (_pendingQueue)
                            {
                                // If there is an error pull it from the list
                                _pendingQueue.Remove(headers.MessageId);
                            }
                        }
                        InvokeSessionEventHandler(_serializedEventHandler, headers.Message.GetMessageArray(), ex);
                    }
                }
            }

            // Continue on a new work item if there is still more to send
            if (IsSerializing)
            {
                // Reached when the pass limit ran out with work left; a fresh work item continues,
                // so the draining is split across pool work items.
                StartSerializeThread();
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "SerializeThread",
                            _owner);
            }
        }

        /// <summary>
        /// Subscribers for send outcomes: fired on ack arrival, write failure or cancellation.
        /// </summary>
        EventHandler<SessionEventArgs> _serializedEventHandler;
        /// <summary>
        /// Raises eh once per message in msgs, each with the same exception, which is null on
        /// success. With msgs null it raises a single event with a null message, and with an empty
        /// array it raises none. Handlers run on the calling thread, so an exception from one skips
        /// the rest and propagates to the caller.
        /// </summary>
        private void InvokeSessionEventHandler(EventHandler<SessionEventArgs> eh, IMessage[] msgs, NetException ex)
        {
            // This is a specialized case for the new destructive model of Async messages
            if (msgs != null)
            {
                foreach (IMessage msg in msgs)
                {
                    if (eh != null)
                    {
                        eh(this, new SessionEventArgs(msg, ex));
                    }
                }
            }
            else
            {
                if (eh != null)
                {
                    eh(this, new SessionEventArgs(null, ex));
                }
            }
        }

        /// <summary>
        /// Frames one batch into _writeDataStream and writes it with a single Write call. The
        /// header space is skipped first and the body serialized after it; then DataLength is
        /// filled in and the header written over the reserved bytes. Example: a body that
        /// serializes to 1,000 bytes gives DataLength 1,000 and a write of HeaderLength plus 1,000
        /// bytes.
        /// </summary>
        private void WriteMessage(Stream stream, MessageHeader msgHeader)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "WriteMessage",
                    _owner,
                    msgHeader);
            }

            // First serialize the message into a buffer
            _writeDataStream.Position = 0;
            // Truncating drops the previous message, so Length below measures only this one.
            _writeDataStream.SetLength(0);

            // Record whether the payload is compressed
            msgHeader.UseCompression = _useCompression;

            // Position of header
            _writeDataStream.Position = MessageHeader.HeaderLength;

            // Determine length of message
            if (msgHeader.UseCompression)
            {
                // We leave the parent stream open after the gzip closed
                GZipStream gzip = new GZipStream(_writeDataStream, CompressionMode.Compress, true);

                // The gzip stream is closed before Length is read because it writes its final
                // block and footer on close; leaveOpen true keeps _writeDataStream usable
                // afterwards.
                _baseFormatter.Serialize(gzip, msgHeader.Message);

                gzip.Close();
            }
            else
            {
                _baseFormatter.Serialize(_writeDataStream, msgHeader.Message);
            }

            // Get the length of the data stream
            int dataLength = (int)_writeDataStream.Length - MessageHeader.HeaderLength;

            // done after dataStream is filled
            msgHeader.DataLength = dataLength;

            // Get buffer to reduce processing
            byte[] buffer = _writeDataStream.GetBuffer();

            // Copy locally to prevent the stream from dissapearing
            _stream = stream;

            // Write out the new length now it is know
            _writeDataStream.Position = 0;

            // The header overwrites the reserved bytes, which relies on the serialized header
            // being exactly HeaderLength bytes, since the body already starts there.
            msgHeader.Serialize(new BinaryWriter(_writeDataStream));

            // GetBuffer returns the backing array, which can be longer than the data, so only
            // Length bytes are written.
            stream.Write(buffer, 0, (int)_writeDataStream.Length);

            int newTotal = _bytesWritten + (int)_writeDataStream.Length;

            // Stuff the counter
            _perfCounter.Increment("#BytesSent", _writeDataStream.Length);
            _perfCounter.Increment("AvgBytesSent", _writeDataStream.Length);

            // Logs when the running total crosses a 1 MiB boundary. From 1,048,000 plus 1,000
            // bytes the total is 1,049,000; 1,048,000 >> 20 is 0 while 1,049,000 >> 20 is 1, so it
            // logs 1,049,000 >> 10, which is 1,024 KB.
            if ((_bytesWritten >> 20) != (newTotal >> 20))
            {
                if (Logger.ShouldLog(20, Category.NetStream))
                {
                    Logger.Trace(20, Category.NetStream, "KB Written :", newTotal >> 10);
                }
            }

            _bytesWritten = newTotal;

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "WriteMessage",
                    _owner,
                    msgHeader);
            }
        }

        /// <summary>
        /// Reads exactly DataLength body bytes after an already parsed header and decodes them with
        /// the base formatter, gunzipping first when the header says the sender compressed. A
        /// DataLength of zero or less throws instead of reading.
        /// </summary>
        private object ReadMessage(Stream stream, MessageHeader msgHeader)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "ReadMessage",
                    _owner,
                    msgHeader);
            }

            object ret = null;

            if (msgHeader.DataLength > 0)
            {
                // Read the message body, growing the buffer only as data arrives
                MemoryStream messagestream = ReadBody(stream, msgHeader.DataLength);

                // Received counters include the header bytes and are bumped before decoding, so a
                // body that then fails to decode is still counted.
                int netmessageLength = msgHeader.DataLength + MessageHeader.HeaderLength;

                // Stuff the counter before we alter the value
                _perfCounter.Increment("#BytesReceived", netmessageLength);
                _perfCounter.Increment("AvgBytesReceived", netmessageLength);

                _bytesRead += netmessageLength;

                // Compression is taken from the sender's header, not from this side's setting, so
                // peers with different settings can still read each other.
                if (msgHeader.UseCompression)
                {
                    // We discard the memorystream after the gzip closedit
                    GZipStream gzip = new GZipStream(messagestream, CompressionMode.Decompress, true);

                    ret = _baseFormatter.Deserialize(gzip);

                    gzip.Close();
                }
                else
                {
                    ret = _baseFormatter.Deserialize(messagestream);
                }
            }
            else
            {
                throw new SessionException("Invalid Data Length");
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "ReadMessage",
                    _owner,
                    msgHeader);
            }

            return ret;
        }

        /// <summary>
        /// Reads exactly length bytes into a new MemoryStream, at most _recvBufferSize per call, so
        /// memory grows with the bytes actually received rather than being sized up front from the
        /// header's claimed length. Example: length 10,000 with a 4,096 buffer reads 4,096, 4,096
        /// and 1,808, or more rounds if Read returns short. A Read of zero or less means the stream
        /// ended and throws.
        /// </summary>
        private MemoryStream ReadBody(Stream stream, int length)
        {
            // Max(1, ...) keeps the chunk non-empty when _recvBufferSize is zero or negative, so
            // Read is never asked for zero bytes, which would look like end of stream.
            byte[] chunk = new byte[Math.Max(1, Math.Min(length, _recvBufferSize))];
            MemoryStream body = new MemoryStream(chunk.Length);
            int remaining = length;

            while (remaining > 0)
            {
                int bytesread = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));

                if (bytesread <= 0)
                {
                    throw new SessionException("Stream was closed");
                }

                body.Write(chunk, 0, bytesread);
                remaining -= bytesread;
            }

            // Rewound so the formatter reads from the first body byte.
            body.Position = 0;
            return body;
        }

        /// <summary>
        /// Fills buffer from offset to its end, looping over short reads; the caller passes how
        /// many bytes are already present. A Read returning zero means the stream ended before the
        /// buffer was full and throws.
        /// </summary>
        private void ReadExact(Stream stream, byte[] buffer, int offset)
        {
            int bytestoread = buffer.Length;

            while (offset < bytestoread)
            {
                int bytesread = stream.Read(buffer, offset, bytestoread - offset);

                if (bytesread <= 0)
                {
                    throw new SessionException("Stream was closed");
                }

                offset += bytesread;
            }
        }

        /// <summary>
        /// Completion of the header read: finishes the header, reads the body, dispatches it as
        /// data or ack, then issues the next BeginDeserialize. Any exception, including an unknown
        /// ack or a throwing handler, skips that call, so reading stops and deserialized handlers
        /// get one event with a null message.
        /// </summary>
        private void OnDeserialized(IAsyncResult ar)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "OnDeserialized",
                    _owner);
            }

            SessionException ex = null;

            byte[] headerBuffer = (byte[])ar.AsyncState;

            try
            {
                // reset the timeout for normal messages
                _stream.ReadTimeout = _recvTimeout;

                // The normal timeout is back in place before EndRead, so the rest of the header
                // and the body are bounded by it while the idle wait for the first bytes was not.
                int numRead = _stream.EndRead(ar);

                // If BeginRead delivered the whole header, numRead equals the buffer length and
                // ReadExact reads nothing more.
                ReadExact(_stream, headerBuffer, numRead);

                // Copy locally to prevent the stream from dissapearing
                MemoryStream headerStream = new MemoryStream(headerBuffer);

                MessageHeader headers = new MessageHeader();

                // De serialize the data structure
                headers.Deserialize(new BinaryReader(headerStream));

                // Now read the message buffer into the same structure
                headers.Message = (MessageBuffer)ReadMessage(_stream, headers);

                bool msgAck = headers.MessageAck;

                if (!msgAck)
                {
                    // We made it this far so handle the receive event
                    ReceivedMessage(headers);
                }
                else
                {
                    // This is an ack request
                    ReceivedAckBuffer(headers);
                }

                // Make sure we do not end the sequence
                BeginDeserialize(_stream);
            }
            catch (Exception e)
            {
                if (Logger.ShouldLog(TraceEventType.Information, Category.NetStream))
                {
                    Logger.Trace(
                        TraceEventType.Information,
                        Category.NetStream,
                        "OnDeserialized",
                        e,
                        _owner);
                }

                ex = new SessionException("Stream error", e);

                InvokeSessionEventHandler(_deserializedEventHandler, null, ex);
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "OnDeserialized",
                    _owner);
            }
        }

        /// <summary>
        /// Queues a received data header for acknowledgement, starting the serializer if needed,
        /// under the same lock and rules as BeginSerialize but with no queue cap. Returns false
        /// when msgHeader is null or no work item could be started, in which case nothing is
        /// queued.
        /// </summary>
        private bool BeginAck(MessageHeader msgHeader)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "BeginAck",
                    _owner,
                    msgHeader);
            }

            // msgHeader should not be null
            if (msgHeader != null && _sendQueue != null)
            {
                lock (_sendQueue)
                {
                    // Grab the queue lock here, to prevent the serialize thread from exiting
                    if (!IsSerializing)
                    {
                        // Kick off the thread
                        IsSerializing = StartSerializeThread();
                    }

                    // Only enqueue the messageflow if the serializer is active
                    if (IsSerializing)
                    {
                        _ackQueue.Enqueue(msgHeader);
                    }

                    if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
                    {
                        Logger.Trace(
                            TraceEventType.Stop,
                            Category.NetStream,
                            "BeginAck1",
                            _owner,
                            msgHeader);
                    }

                    return IsSerializing;
                }
            }
            else
            {
                if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
                {
                    Logger.Trace(
                        TraceEventType.Stop,
                        Category.NetStream,
                        "BeginAck2",
                        _owner);
                }

                return false;
            }
        }

        // Causes the delegates to fire
        private void ReceivedAckBuffer(MessageHeader msgHeader)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "ReceivedAckBuffer",
                    _owner,
                    msgHeader);
            }

            // Each message in an ack batch is one of this side's own headers echoed back, so its
            // MessageId matches a pending entry.
            MessageBuffer mb = msgHeader.Message;

            // Its a bit radical to raise a callback in a critcal section, but need to lock _pending
            if (mb != null)
            {
                lock (_pendingQueue)
                {
                    MessageHeader awaitingAckMsg;

                    // Remove the messages
                    foreach (IMessage msg in mb)
                    {
                        // Get the Id of the original message
                        int messageId = msg.MessageId;

                        // An id missing from the table throws after earlier ids in the same ack
                        // were already removed and reported; the exception ends the read chain in
                        // OnDeserialized.
                        if (_pendingQueue.TryGetValue(messageId, out awaitingAckMsg))
                        {
                            if (Logger.ShouldLog(10, Category.NetStream))
                            {
                                Logger.Trace(
                                    10,
                                    Category.NetStream,
                                    "ReceivedAckBuffer:Pending Ack",
                                    _owner, awaitingAckMsg);
                            }

                            // Remove the message from the Queue
                            _pendingQueue.Remove(messageId);

                            // calc the ack
                            TimeSpan dt = DateTime.Now.Subtract(awaitingAckMsg.LastUpdate);
                            // Ack delay runs from the pending header's LastUpdate to now,
                            // truncated to whole milliseconds, with one base increment per sample.
                            _perfCounter.Increment("AvgAckDelay", (long)dt.TotalMilliseconds);
                            _perfCounter.Increment("AvgAckDelayBase");

                            // Use the header explicitly here
                            MessageBuffer sentMsgs = awaitingAckMsg.Message;
                            // Message counts come from the pending header, that is from what was
                            // sent, not from the ack itself.
                            int mbCount = sentMsgs.Length;
                            _perfCounter.Increment("#MessagesSent", mbCount);
                            _perfCounter.Increment("AvgMessagesSent", mbCount);
                            _perfCounter.Increment("AvgBlockSizeSent", mbCount);
                            _perfCounter.Increment("AvgBlockSizeSentBase");

                            // Raise the event Transmitted
                            InvokeSessionEventHandler(_serializedEventHandler, sentMsgs.GetMessageArray(), default(NetException));
                        }
                        else
                        {
                            throw new SessionException("ReceivedAckBuffer:Unknown Ack");
                        }
                    }
                }
            }
            else
            {
                throw new SessionException("Invalid Message Buffer in Ack Queue");
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "ReceivedAckBuffer",
                    _owner,
                    msgHeader);
            }
        }

        // Caused by sending an Ack message
        private void SentAckBuffer(MessageHeader msgHeader)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "SentAckBuffer",
                    _owner,
                    msgHeader);
            }

            // Runs on the serializer thread right after an ack batch is written. Each entry is a
            // received data header whose inner messages are now raised as received, so the
            // application sees a message only after its ack went out.
            MessageBuffer mb = msgHeader.Message;

            if (mb != null)
            {
                if (Logger.ShouldLog(10, Category.NetStream))
                {
                    Logger.Trace(
                        10,
                        Category.NetStream,
                        "SentAckBuffer:Recvd Message",
                        _owner, msgHeader);
                }

                // The acknowledged messages are now received, so fire the receive event
                foreach (IMessage inmsg in mb)
                {
                    // msgHeader and mb are reused for the inner header, so the closing trace logs
                    // the last inner header.
                    msgHeader = inmsg as MessageHeader;

                    if (msgHeader != null)
                    {
                        mb = msgHeader.Message;

                        // use the header explicitly here
                        int mbCount = mb.Length;
                        _perfCounter.Increment("#MessagesReceived", mbCount);
                        _perfCounter.Increment("AvgMessagesReceived", mb.Length);
                        _perfCounter.Increment("AvgBlockSizeReceived", mbCount);
                        _perfCounter.Increment("AvgBlockSizeReceivedBase");

                        // Raise the received event
                        InvokeSessionEventHandler(_deserializedEventHandler, mb.GetMessageArray(), default(NetException));
                    }
                    else
                    {
                        // An entry that is not a MessageHeader throws; the serializer loop catches
                        // it and fails the whole ack batch to SerializedEventHandler.
                        throw new SessionException("Invalid Message in Ack Queue");
                    }
                }
            }
            else
            {
                throw new SessionException("Invalid Message Buffer in Ack Queue");
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "SentAckBuffer",
                    _owner,
                    msgHeader);
            }
        }

        // Caused by Receiving a Message
        private void ReceivedMessage(MessageHeader msgHeader)
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "ReceivedMessage",
                    _owner,
                    msgHeader);
            }

            // Send an Ack messange
            bool success = BeginAck(msgHeader);

            // With an error send the messages to the error handler
            if (!success)
            {
                // When the ack cannot be queued the batch goes to DeserializedEventHandler with an
                // error instead of as received, since no ack will be written for it.
                SessionException ex = new SessionException("Messages were not acknowledged");

                InvokeSessionEventHandler(_deserializedEventHandler, msgHeader.Message.GetMessageArray(), ex);
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Stop,
                    Category.NetStream,
                    "ReceivedMessage",
                    _owner,
                    msgHeader);
            }
        }

        /// <summary>
        /// Fails everything in flight. Each pending batch is reported to SerializedEventHandler as
        /// cancelled, queued acks are dropped without events, and unsent messages are reported as
        /// send-cancelled. Both tables are emptied, and handlers run while the matching lock is
        /// held.
        /// </summary>
        private void CancelPendingMessages()
        {
            if (Logger.ShouldLog(TraceEventType.Start, Category.NetStream))
            {
                Logger.Trace(
                    TraceEventType.Start,
                    Category.NetStream,
                    "CancelPendingMessages",
                    _owner);
            }

            int numCancelled = 0;

            lock (_pendingQueue)
            {
                SessionException ex = new SessionException("Message Cancelled");

                foreach (MessageHeader msgheader in _pendingQueue.Values)
                {
                    MessageBuffer mb = msgheader.Message;

                    // Counts messages, not batches: two pending batches of 3 and 4 messages give
                    // 7.
                    numCancelled += mb.Length;

                    InvokeSessionEventHandler(_serializedEventHandler, mb.GetMessageArray(), ex);
                }

                _pendingQueue.Clear();

                // Only IsDeserializing is cleared here; IsSerializing keeps its value.
                IsDeserializing = false;

                if (Logger.ShouldLog(10, Category.NetStream))
                {
                    Logger.Trace(
                        10,
                        Category.NetStream,
                        "AsyncFormatter.CancelPendingMessages",
                        _owner,
                        IsSerializing,
                        IsDeserializing);
                }
            }

            {
                lock (_sendQueue)
                {
                    _ackQueue.Clear();

                    SessionException ex = new SessionException("Send Cancelled");

                    // ToArray snapshots the queue before handlers run; an empty queue gives an
                    // empty array and so no events.
                    InvokeSessionEventHandler(_serializedEventHandler, _sendQueue.ToArray(), ex);

                    _sendQueue.Clear();
                }

                if (Logger.ShouldLog(10, Category.NetStream))
                {
                    Logger.Trace(
                        10,
                        Category.NetStream,
                        "CancelPendingMessages",
                        _owner,
                        numCancelled);
                }

                if (Logger.ShouldLog(TraceEventType.Stop, Category.NetStream))
                {
                    Logger.Trace(
                        TraceEventType.Stop,
                        Category.NetStream,
                        "CancelPendingMessages",
                        _owner);
                }

                return;
            }
        }

        public SerializationBinder Binder
        {
            get
            {
                return _binder;
            }
            set
            {
                _binder = value;
            }
        }

        public StreamingContext Context
        {
            get
            {
                return _streamingcontext;
            }
            set
            {
                _streamingcontext = value;
            }
        }

        /// <summary>
        /// Surrogate selectors are not supported; both accessors throw NotSupportedException.
        /// </summary>
        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Subscribers for received messages and for read, ack-queuing or cancellation errors.
        /// </summary>
        EventHandler<SessionEventArgs> _deserializedEventHandler;
        /// <summary>
        /// Synchronized accessors lock on the instance, the same monitor Dispose takes with
        /// lock(this).
        /// </summary>
        public event EventHandler<SessionEventArgs> SerializedEventHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _serializedEventHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _serializedEventHandler -= value;
            }
        }

        public event EventHandler<SessionEventArgs> DeserializedEventHandler
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _deserializedEventHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _deserializedEventHandler -= value;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Under lock(this), disposes the base formatter once and, while a session owner is still
        /// set, cancels all outstanding messages and clears the owner. A repeat call finds both
        /// null and only traces; with disposing false nothing but tracing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (Logger.ShouldLog(TraceEventType.Resume, Category.NetStream))
                {
                    Logger.Trace(
                        TraceEventType.Resume,
                        Category.NetStream,
                        "Dispose",
                        _owner,
                        this);
                }

                if (disposing)
                {
                    lock (this)
                    {
                        // Nobble the formatter
                        if (_baseFormatter != null)
                        {
                            _baseFormatter.Dispose();
                            _baseFormatter = null;
                        }

                        // Try and cancel if owner is still active !!!! heisen-dispose
                        if (_owner != null)
                        {
                            // Cancellation runs inside lock(this), so the handlers it invokes run
                            // while the instance monitor is held.
                            CancelPendingMessages();

                            _owner = null;
                        }
                    }
                }
            }
            finally
            {
                if (Logger.ShouldLog(TraceEventType.Suspend, Category.NetStream))
                {
                    Logger.Trace(
                        TraceEventType.Suspend,
                        Category.NetStream,
                        "Dispose",
                        _owner,
                        this);
                }
            }
        }

        /// <summary>
        /// Used as the counter instance name when there is no session; the id is that of whichever
        /// thread calls ToString, not a fixed property of the instance.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("AsyncFormatter {0}", Thread.CurrentThread.ManagedThreadId);

            return sb.ToString();
        }
    }
}
