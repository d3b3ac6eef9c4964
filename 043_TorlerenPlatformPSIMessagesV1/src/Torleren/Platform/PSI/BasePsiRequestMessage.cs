/*
 * Common root for request messages, adding nothing to NetSessionMessage except a parameterless
 * constructor.
 */
using System;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    [Serializable]
    public abstract class BasePsiRequestMessage : NetSessionMessage
    {
        public BasePsiRequestMessage()
        {
        }
    }
}
