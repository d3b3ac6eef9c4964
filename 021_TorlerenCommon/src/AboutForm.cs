/*
 * Shows a resizable About dialog whose two-column list holds build and runtime details. The
 * constructor builds the controls and then fills the list, so the rows exist before the form is
 * shown. Derived dialogs add more rows through the AddVersionInfo overloads, which write to the
 * same list through the AboutListView property. Whether the diagnostics button is visible, and the
 * address it opens, come from virtual properties read at load time and on click, so subclasses
 * change them by overriding. The diagnostics button hands the address to the shell, and the OK
 * button closes the form.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.IO;

using Torleren.Common.Globalization;

namespace Torleren.Common
{
    /// <summary>
    /// Provides an About dialog.
    /// </summary>
    public class AboutForm : VelleliaFormBase
    {
        #region Fields

        /// <summary>
        /// Controls are created and wired to their click handlers in InitializeComponent;
        /// subclasses can also reach the list view through AboutListView.
        /// </summary>
        private Button okButton;
        private ListView aboutListView;
        private Label etchLabel;
		private Label warningLabel;
        private ColumnHeader ComponentColumn;
        private ColumnHeader VersionColumn;
        private Button diagnosticsButton;
        private Container components = null;

        #endregion
        
        #region Constructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutForm"/> class.
        /// </summary>
        public AboutForm()
        {
            // The order matters because the controls must exist before PopulateVersionInformation
            // writes rows and labels into them. Since PopulateVersionInformation is virtual and
            // called here, an override runs before the deriving class's own constructor body.
            InitializeComponent();
            PopulateVersionInformation();
        }
        
        #endregion

        #region Protected Properties
        
        /// <summary>
        /// Gets the ListView used in this dialog.
        /// </summary>
        protected ListView AboutListView
        {
            get { return aboutListView; }
        }

        /// <summary>
        /// Gets a value indicating whether the diagnostics button should be visible.
        /// </summary>
        protected virtual bool DiagnosticsButtonVisible
        {
            // Subclasses can override this value; OnLoad applies it to the button, not the
            // constructor.
            get { return true; }
        }

        /// <summary>
        /// Gets the diagnostics URI.
        /// </summary>
        protected virtual Uri DiagnosticsUri
        {
            // A new Uri is built on each read, and OnDiagnosticsButtonClick passes its string form
            // to the shell.
            get { return new Uri("http://localhost/Vellelia/Diagnostics/default.aspx"); }
        }

        #endregion
               
        #region Protected Methods
        
        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Runs after the base load handling, so a subclass override of
            // DiagnosticsButtonVisible decides the final visibility.
            diagnosticsButton.Visible = DiagnosticsButtonVisible;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Protected Virtual Methods

        /// <summary>
        /// Populates the version information.
        /// </summary>
        protected virtual void PopulateVersionInformation()
        {
            // In design mode nothing here runs, which leaves the designer's title, the label text
            // and an empty list.
            if (!DesignMode)
            {
                // The title and warning text come from localized resources looked up by these
                // keys.
                this.Text = AssemblyResources.GetString("Torleren.Common.AboutForm.AboutVellelia");
                this.warningLabel.Text = AssemblyResources.GetString("Torleren.Common.AboutForm.WarningLabel");

                // Sets the principal policy for the whole application domain, and must come before
                // the next line so the current thread's principal resolves as a Windows principal.
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                // The cast gives null when the identity is not a Windows identity; that case is
                // shown below as the localized anonymous text.
                WindowsIdentity loggedInAs = Thread.CurrentPrincipal.Identity as WindowsIdentity;

                // Each row holds the localized label in the first column, the value in the second,
                // and image index 0; rows appear in the order they are added.
                ListViewItem item = new ListViewItem(
                    new string[] {
                        AssemblyResources.GetString("Torleren.Common.AboutForm.BuildType"),
                        TimeBomb.BuildType.ToString()
                    },
                    0);
                AboutListView.Items.Add(item);

                // The expiration row is added only for nightly builds, so release builds show one
                // row fewer.
                if (TimeBomb.BuildType == BuildType.Nightly)
                {
                    item = new ListViewItem(
                        new string[] {
                                        AssemblyResources.GetString("Torleren.Common.AboutForm.ExpirationDate"),
                                        TimeBomb.ExpirationDate.ToString() },
                        0);
                    AboutListView.Items.Add(item);
                }

                item = new ListViewItem(
                    new string[] {
                        AssemblyResources.GetString("Torleren.Common.AboutForm.LoggedInAs"),
                        loggedInAs == null ? AssemblyResources.GetString("Torleren.Common.AboutForm.Anonymous") : loggedInAs.Name },
                    0);
                aboutListView.Items.Add(item);

                item = new ListViewItem(
                    new string[] {
                        AssemblyResources.GetString("Torleren.Common.AboutForm.dotNETCLR"),
                        Environment.Version.ToString() },
                    0);
                aboutListView.Items.Add(item);

                // This framework version comes from VelleliaEnvironment and is separate from the
                // CLR version on the row above.
                item = new ListViewItem(new string[] {
                        AssemblyResources.GetString("Torleren.Common.AboutForm.dotNETFramework"),
                        VelleliaEnvironment.NetFrameworkVersion.ToString() },
                    0);
                aboutListView.Items.Add(item);

                item = new ListViewItem(new string[] {
                        AssemblyResources.GetString("Torleren.Common.AboutForm.OSVersion"),
                        Environment.OSVersion.ToString() },
                    0);
                aboutListView.Items.Add(item);

                item = new ListViewItem(new string[] {
                        AssemblyResources.GetString("Torleren.Common.AboutForm.MachineName"),
                        Environment.MachineName },
                    0);
                aboutListView.Items.Add(item);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Adds a row to the list of assembly version info items.
        /// </summary>
        /// <param name="entryAssembly">The entry assembly.</param>
        /// <param name="label">The label.</param>
        protected void AddVersionInfo(Assembly entryAssembly, string label)
        {
            // A null assembly adds no row and raises no error.
            if (entryAssembly != null)
            {
                // Uses the version from the assembly name, so the row shows dotted parts such as
                // 2.1.0.5.
                Version version = entryAssembly.GetName().Version;
                
                ListViewItem item = new ListViewItem(
                    new string[] { label, version.ToString() }, 
                    0);
                
                AboutListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Adds a row to the list of assembly version info items.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="label">The label.</param>
        protected void AddVersionInfo(string filePath, string label)
        {
            // A missing path adds no row; otherwise the file's version resource supplies the text,
            // which can differ from its assembly version.
            if (File.Exists(filePath))
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(filePath);
                
                ListViewItem item = new ListViewItem(
                    new string[] { label, fileVersion.FileVersion },
                    0);

                AboutListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Called when the diagnostics button is clicked.
        /// </summary>
        protected virtual void OnDiagnosticsButtonClick()
        {
            // Shell execution lets the system open the address with its registered handler instead
            // of treating it as an executable path.
            Process diagnostics = new Process();
            diagnostics.StartInfo = new ProcessStartInfo(DiagnosticsUri.ToString());
            diagnostics.StartInfo.UseShellExecute = true;
            diagnostics.Start();
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Handles the Click event of the okButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void okButton_Click(object sender, EventArgs e)
        {
            // The button's DialogResult is Cancel, so a caller of ShowDialog gets Cancel when this
            // button closes the form.
            Close();
        }

        /// <summary>
        /// Handles the Click event of the diagnosticsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void diagnosticsButton_Click(object sender, EventArgs e)
        {
            // Goes through the virtual method so that subclasses can replace what a click does.
            OnDiagnosticsButtonClick();
        }
        
        #endregion
        
        #region Windows Form Designer generated code
        
        /// <summary>
        /// Initialize the fields for the designer.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            this.okButton = new System.Windows.Forms.Button();
            this.aboutListView = new System.Windows.Forms.ListView();
            this.ComponentColumn = new System.Windows.Forms.ColumnHeader();
            this.VersionColumn = new System.Windows.Forms.ColumnHeader();
            this.etchLabel = new System.Windows.Forms.Label();
            this.warningLabel = new System.Windows.Forms.Label();
            this.diagnosticsButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Name = "okButton";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // aboutListView
            // 
            this.aboutListView.AllowColumnReorder = true;
            resources.ApplyResources(this.aboutListView, "aboutListView");
            this.aboutListView.BackColor = System.Drawing.SystemColors.Window;
            this.aboutListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.ComponentColumn,
            this.VersionColumn});
            this.aboutListView.FullRowSelect = true;
            this.aboutListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.aboutListView.Name = "aboutListView";
            this.aboutListView.UseCompatibleStateImageBehavior = false;
            this.aboutListView.View = System.Windows.Forms.View.Details;
            // 
            // ComponentColumn
            // 
            resources.ApplyResources(this.ComponentColumn, "ComponentColumn");
            // 
            // VersionColumn
            // 
            resources.ApplyResources(this.VersionColumn, "VersionColumn");
            // 
            // etchLabel
            // 
            resources.ApplyResources(this.etchLabel, "etchLabel");
            this.etchLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.etchLabel.Name = "etchLabel";
            // 
            // warningLabel
            // 
            resources.ApplyResources(this.warningLabel, "warningLabel");
            this.warningLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.warningLabel.Name = "warningLabel";
            // 
            // diagnosticsButton
            // 
            resources.ApplyResources(this.diagnosticsButton, "diagnosticsButton");
            this.diagnosticsButton.Name = "diagnosticsButton";
            this.diagnosticsButton.Click += new System.EventHandler(this.diagnosticsButton_Click);
            // 
            // AboutForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.aboutListView);
            this.Controls.Add(this.etchLabel);
            this.Controls.Add(this.warningLabel);
            this.Controls.Add(this.diagnosticsButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.ResumeLayout(false);
        }

        #endregion
    }
}
