using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torleren.Common.Gui
{
    using System.ComponentModel;
    using Torleren.Common.Globalization;

    /// <summary>
    /// UserControl that serves as page within a wizard.
    /// </summary>
    [Designer(typeof(WizardPageDesigner))]
    public class WizardPage : UserControl
    {
        #region Events

        /// <summary>
        /// Occurs when the wizard moves back from this page.
        /// </summary>
        public event HandledEventHandler Back;

        /// <summary>
        /// Occurs when the wizard moves on from this page.
        /// </summary>
        public event HandledEventHandler Next;

        /// <summary>
        /// Occurs when a wizard page is activated.
        /// </summary>
        public event EventHandler Activated;

        /// <summary>
        /// Fires when the wizard page settings change.
        /// </summary>
        internal event EventHandler PageChanged;

        #endregion Events

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// The title.
        /// </summary>
        private string title = "Title";

        /// <summary>
        /// The description.
        /// </summary>
        private string description = "Description";

        /// <summary>
        /// The visibility of the Finish button.
        /// </summary>
        private bool showFinish;

        /// <summary>
        /// The text of the Finish button.
        /// </summary>
        private string finishText = AssemblyResources.GetString("Wizard.WizardPage.FinishText");

        /// <summary>
        /// The text of the Cancel button.
        /// </summary>
        private string cancelText = AssemblyResources.GetString("Wizard.WizardPage.CancelText");

        /// <summary>
        /// The text of the Next button.
        /// </summary>
        private string nextText = AssemblyResources.GetString("Wizard.WizardPage.NextText");

        /// <summary>
        /// The text of the Back button.
        /// </summary>
        private string backText = AssemblyResources.GetString("Wizard.WizardPage.BackText");

        /// <summary>
        /// The visibility of the Back button.
        /// </summary>
        private bool showBack = true;

        /// <summary>
        /// The visibility of the next button.
        /// </summary>
        private bool showNext = true;

        /// <summary>
        /// The visibility of the Cancel button.
        /// </summary>
        private bool showCancel = true;

        /// <summary>
        /// The availability of the Back button.
        /// </summary>
        private bool backEnabled = true;

        /// <summary>
        /// The availability of the Next button.
        /// </summary>
        private bool nextEnabled = true;

        /// <summary>
        /// The availability of the Cancel button.
        /// </summary>
        private bool cancelEnabled = true;

        /// <summary>
        /// The availability of the Finish button.
        /// </summary>
        private bool finishEnabled = true;

        /// <summary>
        /// The visibility of the header.
        /// </summary>
        private bool showHeader = true;

        /// <summary>
        /// The visibility of the image.
        /// </summary>
        private bool showImage = true;

        /// <summary>
        /// Initializes a new instance of the WizardPage class.
        /// </summary>
        public WizardPage()
        {
            // The designer setup gives the page a window background and a default size of 419 by
            // 368.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        [Category("Wizard"), DefaultValue("Title"), Localizable(true)]
        public string Title
        {
            get { return title; }
            // Every settings property raises PageChanged after storing the new value, so the
            // wizard can redraw its header and buttons. No check is made that the value has
            // changed.
            set { title = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        [Category("Wizard"), DefaultValue("Description"), Localizable(true)]
        public string Description
        {
            get { return description; }
            set { description = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the header is shown.
        /// </summary>
        [Category("Wizard"), DefaultValue(true)]
        public bool ShowHeader
        {
            get { return showHeader; }
            set { showHeader = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the image is shown.
        /// </summary>
        [Category("Wizard"), DefaultValue(true)]
        public bool ShowImage
        {
            get { return showImage; }
            set { showImage = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Back button is visible.
        /// </summary>
        [Category("Navigation"), DefaultValue(true)]
        public bool ShowBack
        {
            get { return showBack; }
            set { showBack = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Next button is visible.
        /// </summary>
        [Category("Navigation"), DefaultValue(true)]
        public bool ShowNext
        {
            get { return showNext; }
            set { showNext = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Cancel button is visible.
        /// </summary>
        [Category("Navigation"), DefaultValue(true)]
        public bool ShowCancel
        {
            get { return showCancel; }
            set { showCancel = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Finish button is visible.
        /// </summary>
        [Category("Navigation"), DefaultValue(false)]
        public bool ShowFinish
        {
            get { return showFinish; }
            set { showFinish = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Back button is enabled.
        /// </summary>
        [Category("Navigation"), DefaultValue(true)]
        public bool BackEnabled
        {
            get { return backEnabled; }
            set { backEnabled = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Next button is enabled.
        /// </summary>
        [Category("Navigation"), DefaultValue(true)]
        public bool NextEnabled
        {
            get { return nextEnabled; }
            set { nextEnabled = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Cancel button is enabled.
        /// </summary>
        [Category("Navigation"), DefaultValue(true)]
        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set { cancelEnabled = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Finish button is enabled.
        /// </summary>
        [Category("Navigation"), DefaultValue(true)]
        public bool FinishEnabled
        {
            get { return finishEnabled; }
            // Setting the same value again still raises PageChanged.
            set { finishEnabled = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets the text of the Finish button.
        /// </summary>
        [Category("Wizard"), DefaultValue("Finish"), Localizable(true)]
        public string FinishText
        {
            get { return finishText; }
            set { finishText = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets the text of the Cancel button.
        /// </summary>
        [Category("Wizard"), DefaultValue("Cancel"), Localizable(true)]
        public string CancelText
        {
            get { return cancelText; }
            set { cancelText = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets the text of the Next button.
        /// </summary>
        [Category("Wizard"), DefaultValue("&Next >"), Localizable(true)]
        public string NextText
        {
            get { return nextText; }
            set { nextText = value; OnPageChanged(); }
        }

        /// <summary>
        /// Gets or sets the text of the Back button.
        /// </summary>
        [Category("Wizard"), DefaultValue("< &Back"), Localizable(true)]
        public string BackText
        {
            get { return backText; }
            set { backText = value; OnPageChanged(); }
        }

        /// <summary>
        /// Handles the on back event
        /// </summary>
        /// <param name="e">A HandledEventArgs that contains the event data.</param>
        internal void OnBack(HandledEventArgs e)
        {
            // Handlers can set Handled on the arguments; the wizard that raises this event reads
            // it after all handlers have run.
            if (Back != null)
            {
                Back(this, e);
            }
        }

        /// <summary>
        /// Handles the on next event
        /// </summary>
        /// <param name="e">A HandledEventArgs that contains the event data.</param>
        internal void OnNext(HandledEventArgs e)
        {
            // Like Back, handlers share one HandledEventArgs, so a later handler sees what an
            // earlier one set.
            if (Next != null)
            {
                Next(this, e);
            }
        }

        /// <summary>
        /// Handles the on activated event
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        internal void OnActivated(EventArgs e)
        {
            if (Activated != null)
            {
                Activated(this, e);
            }
        }

        /// <summary>
        /// Handles the PageChanged event.
        /// </summary>
        private void OnPageChanged()
        {
            // This event is internal, so only code in this assembly can subscribe to it.
            if (PageChanged != null)
            {
                PageChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer components are disposed here; child controls are disposed by the
            // base class.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WizardPage
            // 
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "WizardPage";
            this.Size = new System.Drawing.Size(419, 368);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
