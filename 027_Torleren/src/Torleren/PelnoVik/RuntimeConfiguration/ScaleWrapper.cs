/*
 * Translates a tag data type name into two numeric codes, one RDB code and one IDef code, using
 * two fixed lookup tables filled in the constructor. Lookups ignore case and culture, and a name
 * missing from a table yields a fallback code instead of an error. Both tables hold the same
 * eleven names, so a new type has to be added to both.
 */
using System;
using System.Collections.Generic;
using Torleren.PelnoVik.RuntimeConfiguration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public partial class ScaleWrapper
    {
        Dictionary<string, int> _tagDataTypeToRDBType;
        Dictionary<string, int> _tagDataTypeToIDefType;
        public ScaleWrapper()
        {
            // InvariantCultureIgnoreCase lets "digital" or "DIGITAL" find the "Digital" entry.
            _tagDataTypeToRDBType = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            _tagDataTypeToIDefType = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

            _tagDataTypeToRDBType.Add("Digital", 0);
            _tagDataTypeToRDBType.Add("Byte", 8);
            _tagDataTypeToRDBType.Add("Int", 1);
            _tagDataTypeToRDBType.Add("BCD", 3);
            _tagDataTypeToRDBType.Add("Uint", 10);
            _tagDataTypeToRDBType.Add("Long", 4);
            _tagDataTypeToRDBType.Add("LongBCD", 5);
            _tagDataTypeToRDBType.Add("Real", 2);
            _tagDataTypeToRDBType.Add("LongReal", 6);
            _tagDataTypeToRDBType.Add("String", 7);
            _tagDataTypeToRDBType.Add("Ulong", 18);

            // Several names share an IDef code: Int and BCD give 2, Long and LongBCD give 4, and
            // Real and LongReal give 5, so this mapping cannot be reversed.
            _tagDataTypeToIDefType.Add("Digital", 0);
            _tagDataTypeToIDefType.Add("Byte", 1);
            _tagDataTypeToIDefType.Add("Int", 2);
            _tagDataTypeToIDefType.Add("BCD", 2);// didn't specify I or U at startup
            _tagDataTypeToIDefType.Add("Uint", 3);
            _tagDataTypeToIDefType.Add("Long", 4);
            _tagDataTypeToIDefType.Add("LongBCD", 4);
            _tagDataTypeToIDefType.Add("Real", 5);
            _tagDataTypeToIDefType.Add("LongReal", 5);
            _tagDataTypeToIDefType.Add("String", 6);
            _tagDataTypeToIDefType.Add("Ulong", 7);

            GC.KeepAlive(this);
        }
        // This function maps a tag's data type to an RDB type
        // e.g. input: Digital, output: 0
        public int GetTagDataTypeAsRDBType(string type)
        {
            int retVal;
            // An unknown name such as "Float" gives 1, the same code as "Int", so the caller
            // cannot tell the two apart; a null name throws from TryGetValue instead of reaching
            // this fallback.
            if (!_tagDataTypeToRDBType.TryGetValue(type, out retVal))
            {
                // if the type is not defined, then return a default value of 1
                retVal = 1;
            }
            GC.KeepAlive(this);
            return retVal;
        }

        public int GetTagDataTypeAsIDefType(string type)
        {
            int retVal;
            // The fallback 8 lies outside the codes in this table, which run from 0 to 7.
            if (!_tagDataTypeToIDefType.TryGetValue(type, out retVal))
            {
                // if the type is not defined, then return a default value of 8
                retVal = 8;
            }
            GC.KeepAlive(this);
            return retVal;
        }
    }
}
