/*
 * Lets the user pick a project from the master table, set migration options with checkboxes and
 * run the migration, either interactively or unattended in silent mode. The constructor titles the
 * form, adjusts the period option by culture and fills and preselects the project list. Load then
 * applies the configuration to the checkboxes and may reselect the project, and in silent mode
 * Shown runs Migrate and closes the form. Migrate reads the checkboxes as its only option state,
 * opens the Logger, shows a ProgressForm and passes progress and abort state between that form and
 * a ProjectRoot through callbacks. It then runs the enabled processing steps in a fixed order and
 * reports the counts.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Torleren.PelnoVik.Dbf;

namespace Torleren.PelnoVik.Migration
{
    /// <summary>
    /// Migration main form.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Help topic ID.
        /// </summary>
        private const string HELP_TOPIC_ID = "12840";

        /// <summary>
        /// Help file name.
        /// </summary>
        private const string HELP_FILE_NAME = "PelnoVik.chm";

        /// <summary>
        /// A form for showing task progress.
        /// </summary>
        private ProgressForm _progressForm;

        /// <summary>
        /// Help file path.
        /// </summary>
        private string _helpFilePath;

        /// <summary>
        /// Create and initialize main form.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            var thisProductVersion = new System.Version(Application.ProductVersion);

            this.Text += string.Format(" {0}.{1}",
                thisProductVersion.Major,
                thisProductVersion.Minor);
            detectPeriodUpgradeCompatibility();

            InitProjectList();
        }


        private void detectPeriodUpgradeCompatibility()
        {
            // Only French or German cultures change the period option, turning it on and making it
            // visible; any other culture leaves the designer state, which is unchecked.
            if (System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "fr" ||
                System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName == "de")
            {
                checkUpgradePeriods.Checked = true;
                checkUpgradePeriods.Visible = true;
            }
        }

        /// <summary>
        /// Initialize project combo box by master.dbf.
        /// </summary>
        private void InitProjectList()
        {
            // Rows for which IsSystemOrInclude is true are left out, so only those projects can be
            // chosen; the combo is sorted, so table order does not matter.
            var master = new MasterTable();

            foreach (MasterRow row in master)
            {
                if (!row.IsSystemOrInclude())
                {
                    comboProjects.Items.Add(row.Name);
                }
            }
            // FindStringExact returns -1 when the last database is not in the list, which leaves
            // nothing selected.
            comboProjects.SelectedIndex = comboProjects.FindStringExact(
                                                        TorlerenIni.LastDatabase);
        }

        /// <summary>
        /// Project comboBox selection changed event handler.
        /// Enable migrate button.
        /// </summary>
        private void cmbProjects_SelectedIndexChanged(object sender,
                                                      EventArgs e)
        {
            // Any selection change enables migration; nothing in this class disables the button
            // again.
            buttonMigrate.Enabled = true;
        }

        /// <summary>
        /// Close button click event handler. Close main form.
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Helper function to do a divide on a size type.
        /// </summary>
        /// <param name="size">Size to divide.</param>
        /// <param name="divisor">Divisor.</param>
        /// <returns>Divided size</returns>
        private static Size Divide(Size size, int divisor)
        {
            // Integer division truncates each dimension, e.g. (301, 151) / 2 gives (150, 75).
            return new Size(size.Width / divisor, size.Height / divisor);
        }

        /// <summary>
        /// Migrate button click event handler. Start migration work.
        /// </summary>
        private void buttonMigrate_Click(object sender, EventArgs e)
        {
            Migrate();
        }

        /// <summary>
        /// Help file path, built from the bin path at first call.
        /// </summary>
        private string HelpFilePath
        {
            get
            {
                // Built once and cached; the bin path is concatenated directly, so it must end
                // with a separator for the result to name the file inside it.
                if (_helpFilePath == null)
                {
                    _helpFilePath = TorlerenIni.BinPath + HELP_FILE_NAME;
                }
                return _helpFilePath;
            }
        }

        /// <summary>
        /// Help button click event handler. Shows help.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // A null parent is passed; a failure, such as a missing help file, is caught below
                // and shown as an error message.
                Help.ShowHelp(null, HelpFilePath, HelpNavigator.TopicId,
                           HELP_TOPIC_ID);
            }
            catch (Exception ex)
            {
                UserMessageBox.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// In silent mode, make the main form inivisible.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Silent mode first clears every option so that ApplyOptions below leaves checked only
            // those the configuration turns on; interactive runs keep the designer defaults plus
            // whatever the configuration adds.
            if (Program.Configuration.Silent)
            {
                Visible = false;
                ShowInTaskbar = false;
                WindowState = FormWindowState.Minimized;
                checkAppendLog.Checked = false;
                checkRemoveDevice.Checked = false;
                checkUpgradeUsers.Checked = false;
                checkUpgradeMenus.Checked = false;
                migrateIncludedProjects.Checked = false;
                checkUpgradePeriods.Checked = false;
            }

            ApplyOptions();
            
            // A configured project overrides the constructor's last-database choice; if it is not
            // in the list the selection becomes -1, which Migrate reports in silent mode as an
            // invalid project name.
            if (!string.IsNullOrEmpty(Program.Configuration.Project))
            {
                comboProjects.SelectedIndex =
                    comboProjects.FindStringExact(Program.Configuration.Project);
            }
        }

        /// <summary>
        /// In silent mode, start migration and close main form after that.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            if (Program.Configuration.Silent)
            {
                // Migrate runs synchronously on the UI thread, so Close is reached only after
                // migration and its final message box finish.
                Migrate();
                Close();
            }
        }

        /// <summary>
        /// This is a workaround for the main form shows when progress bar
        /// refresh in minimized silent mode.
        /// </summary>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            if (Program.Configuration.Silent)
            {
                // Hides the form again each time it is activated, since hiding it once in Load
                // does not keep it hidden.
                Visible = false;
            }
        }
        
        /// <summary>
        /// Main migration work.
        /// </summary>
        private void Migrate()
        {
            Cursor cursor;
            int projectsProcessed;
            int usersProcessed;
            int devicesProcessed;
            int periodsProcessed;
            int recordsTotal;
            string message;
            
            // Copying menus together with included projects needs confirmation; Cancel returns
            // before the logger or progress form are created.
            if (checkUpgradeMenus.Checked && migrateIncludedProjects.Checked)
            {
                if (UserMessageBox.ShowWarning(Migration.Properties.Resources.IncludedMenusWarning)
                   == DialogResult.Cancel)
                {
                    return;
                }
            }

            try
            {
                // The cursor is saved before anything can throw inside this block, so the finally
                // below can always restore it.
                cursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                // The append option decides whether the log file is extended or started afresh.
                Logger.Open(checkAppendLog.Checked);
                // A new progress form is made for each run and disposed in the finally, so it is
                // never reused across runs.
                _progressForm = new ProgressForm();

                try
                {
                    // Silent runs record their effective options in the log; the early return
                    // below still passes through the finally, so the logger is closed and the
                    // never-shown progress form disposed.
                    if (Program.Configuration.Silent)
                    {
                        Logger.Log("", "Info",
                            "====== Silent Mode Parameters ======");
                        Logger.Log("", "Info",
                            "Remove obsolete devices: " +
                            checkRemoveDevice.Checked);
                        Logger.Log("", "Info",
                            "Upgrade periods: " +
                            checkUpgradePeriods.Checked);
                        Logger.Log("", "Info",
                            "Append to log file: " +
                            checkAppendLog.Checked);
                        Logger.Log("", "Info",
                            "Create roles from user info: " +
                            checkUpgradeUsers.Checked);
                        Logger.Log("", "Info",
                            "Copy XP style menus: " +
                            checkUpgradeMenus.Checked);
                        Logger.Log("", "Info",
                            "Migrate included projects: " +
                            migrateIncludedProjects.Checked);
                        Logger.Log("", "Info",
                            "====================================");
                        if (checkUpgradeMenus.Checked && migrateIncludedProjects.Checked)
                        {
                            Logger.Log("", "Warning",
                                Migration.Properties.Resources.IncludedMenusWarning);
                        }
                        if (comboProjects.SelectedItem == null)
                        {
                            Logger.Log("", "Error",
                                "Invalid project name: \"" +
                                Program.Configuration.Project + "\"");
                            return;
                        }
                    }

                    _progressForm.Show(this);
                    // Centres the progress form over this form, e.g. this form at (100, 50) sized
                    // 400x300 and a 300x100 progress form gives (100, 50) + (50, 100) = (150,
                    // 150).
                    _progressForm.Location = Location + Divide(Size - _progressForm.Size, 2);
                    _progressForm.TaskText = Migration.Properties.Resources.LoadingProjects;

                    var rootProject = new ProjectRoot((string)comboProjects.SelectedItem,
                                                      migrateIncludedProjects.Checked);

                    // Most callbacks copy the progress form's Abort flag into the root project;
                    // StatusText and Step call Application.DoEvents, which lets a click on the
                    // abort button be processed between records.
                    rootProject.OnProject = delegate(string name)
                    {
                        _progressForm.StatusText = name;
                        rootProject.Abort = _progressForm.Abort;
                    };
                    rootProject.OnOpen = delegate(int records)
                    {
                        _progressForm.Maximum = records;
                        rootProject.Abort = _progressForm.Abort;
                    };
                    rootProject.OnStep = delegate()
                    {
                        _progressForm.Step();
                        rootProject.Abort = _progressForm.Abort;
                    };
                    rootProject.OnUpdating = delegate(string projectName)
                    {
                        _progressForm.StatusText =
                            projectName + Migration.Properties.Resources.Updating;
                        rootProject.Abort = _progressForm.Abort;
                    };
                    // Only clears the status text; unlike the other callbacks it does not copy the
                    // abort flag.
                    rootProject.OnClose = delegate()
                    {
                        _progressForm.StatusText = "";
                    };

                    _progressForm.TaskText = Migration.Properties.Resources.ProcessingVariable;
                    // Variables are always processed, and their record count is what the summary
                    // reports as the total.
                    recordsTotal = rootProject.ProcessVariables();

                    // Counters start at zero so that steps switched off report 0 in the summary.
                    projectsProcessed = 0;
                    devicesProcessed = 0;
                    usersProcessed = 0;
                    if (checkRemoveDevice.Checked)
                    {
                        _progressForm.TaskText = Migration.Properties.Resources.ProcessingDevices;
                        devicesProcessed = rootProject.ProcessUnits();
                    }
                    periodsProcessed = 0;
                    if(checkUpgradePeriods.Checked)
                    {
                        _progressForm.TaskText = Migration.Properties.Resources.ProcessingPeriods;
                        periodsProcessed = rootProject.ProcessPeriods();
                    }
                    if (checkUpgradeUsers.Checked)
                    {
                        _progressForm.TaskText = Migration.Properties.Resources.ProcessingUsers;
                        usersProcessed = rootProject.ProcessUsers();
                    }
                    if (checkUpgradeMenus.Checked)
                    {
                        _progressForm.TaskText = Migration.Properties.Resources.ProcessingMenus;
                        projectsProcessed = rootProject.ProcessMenuConfigs();
                    }

                    // Clears the current project so the closing log entries are not attributed to
                    // the last processed project.
                    Logger.CurrentProject = "";

                    if (_progressForm.Abort)
                    {
                        Logger.Log("",
                                   Migration.Properties.Resources.LogFunctionAborted);
                        message = Migration.Properties.Resources.ConvertAbortMessage;
                    }
                    else
                    {
                        Logger.Log("",
                                   Migration.Properties.Resources.LogFunctionSucceeded);
                        message = Migration.Properties.Resources.ConvertSuccessMessage;
                    }
                    // Arguments are positional: {0} records, {1} devices, {2} users, {3} projects
                    // from the menu step, {4} periods and {5} the log path, so both message
                    // resources must use these indices.
                    UserMessageBox.ShowInfo(string.Format(message,
                                                          recordsTotal,
                                                          devicesProcessed,
                                                          usersProcessed,
                                                          projectsProcessed,
                                                          periodsProcessed,
                                                          Logger.FilePath));
                }
                catch (Exception ex)
                {
                    // The exception is logged while the logger is still open; it is then rethrown
                    // so that the finally runs and the outer handler shows it to the user.
                    Logger.Log("", "Exception", ex.Message);
                    throw ex;
                }
                finally
                {
                    // Runs on success, early return and exception alike, closing the log,
                    // restoring the cursor and disposing the progress form.
                    Logger.Close();
                    Cursor.Current = cursor;
                    _progressForm.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the whole run ends here as an error box, including one thrown
                // by Logger.Open before the inner try.
                UserMessageBox.ShowError(ex.Message);
            }
        }

        private void ApplyOptions()
        {
            // Each option can only be switched on here, never off; clearing is done only by the
            // silent-mode branch of Load.
            if (Program.Configuration.AppendToLogFile)
            {
                checkAppendLog.Checked = true;
            }
            if (Program.Configuration.RemoveObsoleteDevices)
            {
                checkRemoveDevice.Checked = true;
            }
            if (Program.Configuration.CreateRolesFromUserInfo)
            {
                checkUpgradeUsers.Checked = true;
            }
            if (Program.Configuration.CopyXPStyleMenu)
            {
                checkUpgradeMenus.Checked = true;
            }
            if (Program.Configuration.MigrateIncludedProjects)
            {
                migrateIncludedProjects.Checked = true;
            }
            if (Program.Configuration.UpgradePeriodStrings)
            {
                checkUpgradePeriods.Checked = true;
            }
        }
    }
}
