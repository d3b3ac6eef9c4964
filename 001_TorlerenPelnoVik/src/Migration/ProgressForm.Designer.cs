namespace Torleren.PelnoVik.Migration
{
    partial class ProgressForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.labelStatus = new System.Windows.Forms.Label();
            this.barProgress = new System.Windows.Forms.ProgressBar();
            this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.labelTask = new System.Windows.Forms.Label();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.flowLayoutPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // barProgress
            // 
            resources.ApplyResources(this.barProgress, "barProgress");
            this.barProgress.Name = "barProgress";
            this.barProgress.Step = 1;
            // 
            // flowLayoutPanelMain
            // 
            resources.ApplyResources(this.flowLayoutPanelMain, "flowLayoutPanelMain");
            this.flowLayoutPanelMain.Controls.Add(this.labelTask);
            this.flowLayoutPanelMain.Controls.Add(this.labelStatus);
            this.flowLayoutPanelMain.Controls.Add(this.barProgress);
            this.flowLayoutPanelMain.Controls.Add(this.buttonAbort);
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            // 
            // labelTask
            // 
            resources.ApplyResources(this.labelTask, "labelTask");
            this.labelTask.Name = "labelTask";
            // 
            // buttonAbort
            // 
            resources.ApplyResources(this.buttonAbort, "buttonAbort");
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // ProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.flowLayoutPanelMain);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.ProgressForm_Load);
            this.Activated += new System.EventHandler(this.ProgressForm_Activated);
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.ProgressBar barProgress;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMain;
        private System.Windows.Forms.Label labelTask;
        private System.Windows.Forms.Button buttonAbort;
    }
}
