/*
 * Builds a combined message from two self-serializing messages by keeping one generic builder per
 * pair of runtime types in a static cache, made by reflection on first use, so later calls with
 * the same pair skip reflection.
 */
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// CombinedMessageFactory.
    /// </summary>
    public class CombinedMessageFactory
    {
        /// <summary>
        /// The builders
        /// </summary>
        static Dictionary<string, ICombinedMessageBuilder> _builders = new Dictionary<string, ICombinedMessageBuilder>();

        /// <summary>
        /// Creates the specified MSG1.
        /// </summary>
        /// <param name="msg1">The MSG1.</param>
        /// <param name="msg2">The MSG2.</param>
        /// <returns>
        /// IMessage.
        /// </returns>
        public static IMessage Create(ISelfSerializable msg1, ISelfSerializable msg2)
        {
            Type[] setTypes = new Type[] { msg1.GetType(), msg2.GetType() };
            // The key joins the two runtime type names, so full names A and B give the key "AB"
            // and a CombinedMessageBuilder<A,B>; a null message throws here.
            string typeName = msg1.GetType().ToString() + msg2.GetType().ToString();
            ICombinedMessageBuilder builder;

            // The lock makes check-and-add atomic across threads, while Create runs outside it.
            lock (_builders)
            {
                if (!_builders.TryGetValue(typeName, out builder))
                {
                    builder = (ICombinedMessageBuilder)Activator.CreateInstance(typeof(CombinedMessageBuilder<,>).MakeGenericType(setTypes));
                    _builders.Add(typeName, builder);
                }
            }

            return builder.Create(msg1, msg2);
        }

    }
}
