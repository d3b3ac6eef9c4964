/*
 * Wraps an array of messages as a read-only sequence that can be indexed and enumerated in the
 * order they were given.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Platform.Net.Message
{
    /// <summary>
    /// The messages of one framed block, in order.
    /// </summary>
    public class MessageBuffer : IEnumerable<IMessage>
    {
        private readonly IMessage[] _messages;

        public MessageBuffer(IMessage message)
        {
            _messages = new IMessage[] { message };
        }

        public MessageBuffer(IMessage[] messages)
        {
            // The array is kept as passed, not copied, so later changes by the caller show
            // through.
            _messages = messages;
        }

        public int Length
        {
            get { return _messages.Length; }
        }

        public IMessage this[int index]
        {
            get { return _messages[index]; }
        }

        public IMessage[] GetMessageArray()
        {
            // Returns a shallow copy, so a caller can change the array without affecting this
            // buffer.
            return (IMessage[])_messages.Clone();
        }

        public IEnumerator<IMessage> GetEnumerator()
        {
            return ((IEnumerable<IMessage>)_messages).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
