/*
 * Holds the top-level state of a migration run: a case-insensitive map of projects keyed by name,
 * a shared UnitMap and the main Project built in the constructor. Each Process method logs its
 * step under the main project's name, then walks the projects in sorted name order, raises
 * OnProject for each, and sums the counts returned by one Project conversion. Setting Abort ends a
 * pass before the next conversion. The Notify methods guard each callback against null, so
 * listeners are optional.
 */
using System;
using System.Collections.Generic;
using Torleren.PelnoVik.Dbf;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Migration
{
    //
    // Top entry
    //
    internal class ProjectRoot
    {
        private UnitMap _units;
        /// <summary>
        /// Read by every Process loop once per project, so setting it mid-pass stops that pass but
        /// not later calls unless it is still set.
        /// </summary>
        private bool _abort;

        // Informational
        private SortedDictionary<string,Project> _projects;
        /// <summary>
        /// Its name is what each pass sets as Logger.CurrentProject before logging.
        /// </summary>
        private Project _main;
        public UnitMap Units { get { return _units; } }
        public bool Abort { 
            get { return _abort; } 
            set { _abort = value; }
        }
        public SortedDictionary<string, Project> Projects { get { return _projects; } }

        // Callbacks
        public StringEvent OnProject;
        /// <summary>
        /// Inside this class IntEvent and VoidEvent resolve to the nested delegates declared at the
        /// bottom, not to the namespace-level ones of the same names.
        /// </summary>
        public IntEvent OnOpen;
        public VoidEvent OnStep;
        public StringEvent OnUpdating;
        public VoidEvent OnClose;

        public ProjectRoot(string name, bool migrateIncludeProjects)
        {
            // Keyed case-insensitively by current culture, so names differing only in case share
            // one entry, and values iterate in sorted name order.
            _projects = new SortedDictionary<string, Project>(StringComparer.CurrentCultureIgnoreCase);
            _units = new UnitMap();
            // Built last, after _projects and _units exist, because it is handed this root.
            _main = new Project(name, this, migrateIncludeProjects);
        }
        /// <summary>
        /// Each Notify method raises its callback only when one is attached.
        /// </summary>
        public void NotifyProject(string name) { if (OnProject != null) OnProject(name); }
        public void NotifyOpen(int records) { if (OnOpen != null) OnOpen(records); }
        public void NotifyStep() { if (OnStep != null) OnStep(); }
        public void NotifyUpdating(string name) { if (OnUpdating != null) OnUpdating(name); }
        public void NotifyClose() { if (OnClose != null) OnClose(); }
        public int ProcessVariables()
        {
            // Report action
            Logger.CurrentProject = _main.Name;
            Logger.Log("", Resources.LogFunctionProcessingVariables);

            // Perform action
            int count = 0;
            foreach (Project project in _projects.Values)
            {
                NotifyProject(project.Name);
                // The project is announced before the abort check, so a listener that sets Abort
                // from OnProject stops the pass before that project converts, and its count is
                // left out.
                if (_abort) break;
                count += project.ConvertMemVar2LocVar();
            }
            // Example: project counts 3 and 2 give 5; with no projects, or Abort already set, the
            // result is 0.
            return count;
        }
        public int ProcessUnits()
        {
            // Report action
            Logger.CurrentProject = _main.Name;
            Logger.Log("", Resources.LogFunctionProcessingUnits);

            // Perform action
            int count = 0;
            foreach (Project project in _projects.Values)
            {
                NotifyProject(project.Name);
                if (_abort) break;
                count += project.DeleteUnits();
            }
            return count;
        }
        public int ProcessMenuConfigs()
        {
            // Report action
            Logger.CurrentProject = _main.Name;
            Logger.Log("", Resources.LogFunctionProcessingMenus);

            // Perform action
            int count = 0;
            foreach (Project project in _projects.Values)
            {
                NotifyProject(project.Name);
                if (_abort) break;
                count += project.ConvertMenuConfigs();
            }
            return count;
        }
        public int ProcessUsers()
        {
            // Report action
            Logger.CurrentProject = _main.Name;
            Logger.Log("", Resources.LogFunctionProcessingUsers);

            // Perform action
            int count = 0;
            foreach (Project project in _projects.Values)
            {
                NotifyProject(project.Name);
                if (_abort) break;
                count += project.UpgradeUsersToUserRoles();
            }
            return count;
        }
        public int ProcessPeriods()
        {
            // Report action
            Logger.CurrentProject = _main.Name;
            Logger.Log("", Resources.LogFunctionProcessingPeriods);

            // Perform action
            int count = 0;
            foreach (Project project in _projects.Values)
            {
                NotifyProject(project.Name);
                if (_abort) break;
                count += project.UpgradePeriods();
            }
            return count;
        }
    
        // Delegates
        public delegate void IntEvent(int param);
        public delegate void StringEvent(string param);
        public delegate void VoidEvent();
    }
}
