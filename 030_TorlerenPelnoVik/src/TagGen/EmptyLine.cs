/*
 * Flags enum stored in a byte, where Before|After combines to 3 for both.
 */
using System;

namespace Torleren.PelnoVik.TagGen
{
    [Flags]
    internal enum EmptyLine : byte
    {
        None   = 0,
        Before = 1,
        After  = 2
    }
}
