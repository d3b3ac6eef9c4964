/*
 * A reply listing resources keyed by name. The list's Count is passed to the base as the element
 * count, together with the caller's last flag. SerialiseModifiedTime ignores the version and
 * answers true, which asks for modified times to be sent.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    internal class ModifiedResourceOperatingModeReplyMessage : NameBasedKeyMessage
    {
        public ModifiedResourceOperatingModeReplyMessage(List<ISynchronisable<string>> resources, bool last)
            : base(resources, resources.Count, last)
        {
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public override bool SerialiseModifiedTime(MessageVersion version)
        {
            return (true);
        }
    }
}
