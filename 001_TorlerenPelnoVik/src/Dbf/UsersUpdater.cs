using System;
using System.Collections.Generic;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Dbf
{
    //
    // Upgrade a Users dictionary to migrate passwords to role-based privilege assignment.
    //
    public class UsersUpdater
    {
        // Storage
        UsersTable _usersTable;
        RolesTable _rolesTable;

        // Callback
        public VoidEvent OnStep { get; set; }

        //
        // Constructor
        //
        public UsersUpdater(UsersTable usersTable, RolesTable rolesTable)
        {
            _usersTable = usersTable;
            _rolesTable = rolesTable;
        }

        //
        // Update passwords to have references to privileges.
        // Returns number of rows converted.
        //
        public int Upgrade(string rolePrefix)
        {
            // Gather list of users converted
            List<UsersRow> convertedUsers = new List<UsersRow>();
            // Rows are collected and removed after the scan because changing the users table while
            // enumerating it would break the loop.
            List<UsersRow> deleteusers = new List<UsersRow>();

            // Scan through users with NO roles
            foreach (UsersRow user in _usersTable)
            {
                // Process empty role
                if (user.Roles == "")
                {
                    // Notify
                    NotifyStep();

                    // Comparison
                    RolesRow role = FindRoleFromUser(user);

                    // Need a new one?
                    if (role == null)
                    {
                        // Roles are created only when no existing role has identical privileges,
                        // so users with the same rights share one role.
                        role = CreateRoleFromUser(user, rolePrefix);
                        // Adding the role now lets the next user in the scan match it and lets the
                        // next number count it.
                        _rolesTable.Add(role);
                    }

                    // Add proper user to list
                    convertedUsers.Add(GetUpdatedUserRow(user, role));
                    deleteusers.Add(user);
                }
            }

            // Remove the old users
            foreach (UsersRow user in deleteusers)
            {
                // Each converted user is replaced by a fresh row rather than edited in place, then
                // re-added below with its role set.
                _usersTable.Remove(user);
            }

            // Add updated users
            foreach (UsersRow user in convertedUsers)
            {
                // Append to users table
                _usersTable.Add(user);
            }

            // Save results
            _usersTable.Update();
            // Users are saved before roles; a failure between the two leaves users referring to
            // roles not yet stored.
            _rolesTable.Update();

            // Return number promoted
            return convertedUsers.Count;
        }

        //
        // From details of user, populate a user row
        //
        private UsersRow GetUpdatedUserRow(UsersRow usersRow, RolesRow rolesRow)
        {
            UsersRow target = _usersTable.NewRow();

            target.Name = usersRow.Name;
            target.Full_Name = usersRow.Full_Name;
            target.Password = usersRow.Password;
            target.Type = usersRow.Type;
            target.Comment = usersRow.Comment;
            // The user keeps its name, password and type and now carries only the role name;
            // privileges live on the role.
            target.Roles = rolesRow.Name;

            return target;
        }

        //
        // Create a role holding the privileges of the user
        //
        private RolesRow CreateRoleFromUser(UsersRow usersRow, string rolePrefix)
        {
            // Add a reference
            RolesRow target = _rolesTable.NewRow();

            target.Name = rolePrefix + GetNextRoleNumber(rolePrefix);
            target.Priv_g = usersRow.Priv_g;
            target.Priv_1 = usersRow.Priv_1;
            target.Priv_2 = usersRow.Priv_2;
            target.Priv_3 = usersRow.Priv_3;
            target.Priv_4 = usersRow.Priv_4;
            target.Priv_5 = usersRow.Priv_5;
            target.Priv_6 = usersRow.Priv_6;
            target.Priv_7 = usersRow.Priv_7;
            target.Priv_8 = usersRow.Priv_8;
            target.Access = usersRow.Access;
            target.Entry_Func = usersRow.Entry_Func;
            target.Exit_Func = usersRow.Exit_Func;
            target.Comment = Resources.GeneratedRoleComment;

            // Return results
            return target;
        }

        //
        // Find existing role equivalent to supplied user
        //
        private RolesRow FindRoleFromUser(UsersRow usersRow)
        {
            // Locate role, if exists
            foreach (RolesRow roleRow in _rolesTable)
            {
                // Function names compare case-insensitively but privileges and access exactly, so
                // the first role matching all of them is reused.
                if (
                    (roleRow.Priv_g == usersRow.Priv_g) &&
                    (roleRow.Priv_1 == usersRow.Priv_1) &&
                    (roleRow.Priv_2 == usersRow.Priv_2) &&
                    (roleRow.Priv_3 == usersRow.Priv_3) &&
                    (roleRow.Priv_4 == usersRow.Priv_4) &&
                    (roleRow.Priv_5 == usersRow.Priv_5) &&
                    (roleRow.Priv_6 == usersRow.Priv_6) &&
                    (roleRow.Priv_7 == usersRow.Priv_7) &&
                    (roleRow.Priv_8 == usersRow.Priv_8) &&
                    (roleRow.Access == usersRow.Access) &&
                    (String.Compare(roleRow.Entry_Func, usersRow.Entry_Func, true) == 0) &&
                    (String.Compare(roleRow.Exit_Func, usersRow.Exit_Func, true) == 0))
                {
                    return roleRow;
                }
            }

            // Return nothing
            return null;
        }

        //
        // Return next number for prefix
        //
        private int GetNextRoleNumber(string rolePrefix)
        {
            // Scan roles table
            int number = 0;
            foreach (RolesRow row in _rolesTable)
            {
                // Test name
                string name = row.Name;
                // Names are matched case-insensitively against the prefix, so a prefix of "Role"
                // also counts "ROLE7".
                if (!name.StartsWith(rolePrefix, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                // Try convert number
                int test;
                try
                {
                    // A suffix that is not a number is skipped; an empty suffix, where the name
                    // equals the prefix, also throws a format error and is skipped.
                    test = Convert.ToInt32(name.Substring(rolePrefix.Length));
                }
                catch(System.FormatException)
                {
                    continue;
                }

                if (test > number)
                    number = test;
            }
            // Next number is one past the highest found, e.g. Role3 and Role7 give 8; with none
            // found it gives 1.
            return ++number;
        }

        //
        // Report progress
        //
        void NotifyStep() { if (OnStep != null) OnStep(); }
    }
}
