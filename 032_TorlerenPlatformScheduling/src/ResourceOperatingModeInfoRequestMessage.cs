/*
 * A request listing resources by name, with the list's Count as the element count and the caller's
 * last flag. SerialiseModifiedTime answers false for every version, so the modified-time option is
 * off.
 */
using Torleren.Platform.Transport;
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    internal class ResourceOperatingModeInfoRequestMessage : NameBasedKeyMessage
    {
        public ResourceOperatingModeInfoRequestMessage(List<ISynchronisable<string>> resources, bool last)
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
            return (false);
        }
    }
}
