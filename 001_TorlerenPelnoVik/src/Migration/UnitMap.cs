using System;
using System.Collections.Generic;
using Torleren.PelnoVik.Dbf;

namespace Torleren.PelnoVik.Migration
{
    //
    // Object containing list of unit names, and a flag signifying their multiplicity
    //
    internal class UnitMap
    {
        //
        // Enumerated states of unit -- nonmemory, memory or multiple
        //
        public enum UnitMode { NonMemory, Memory, Multiple }

        //
        // Name/mode map, indexed case-insensitive
        //
        SortedDictionary<string, UnitMode> _map;
        public SortedDictionary<string, UnitMode> Map { get { return _map; } }

        //
        // Construct object
        //
        public UnitMap()
        {
            _map = new SortedDictionary<string, UnitMode>(StringComparer.CurrentCultureIgnoreCase);
        }

        //
        // Is specified variable (really, unit) memory type?
        //
        public bool IsMemory(VariableRow var)
        {
            // A unit absent from the map counts as non-memory, so variables on unknown units are
            // left alone.
            UnitMode mode;

            // Defaults to non-memory if not in map
            if (!_map.TryGetValue(var.Unit, out mode))
                return false;

            // Evaluate
            return mode == UnitMode.Memory;
        }
        
        //
        // Append the unit names of a project's unit table
        //
        public void Append(DbfConnection connection)
        {
            // Open unit database
            UnitTable table = new UnitTable(connection);
            // The table is disposed even if reading a row throws, leaving units already added in
            // the map.
            try
            {
                // Loop through rows
                String unitName;
                foreach (UnitRow row in table)
                {
                    // Now add to map
                    unitName = row.Name;
                    // A unit name already seen in another project keeps its first mode unless this
                    // row disagrees; once Multiple it never reverts.
                    if (_map.ContainsKey(unitName))
                    {
                        // Coalesce
                        if (_map[unitName] == UnitMode.Memory && !row.IsMemPlc ||
                            _map[unitName] == UnitMode.NonMemory && row.IsMemPlc)
                        {
                            // Multiple is not Memory, so IsMemory returns false for units that are
                            // memory-type in one project and not in another.
                            _map[unitName] = UnitMap.UnitMode.Multiple;
                        }
                    }
                    else if (row.IsMemPlc)
                        _map.Add(unitName, UnitMode.Memory);
                    else
                        _map.Add(unitName, UnitMode.NonMemory);
                }
            }
            finally
            {
                // Close list
                table.Dispose();
            }
        }
    }
}
