/*
 * Root of the reply messages; IsAsyncMessage reports false unless a derived reply overrides it.
 */
using System;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    [Serializable]
    public abstract class BasePsiReplyMessage : NetSessionMessage
    {
        public BasePsiReplyMessage()
        {
        }

        public virtual Boolean IsAsyncMessage { get { return false; } }
    }
}
