/*
 * Copies the eight string properties of a LocVarRow into public fields in the constructor, keeping
 * the values as they were read at that moment, apart from the row.
 */
using System;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// 'Data class' that holds temporary values of a LocVarRow
    /// </summary>
    class LocVar
    {
        public LocVar(LocVarRow row)
        {
            Name = row.Name;
            Type = row.Type;
            ArraySize = row.ArraySize;
            Zero = row.Zero;
            Full = row.Full;
            EngUnits = row.EngUnits;
            Format = row.Format;
            Comment = row.Comment;
        }

        public String Name;
        public String Type;
        public String ArraySize;
        public String Zero;
        public String Full;
        public String EngUnits;
        public String Format;
        public String Comment;
    }
}
