namespace Torleren.Common
{
    partial class VisualizationOptionsPane
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.timeZoneCombo = new System.Windows.Forms.ComboBox();
            this.settingsLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.utcRadioButton = new System.Windows.Forms.RadioButton();
            this.localRadioButton = new System.Windows.Forms.RadioButton();
            this.specificRadioButton = new System.Windows.Forms.RadioButton();
            this.showAdvancedFeaturesCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // timeZoneCombo
            // 
            this.timeZoneCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.timeZoneCombo.Location = new System.Drawing.Point(80, 136);
            this.timeZoneCombo.Name = "timeZoneCombo";
            this.timeZoneCombo.Size = new System.Drawing.Size(304, 21);
            this.timeZoneCombo.TabIndex = 3;
            this.timeZoneCombo.DropDown += new System.EventHandler(this.timeZoneCombo_DropDown);
            // 
            // settingsLabel
            // 
            this.settingsLabel.Location = new System.Drawing.Point(8, 8);
            this.settingsLabel.Name = "settingsLabel";
            this.settingsLabel.Size = new System.Drawing.Size(112, 16);
            this.settingsLabel.TabIndex = 1;
            this.settingsLabel.Text = "Visualization Settings";
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label1.Location = new System.Drawing.Point(128, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(264, 1);
            this.label1.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(352, 16);
            this.label3.TabIndex = 3;
            this.label3.Text = "Display dates and times in:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // utcRadioButton
            // 
            this.utcRadioButton.Location = new System.Drawing.Point(56, 80);
            this.utcRadioButton.Name = "utcRadioButton";
            this.utcRadioButton.Size = new System.Drawing.Size(104, 24);
            this.utcRadioButton.TabIndex = 1;
            this.utcRadioButton.Text = "UTC Time";
            this.utcRadioButton.CheckedChanged += new System.EventHandler(this.utcRadioButton_CheckedChanged);
            // 
            // localRadioButton
            // 
            this.localRadioButton.Checked = true;
            this.localRadioButton.Location = new System.Drawing.Point(56, 56);
            this.localRadioButton.Name = "localRadioButton";
            this.localRadioButton.Size = new System.Drawing.Size(104, 24);
            this.localRadioButton.TabIndex = 0;
            this.localRadioButton.TabStop = true;
            this.localRadioButton.Text = "Local Time";
            this.localRadioButton.CheckedChanged += new System.EventHandler(this.localRadioButton_CheckedChanged);
            // 
            // specificRadioButton
            // 
            this.specificRadioButton.Location = new System.Drawing.Point(56, 104);
            this.specificRadioButton.Name = "specificRadioButton";
            this.specificRadioButton.Size = new System.Drawing.Size(128, 24);
            this.specificRadioButton.TabIndex = 2;
            this.specificRadioButton.Text = "A specific TimeZone";
            // 
            // showAdvancedFeaturesCheckBox
            // 
            this.showAdvancedFeaturesCheckBox.AutoSize = true;
            this.showAdvancedFeaturesCheckBox.Location = new System.Drawing.Point(19, 192);
            this.showAdvancedFeaturesCheckBox.Name = "showAdvancedFeaturesCheckBox";
            this.showAdvancedFeaturesCheckBox.Size = new System.Drawing.Size(209, 17);
            this.showAdvancedFeaturesCheckBox.TabIndex = 4;
            this.showAdvancedFeaturesCheckBox.Text = "Show advanced configuration features";
            this.showAdvancedFeaturesCheckBox.UseVisualStyleBackColor = true;
            // 
            // VisualizationOptionsPane
            // 
            this.Controls.Add(this.showAdvancedFeaturesCheckBox);
            this.Controls.Add(this.utcRadioButton);
            this.Controls.Add(this.timeZoneCombo);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.settingsLabel);
            this.Controls.Add(this.localRadioButton);
            this.Controls.Add(this.specificRadioButton);
            this.Name = "VisualizationOptionsPane";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        #endregion

        private System.Windows.Forms.ComboBox timeZoneCombo;
        private System.Windows.Forms.Label settingsLabel;

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton utcRadioButton;
        private System.Windows.Forms.RadioButton localRadioButton;
        private System.Windows.Forms.RadioButton specificRadioButton;
        private System.Windows.Forms.CheckBox showAdvancedFeaturesCheckBox;
        private System.Windows.Forms.Label label3;

            
    }
}
