/*
 * A reply carrying special-day categories keyed by integer id. The list's Count becomes the
 * element count given to the base, and SerialiseModifiedTime returns true whatever the version, so
 * the modified-time option is always on.
 */
using Torleren.Platform.Transport;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    internal class ModifiedSpecialDayCategoryReplyMessage : IdBasedKeyMessage
    {
        public ModifiedSpecialDayCategoryReplyMessage(List<ISynchronisable<int>> categories, bool last)
            : base(categories, categories.Count, last)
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
