using Torleren.Platform.Net.Message;


namespace Torleren.Platform.Transport
{
    /// <summary>
    /// CombinedMessageBuilder. Implements ICombinedMessageBuilder.
    /// <typeparamref name="T"/>The first type
    /// <typeparamref name="U"/>The second type.
    /// </summary>
    /// <typeparam name="T">The type of the object.</typeparam>
    /// <typeparam name="U">The type of the u.</typeparam>
    /// <seealso cref="Torleren.Platform.Transport.ICombinedMessageBuilder" />
    public class CombinedMessageBuilder<T, U> : ICombinedMessageBuilder where T: ISelfSerializable
                                                                         where U: ISelfSerializable
    {
        /// <summary>
        /// Creates the specified MSG1.
        /// </summary>
        /// <param name="msg1">The MSG1.</param>
        /// <param name="msg2">The MSG2.</param>
        /// <returns>
        /// IMessage.
        /// </returns>
        public IMessage Create(ISelfSerializable msg1, ISelfSerializable msg2)
        {
            // The runtime types of msg1 and msg2 are expected to be T and U; this builder is
            // created per concrete pair by CombinedMessageFactory, so the generic message type is
            // closed without reflection on every call.
            return new CombinedMessage<T, U>(msg1, msg2);
        }
    }
}
