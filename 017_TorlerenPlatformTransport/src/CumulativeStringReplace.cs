/*
 * Applies or undoes a numbered series of text substitutions on a string, using only entries whose
 * Sequence is above a starting point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.Platform.Transport
{
    public static class CumulativeStringReplace
    {
        public struct Entry
        {
            public Entry(int sequence, string oldText, string newText) : this()
            {
                Sequence = sequence;
                OldText = oldText;
                NewText = newText;
            }

            public int Sequence { get; private set; }
            public string OldText { get; private set; }
            public string NewText { get; private set; }
        }

        public static string CumulativeReplace(this IEnumerable<Entry> entries, int sequenceStart, string text, bool convertToModern)
        {
            // Forward runs in ascending order OldText to NewText; backward runs in descending
            // order NewText to OldText, so later steps unwind first: entries 1 (a to b) and 2 (b
            // to c) turn "a" into "c", and "c" back into "a".
            foreach(var x in convertToModern ? entries.Where(x => x.Sequence > sequenceStart).OrderBy(x => x.Sequence) : entries.Where(x => x.Sequence > sequenceStart).OrderByDescending(x => x.Sequence))
            {
                text = convertToModern ? text.Replace(x.OldText, x.NewText) : text.Replace(x.NewText, x.OldText);
            }

            return text;
        }
    }
}
