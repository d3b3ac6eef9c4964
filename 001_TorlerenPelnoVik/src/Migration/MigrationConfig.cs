/*
 * Parses command-line arguments into migration flags, an ini path and a project name. Each
 * argument that starts with '/' is a switch: its text after the slash is lowercased and matched
 * against the option constants. Unknown switches are ignored, and a switch that starts with
 * "project" sets the project name from the text after its first colon. The first argument without
 * a slash becomes IniPath and any later ones are ignored. Flags are only ever set to true while
 * parsing, so repeated or combined switches add up.
 */
using System;
using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Scope = "member", Target = "Torleren.PelnoVik.Migration.MigrationConfig.ProcessNonIniArgument(System.String):System.Void")]

namespace Torleren.PelnoVik.Migration
{
    /// <summary>
    /// Class to encapsulate all migration configuration options.
    /// </summary>
    public class MigrationConfig
    {
        /// <summary>
        /// Switch text is lowercased before matching, so these constants must stay in lowercase.
        /// </summary>
        private const string ALL_OPTION = "all";
        private const string SILENT_OPTION = "silent";
        private const string PROJECT_OPTION = "project";
        private const string APPEND_TO_LOG_FILE_OPTION = "append_to_log";
        private const string CREATE_ROLES_FROM_USER_INFO_OPTION = "roles_from_user";
        private const string COPY_XP_STYLE_MENU_OPTION = "copy_xp";
        private const string MIGRATE_INCLUDED_PROJECTS_OPTION = "migrate_include";
        private const string REMOVE_OBSOLETE_DEVICES_OPTION = "remove_obsolete";
        private const string UPGRADE_PERIOD_STRINGS_OPTION = "upgrade_period";

        public MigrationConfig(string[] args)
        {
            // Only a null array is rejected here; each element must also be non-empty, because
            // ProcessArguments reads arg[0].
            if (args == null)
                throw new ArgumentNullException("args");

            // Both start as empty strings so that the IsNullOrEmpty check lets the first path
            // argument win and no property reads as null.
            IniPath = string.Empty;
            this.Project = string.Empty;
            ProcessArguments(args);
        }

        private void ProcessArguments(string[] args)
        {
            for (int index = 0; index < args.Length; index++)
            {
                string arg = args[index];

                if (arg[0] == '/')
                {// command switch
                    // A bare "/" is ignored.
                    if (arg.Length > 1)
                        ProcessNonIniArgument(arg.Substring(1));
                }
                else if (string.IsNullOrEmpty(IniPath))
                {
                    // the first arg not begin with '/' is treated as ini path
                    IniPath = arg;
                }
            }
        }

        private void ProcessNonIniArgument(string arg)
        {
            switch (arg.ToLowerInvariant())
            {
                case ALL_OPTION:
                    // "/all" sets every flag except Silent and UpgradePeriodStrings, which need
                    // their own switches.
                    SetAll();
                    break;

                case APPEND_TO_LOG_FILE_OPTION:
                    AppendToLogFile = true;
                    break;

                case CREATE_ROLES_FROM_USER_INFO_OPTION:
                    CreateRolesFromUserInfo = true;
                    break;

                case COPY_XP_STYLE_MENU_OPTION:
                    CopyXPStyleMenu = true;
                    break;

                case MIGRATE_INCLUDED_PROJECTS_OPTION:
                    MigrateIncludedProjects = true;
                    break;

                case REMOVE_OBSOLETE_DEVICES_OPTION:
                    RemoveObsoleteDevices = true;
                    break;

                case SILENT_OPTION:
                    Silent = true;
                    break;

                case UPGRADE_PERIOD_STRINGS_OPTION:
                    UpgradePeriodStrings = true;
                    break;

                default:
                    // Only the first seven characters are compared, so "/Project:Plant1" and
                    // "/projectX:Plant1" both match. Splitting into at most two parts keeps later
                    // colons, so "project:a:b" sets Project to "a:b".
                    if (string.Compare(PROJECT_OPTION, 0,
                        arg, 0, PROJECT_OPTION.Length, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        //project switch
                        string[] tokens = arg.Split(new char[] {':'}, 2);
                        string projectName = tokens.Length > 1 ? tokens[1] : null;
                        // "/project" and "/project:" leave Project unchanged.
                        if (!string.IsNullOrEmpty(projectName))
                            Project = projectName;
                    }
                    break;
            }
        }

        private void SetAll()
        {
            AppendToLogFile = true;
            CreateRolesFromUserInfo = true;
            CopyXPStyleMenu = true;
            MigrateIncludedProjects = true;
            RemoveObsoleteDevices = true;
        }

        public bool Silent { get; private set; }

        public bool AppendToLogFile { get; private set; }

        public bool CreateRolesFromUserInfo { get; private set; }

        public bool CopyXPStyleMenu { get; private set; }

        /// <summary>
        /// Unlike the other flags, MigrateIncludedProjects and Project have public setters and can
        /// be changed after parsing.
        /// </summary>
        public bool MigrateIncludedProjects { get; set; }

        public bool RemoveObsoleteDevices { get; private set; }

        public bool UpgradePeriodStrings { get; private set; }

        /// <summary>
        /// Stays empty when every argument is a switch.
        /// </summary>
        public string IniPath { get; private set; }

        public string Project {get; set;}
    }
}
