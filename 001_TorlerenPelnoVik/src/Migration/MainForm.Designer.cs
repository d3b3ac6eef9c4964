namespace Torleren.PelnoVik.Migration
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.comboProjects = new System.Windows.Forms.ComboBox();
            this.labelSelectPorject = new System.Windows.Forms.Label();
            this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.checkRemoveDevice = new System.Windows.Forms.CheckBox();
            this.checkUpgradePeriods = new System.Windows.Forms.CheckBox();
            this.checkAppendLog = new System.Windows.Forms.CheckBox();
            this.checkUpgradeUsers = new System.Windows.Forms.CheckBox();
            this.checkUpgradeMenus = new System.Windows.Forms.CheckBox();
            this.migrateIncludedProjects = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonMigrate = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.flowLayoutPanelMain.SuspendLayout();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboProjects
            // 
            this.comboProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboProjects.FormattingEnabled = true;
            resources.ApplyResources(this.comboProjects, "comboProjects");
            this.comboProjects.Name = "comboProjects";
            this.comboProjects.Sorted = true;
            this.comboProjects.SelectedIndexChanged += new System.EventHandler(this.cmbProjects_SelectedIndexChanged);
            // 
            // labelSelectPorject
            // 
            resources.ApplyResources(this.labelSelectPorject, "labelSelectPorject");
            this.labelSelectPorject.MaximumSize = new System.Drawing.Size(500, 500);
            this.labelSelectPorject.Name = "labelSelectPorject";
            // 
            // flowLayoutPanelMain
            // 
            resources.ApplyResources(this.flowLayoutPanelMain, "flowLayoutPanelMain");
            this.flowLayoutPanelMain.Controls.Add(this.labelSelectPorject);
            this.flowLayoutPanelMain.Controls.Add(this.comboProjects);
            this.flowLayoutPanelMain.Controls.Add(this.checkRemoveDevice);
            this.flowLayoutPanelMain.Controls.Add(this.checkUpgradePeriods);
            this.flowLayoutPanelMain.Controls.Add(this.checkAppendLog);
            this.flowLayoutPanelMain.Controls.Add(this.checkUpgradeUsers);
            this.flowLayoutPanelMain.Controls.Add(this.checkUpgradeMenus);
            this.flowLayoutPanelMain.Controls.Add(this.migrateIncludedProjects);
            this.flowLayoutPanelMain.Controls.Add(this.flowLayoutPanelButtons);
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            // 
            // checkRemoveDevice
            // 
            resources.ApplyResources(this.checkRemoveDevice, "checkRemoveDevice");
            this.checkRemoveDevice.Checked = true;
            this.checkRemoveDevice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkRemoveDevice.Name = "checkRemoveDevice";
            this.checkRemoveDevice.UseVisualStyleBackColor = true;
            // 
            // checkUpgradePeriods
            // 
            resources.ApplyResources(this.checkUpgradePeriods, "checkUpgradePeriods");
            this.checkUpgradePeriods.Checked = false;
            this.checkUpgradePeriods.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.checkUpgradePeriods.Name = "checkUpgradePeriods";
            this.toolTip.SetToolTip(this.checkUpgradePeriods, resources.GetString("checkUpgradePeriods.ToolTip"));
            this.checkUpgradePeriods.UseVisualStyleBackColor = true;
            // 
            // checkAppendLog
            // 
            resources.ApplyResources(this.checkAppendLog, "checkAppendLog");
            this.checkAppendLog.Checked = true;
            this.checkAppendLog.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkAppendLog.Name = "checkAppendLog";
            this.checkAppendLog.UseVisualStyleBackColor = true;
            // 
            // checkUpgradeUsers
            // 
            resources.ApplyResources(this.checkUpgradeUsers, "checkUpgradeUsers");
            this.checkUpgradeUsers.Checked = true;
            this.checkUpgradeUsers.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkUpgradeUsers.Name = "checkUpgradeUsers";
            this.checkUpgradeUsers.UseVisualStyleBackColor = true;
            // 
            // checkUpgradeMenus
            // 
            resources.ApplyResources(this.checkUpgradeMenus, "checkUpgradeMenus");
            this.checkUpgradeMenus.Checked = false;
            this.checkUpgradeMenus.CheckState = System.Windows.Forms.CheckState.Unchecked;
            this.checkUpgradeMenus.Name = "checkUpgradeMenus";
            this.checkUpgradeMenus.UseVisualStyleBackColor = true;
            // 
            // migrateIncludedProjects
            // 
            resources.ApplyResources(this.migrateIncludedProjects, "migrateIncludedProjects");
            this.migrateIncludedProjects.Checked = true;
            this.migrateIncludedProjects.CheckState = System.Windows.Forms.CheckState.Checked;
            this.migrateIncludedProjects.Name = "migrateIncludedProjects";
            this.migrateIncludedProjects.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanelButtons
            // 
            resources.ApplyResources(this.flowLayoutPanelButtons, "flowLayoutPanelButtons");
            this.flowLayoutPanelButtons.Controls.Add(this.buttonMigrate);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonClose);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonHelp);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            // 
            // buttonMigrate
            // 
            resources.ApplyResources(this.buttonMigrate, "buttonMigrate");
            this.buttonMigrate.Name = "buttonMigrate";
            this.buttonMigrate.UseVisualStyleBackColor = true;
            this.buttonMigrate.Click += new System.EventHandler(this.buttonMigrate_Click);
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 10000;
            this.toolTip.InitialDelay = 0;
            this.toolTip.ReshowDelay = 0;
            this.toolTip.UseAnimation = false;
            this.toolTip.UseFading = false;
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.flowLayoutPanelMain);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMain.PerformLayout();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox comboProjects;
        private System.Windows.Forms.Label labelSelectPorject;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMain;
        private System.Windows.Forms.CheckBox checkRemoveDevice;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelButtons;
        private System.Windows.Forms.Button buttonMigrate;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.CheckBox checkAppendLog;
        private System.Windows.Forms.CheckBox checkUpgradePeriods;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.CheckBox checkUpgradeUsers;
        private System.Windows.Forms.CheckBox checkUpgradeMenus;
        private System.Windows.Forms.CheckBox migrateIncludedProjects;
    }
}
