/*
 * Runs migration steps over one project's database connection and reports progress to a shared
 * ProjectRoot. Building a Project adds its connection to the root's unit map and registers it in
 * the root's project dictionary, and it can recursively build the projects it includes, so one
 * constructor call can bring a whole include tree into the root. Each conversion method sets the
 * logger's current project, works through tables opened on the connection, checks the root's Abort
 * flag, and brackets its work with NotifyOpen, NotifyStep, NotifyUpdating and NotifyClose.
 */
using System;
using System.Collections.Generic;
using Torleren.PelnoVik.Dbf;
using System.Runtime.InteropServices;

namespace Torleren.PelnoVik.Migration
{
    class Project
    {
        /// <summary>
        /// Static, so one instance is created on first use by the property below and shared by
        /// every Project in the process.
        /// </summary>
        private static MasterDictionary _masterDictionary;
        private DbfConnection _connection;
        private ProjectRoot _root;
        private string _name;

        /// <summary>
        /// Obtains the master dictionary the project appeared in.
        /// </summary>
        private static MasterDictionary MasterDictionary
        {
            get
            {
                if (_masterDictionary == null)
                {
                    _masterDictionary = new MasterDictionary();
                }
                return _masterDictionary;
            }
        }

        /// <summary>
        /// Native call that returns a 16-bit identifier for the project path; its only use is
        /// building the temporary table name in UpgradeUsersToUserRoles.
        /// </summary>
        [DllImport("CtProj.dll", CharSet = CharSet.Ansi)]
        private static extern Int16 GetProjectOID(string sProjectPath);

        /// <summary>
        /// Obtains the project name.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// The project registers itself in _root.Projects before its includes are walked, so the
        /// ContainsKey check skips any name already built and a project that is included twice, or
        /// in a cycle, is constructed only once.
        /// </summary>
        public Project(string name, ProjectRoot root, bool migrateIncludeProjects)
        {
            _name = name;
            _root = root;
            _connection = new DbfConnection(MasterDictionary[_name]);
            _root.Units.Append(_connection);
            _root.Projects.Add(_name, this);

            if (migrateIncludeProjects)
            {
                IncludeTable table = new IncludeTable(_connection);
                foreach (IncludeRow row in table)
                {
                    string includedProjectName = row.Name;

                    if (!_root.Projects.ContainsKey(includedProjectName))
                    {
                        new Project(includedProjectName, _root, true);
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive match, so "STRING" or "Digital" also count as not scalable; every other
        /// type, including null, returns true.
        /// </summary>
        private bool IsTypeScalable(string type)
        {
            if ((String.Compare(type, "string", true) == 0) || (String.Compare(type, "digital", true) == 0))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts Memory PLC variables into Local Variables.
        /// </summary>
        /// <returns>Number of Local Variables created.</returns>
        public int ConvertMemVar2LocVar()
        {
            Logger.CurrentProject = _name;
            VariableTable varTable = new VariableTable(_connection);
            LocVarTable locTable = new LocVarTable(_connection);

            int varCount = 0;
            try
            {
                // The row count passed here matches the single NotifyStep made per row below, so
                // progress reaches its total when every row has been visited.
                _root.NotifyOpen(varTable.Count);

                foreach (VariableRow varRow in varTable)
                {
                    if (_root.Abort)
                    {
                        // On abort nothing has been written yet, because locTable.Update has not
                        // run; the finally block still disposes both tables.
                        return 0;
                    }

                    if (_root.Units.IsMemory(varRow))
                    {
                        LocVarRow locRow = locTable.NewRow();
                        locRow.Name = varRow.Name;
                        locRow.Comment = varRow.Comment;
                        locRow.Type = varRow.Type;
                        locRow.Zero = varRow.EngZero;
                        locRow.Full = varRow.EngFull;
                        locRow.EngUnits = varRow.EngUnits;
                        locRow.Format = varRow.Format;

                        // Example: an INT with raw range 0 to 32000 and engineering range 0 to 100
                        // becomes REAL, while one whose raw and engineering ranges are equal keeps
                        // its original type.
                        if (IsTypeScalable(locRow.Type))
                        {
                            if (varRow.RawZero != varRow.EngZero || varRow.RawFull != varRow.EngFull)
                            {
                                locRow.Type = "REAL";
                            }
                        }

                        // Parse array size
                        string temp = varRow.Address;
                        // Example: address "X[10]" gives "10", which parses, so ArraySize is "10";
                        // "X[abc]" fails to parse, the exception is swallowed and ArraySize stays
                        // unset; an address with no closing bracket is skipped.
                        int startStr = temp.IndexOf('[');
                        if (startStr != -1)
                        {
                            int endStr = temp.IndexOf(']', startStr);
                            if (endStr != -1)
                            {
                                string sizeStr = temp.Substring(startStr + 1, endStr - startStr - 1);
                                try
                                {
                                    int.Parse(sizeStr);
                                    locRow.ArraySize = sizeStr.Trim();                                

                                }
                                catch (Exception)
                                { }
                       
                            }
                        }

                        locTable.Add(locRow);
                        varCount++;
                    }

                    // Stepped for every row, memory variable or not.
                    _root.NotifyStep();
                }

                if (varCount > 0)
                {
                    // Abort is checked only after NotifyUpdating here, whereas DeleteUnits checks
                    // it before.
                    _root.NotifyUpdating(_name);
                    if (_root.Abort)
                    {
                        return 0;
                    }

                    locTable.Update();

                    // The variables table must be updated after the local
                    // variables have been added successfully.

                    foreach (KeyValuePair<string, UnitMap.UnitMode> unit in _root.Units.Map)
                    {
                        if (unit.Value == UnitMap.UnitMode.Memory)
                        {
                            varTable.RemoveUnit(unit.Key);
                        }
                    }
                }

                // Skipped on an abort return, so NotifyOpen is then left without a matching close.
                _root.NotifyClose();

            }
            finally
            {
                varTable.Dispose();
                locTable.Dispose();
            }
            return varCount;
        }

        /// <summary>
        /// Deletes units of type MEM and ALM
        /// </summary>
        /// <returns>Number of units deleted</returns>
        public int DeleteUnits()
        {
            Logger.CurrentProject = _name;
            UnitTable table = new UnitTable(_connection);
            int count = 0;
            try
            {
                _root.NotifyOpen(table.Count);

                foreach (UnitRow row in table)
                {
                    if (_root.Abort)
                    {
                        return 0;
                    }

                    // A unit is removed and counted when it is either a memory PLC or an alarm
                    // unit.
                    if (row.IsMemPlc || row.IsAlarm)
                    {
                        table.Remove(row);
                        ++count;
                    }

                    _root.NotifyStep();
                }

                // Abort is checked once more before writing, so an abort raised during the last
                // step still discards the removals.
                if (count > 0)
                {
                    if (_root.Abort)
                    {
                        return 0;
                    }

                    _root.NotifyUpdating(_name);
                    table.Update();
                }

                _root.NotifyClose();
            }
            finally
            {
                table.Dispose();
            }
            return count;
        }

        /// <summary>
        /// Upgrades trend, spc, reports, event, device and unit periods
        /// of the project.
        /// </summary>
        /// <returns>Number of updated records</returns>
        public int UpgradePeriods()
        {
            int count = 0;
            Logger.CurrentProject = _name;

            // Six tables are upgraded; UNITS is keyed on both NAME and SERVER, the rest on NAME
            // alone.
            GenericTable[] tables = new GenericTable[]
            {
                    new GenericTable(_connection, "TREND",  new string[] { "NAME" }, null),
                    new GenericTable(_connection, "SPC",  new string[] { "NAME" }, null),
                    new GenericTable(_connection, "REPORTS",  new string[] { "NAME" }, null),
                    new GenericTable(_connection, "EVENTS",  new string[] { "NAME" }, null),
                    new GenericTable(_connection, "DEVICES",  new string[] { "NAME" }, null),
                    new GenericTable(_connection, "UNITS",  new string[] { "NAME", "SERVER" }, "SERVER")
            };

            // The upgrader gets the current culture's two-letter language code; when it reports no
            // map built, nothing is upgraded, no notifications are sent and 0 is returned.
            PeriodUpgrader upgrader = new PeriodUpgrader(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName);

            if (upgrader.IsMapBuilt())
            {
                _root.NotifyUpdating(_name);
                upgrader.OnOpen = new IntEvent(_root.NotifyOpen);
                upgrader.OnStep = new VoidEvent(_root.NotifyStep);
                upgrader.OnClose = new VoidEvent(_root.NotifyClose);
                count = upgrader.UpgradeTables(tables);
            }

            return count;
        }

        /// <summary>
        /// Upgrade the menu configuration files to the new menu format.
        /// </summary>
        /// <returns>Number of updated records</returns>
        public int ConvertMenuConfigs()
        {
            Logger.CurrentProject = _name;
            // Works from the connection's folder path rather than the connection, sends no
            // progress notifications and does not check Abort.
            MenuConfiguration mc = new MenuConfiguration(_connection.Path);

            int nrUpdated = mc.Upgrade();
            
            return nrUpdated;
        }

        /// <summary>
        /// Upgrade the users and users_hist table to the new user roles flat file format.
        /// </summary>
        /// <returns>Number of updated records</returns>
        public int UpgradeUsersToUserRoles()
        {
            int makeChanges = 0;

            UsersTable usersTable = new UsersTable(_connection);

            // Without user security information the method returns 0 and sends no notifications.
            if (usersTable.HasUserSecurityInformation)
            {
                RolesTable rolesTable = new RolesTable(_connection);
                UsersUpdater updater = new UsersUpdater(usersTable, rolesTable);

                _root.NotifyOpen(usersTable.Count);
                updater.OnStep = new VoidEvent(_root.NotifyStep);
                _root.NotifyUpdating(_name);
                Int16 projectOID = GetProjectOID(_connection.Path);
                // Example: a project OID of 12 gives the table name "P12_Role".
                string tmpHistDBFName = "P" + projectOID + "_Role";
                makeChanges = updater.Upgrade(tmpHistDBFName);
                _root.NotifyClose();
            }

            return makeChanges;
        }
    }
}
