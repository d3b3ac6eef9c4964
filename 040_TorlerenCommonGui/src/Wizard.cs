using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Torleren.Common.Gui
{
    using System.ComponentModel;

    /// <summary>
    /// UserControl that hosts WizardPages: it shows one page at a time, with the page's header and
    /// its Back, Next, Cancel and Finish buttons.
    /// </summary>
    public class Wizard : UserControl
    {
        /// <summary>
        /// The pages, in the order the wizard moves through them.
        /// </summary>
        private readonly List<WizardPage> pages = new List<WizardPage>();

        /// <summary>
        /// The page shown.
        /// </summary>
        private WizardPage currentPage;

        private Panel headerPanel;
        private Label titleLabel;
        private Label descriptionLabel;
        private PictureBox imageBox;
        private Label headerLine;
        private Panel pagePanel;
        private Panel buttonPanel;
        private Label buttonLine;
        private FlowLayoutPanel buttonFlow;
        private Button backButton;
        private Button nextButton;
        private Button finishButton;
        private Button cancelButton;

        /// <summary>
        /// Initializes a new instance of the Wizard class.
        /// </summary>
        public Wizard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the pages, in the order the wizard moves through them. The first is shown when
        /// the wizard loads.
        /// </summary>
        public IList<WizardPage> Pages
        {
            get { return pages; }
        }

        /// <summary>
        /// Shows the first page once the wizard is on its form.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (currentPage == null && pages.Count > 0)
            {
                showPage(pages[0]);
            }
        }

        /// <summary>
        /// Hides the page shown, shows the given one, draws its header and buttons and raises its
        /// Activated event. Only the page shown is listened to for PageChanged.
        /// </summary>
        private void showPage(WizardPage page)
        {
            if (currentPage != null)
            {
                currentPage.PageChanged -= page_PageChanged;
                currentPage.Visible = false;
            }

            currentPage = page;
            if (page.Parent != pagePanel)
            {
                page.Dock = DockStyle.Fill;
                pagePanel.Controls.Add(page);
            }

            page.Visible = true;
            page.PageChanged += page_PageChanged;
            refreshPage();
            page.OnActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Raises the page's Back or Next event and moves by step unless a handler set Handled.
        /// </summary>
        private void move(int step)
        {
            var e = new HandledEventArgs();
            if (step < 0)
            {
                currentPage.OnBack(e);
            }
            else
            {
                currentPage.OnNext(e);
            }

            int index = pages.IndexOf(currentPage) + step;
            if (!e.Handled && index >= 0 && index < pages.Count)
            {
                showPage(pages[index]);
            }
        }

        /// <summary>
        /// ShowDialog returns the DialogResult set here.
        /// </summary>
        private void closeForm(DialogResult result)
        {
            Form form = FindForm();
            if (form != null)
            {
                form.DialogResult = result;
                form.Close();
            }
        }

        /// <summary>
        /// Draws the header and the buttons from the settings of the page shown.
        /// </summary>
        private void refreshPage()
        {
            headerPanel.Visible = currentPage.ShowHeader;
            titleLabel.Text = currentPage.Title;
            descriptionLabel.Text = currentPage.Description;
            imageBox.Visible = currentPage.ShowImage;
            refreshButton(backButton, currentPage.BackText, currentPage.ShowBack, currentPage.BackEnabled);
            refreshButton(nextButton, currentPage.NextText, currentPage.ShowNext, currentPage.NextEnabled);
            refreshButton(finishButton, currentPage.FinishText, currentPage.ShowFinish, currentPage.FinishEnabled);
            refreshButton(cancelButton, currentPage.CancelText, currentPage.ShowCancel, currentPage.CancelEnabled);
        }

        private static void refreshButton(Button button, string text, bool visible, bool enabled)
        {
            button.Text = text;
            button.Visible = visible;
            button.Enabled = enabled;
        }

        private void page_PageChanged(object sender, EventArgs e)
        {
            refreshPage();
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            move(-1);
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            move(1);
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.OK);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.Cancel);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.headerPanel = new System.Windows.Forms.Panel();
            this.titleLabel = new System.Windows.Forms.Label();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.imageBox = new System.Windows.Forms.PictureBox();
            this.headerLine = new System.Windows.Forms.Label();
            this.pagePanel = new System.Windows.Forms.Panel();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.buttonLine = new System.Windows.Forms.Label();
            this.buttonFlow = new System.Windows.Forms.FlowLayoutPanel();
            this.backButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.finishButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.headerPanel.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.buttonFlow.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = System.Drawing.SystemColors.Window;
            this.headerPanel.Controls.Add(this.titleLabel);
            this.headerPanel.Controls.Add(this.descriptionLabel);
            this.headerPanel.Controls.Add(this.imageBox);
            this.headerPanel.Controls.Add(this.headerLine);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(419, 64);
            // 
            // titleLabel
            // 
            this.titleLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.titleLabel.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.titleLabel.Location = new System.Drawing.Point(12, 10);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(331, 18);
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.descriptionLabel.Location = new System.Drawing.Point(24, 30);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(319, 30);
            // 
            // imageBox
            // 
            // The wizard's picture is not in the tree: the box stays blank as its placeholder.
            this.imageBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.imageBox.Name = "imageBox";
            this.imageBox.Size = new System.Drawing.Size(64, 62);
            // 
            // headerLine
            // 
            this.headerLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.headerLine.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.headerLine.Name = "headerLine";
            this.headerLine.Size = new System.Drawing.Size(419, 2);
            // 
            // pagePanel
            // 
            this.pagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pagePanel.Name = "pagePanel";
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.buttonFlow);
            this.buttonPanel.Controls.Add(this.buttonLine);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(419, 46);
            // 
            // buttonLine
            // 
            this.buttonLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.buttonLine.Dock = System.Windows.Forms.DockStyle.Top;
            this.buttonLine.Name = "buttonLine";
            this.buttonLine.Size = new System.Drawing.Size(419, 2);
            // 
            // buttonFlow
            // 
            // Right to left: Cancel at the right edge, then Finish, Next and Back; hidden buttons
            // take no room.
            this.buttonFlow.Controls.Add(this.cancelButton);
            this.buttonFlow.Controls.Add(this.finishButton);
            this.buttonFlow.Controls.Add(this.nextButton);
            this.buttonFlow.Controls.Add(this.backButton);
            this.buttonFlow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonFlow.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.buttonFlow.Name = "buttonFlow";
            this.buttonFlow.Padding = new System.Windows.Forms.Padding(6, 8, 6, 0);
            // 
            // backButton
            // 
            this.backButton.Name = "backButton";
            this.backButton.Size = new System.Drawing.Size(75, 23);
            this.backButton.TabIndex = 0;
            this.backButton.Click += new System.EventHandler(this.backButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 1;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // finishButton
            // 
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(75, 23);
            this.finishButton.TabIndex = 2;
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // Wizard
            // 
            // The page panel goes in first so that it fills what the header and buttons leave.
            this.Controls.Add(this.pagePanel);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.headerPanel);
            this.Name = "Wizard";
            this.Size = new System.Drawing.Size(419, 478);
            this.headerPanel.ResumeLayout(false);
            this.buttonPanel.ResumeLayout(false);
            this.buttonFlow.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
