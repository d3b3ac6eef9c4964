/*
 * Shows a modal dialog that works like the standard message box and can also carry a block of
 * detail text the user may expand. Every static Show overload funnels into the five-argument Show,
 * which builds the form, runs ShowDialog and disposes it. The constructor fills in the text, adds
 * only the chosen buttons to buttonPanel and loads the icon. Sizing waits until the form first
 * becomes visible: widths are measured from the message and buttons, then heights, then the size
 * is locked. OnResize re-centres the buttons, and the Details button unlocks the size and grows
 * the form to reveal the text box.
 */
namespace Torleren.Common.Gui
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Linq;

    /// <summary>Displays a message window, like a message box, but optionally shows additional information/details.</summary>
    public class DetailsMessageBox : Form
    {
        /// <summary>
        /// Gap in pixels between buttons and at the panel edges; every button slot is
        /// defaultButtonWidth plus this, 81 px in all.
        /// </summary>
        private const int horizontalPadding = 6;
        private const int defaultButtonWidth = 75;
        /// <summary>
        /// Smallest button panel width used when details exist, leaving room for the Details button
        /// on the left plus the centred buttons.
        /// </summary>
        private const int detailsWidth = 268;
        /// <summary>
        /// Top offset of every button inside buttonPanel.
        /// </summary>
        private const int verticalPadding = 4;

        private Panel buttonPanel;
        private Panel messagePanel;
        private Panel detailsPanel;
        private TextBox detailsTextBox;
        private PictureBox iconBox;
        private Label messageLabel;
        private Button okButton;
        private Button cancelButton;
        private Button yesButton;
        private Button noButton;
        private Button abortButton;
        private Button retryButton;
        private Button ignoreButton;
        private Button detailsButton;
        private Panel paddingBox;

        internal DetailsMessageBox(string message, string caption, string details, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Buttons are built in code, not by InitializeComponent, and displayButtons later adds
            // only the ones the chosen MessageBoxButtons needs, so unused buttons never become
            // child controls.
            this.createButtons();
            this.InitializeComponent();

            messageLabel.Text = message;
            // With a null caption the title keeps the text InitializeComponent loaded from
            // resources.
            if (caption != null)
            {
                this.Text = caption;
            }
            if (!string.IsNullOrEmpty(details))
            {
                // Each "\n" becomes "\r\n" so the multiline text box breaks lines, e.g. "a\nb"
                // shows as two lines; this must happen before displayButtons, because hasDetails
                // reads the text box.
                details = details.Replace("\n", "\r\n");
                detailsTextBox.Text = details;
            }

            // Must follow the details assignment: displayButtons decides from hasDetails whether
            // to add the Details button.
            this.displayButtons(buttons);
            this.displayIcon(icon);
        }

        /// <summary>Gets the message displayed in this DetailsMessageBox.</summary>
        public string Message
        {
            get { return messageLabel.Text; }
        }

        /// <summary>Gets the details displayed in the 'Details' section of this DetailsMessageBox.</summary>
        public string Details
        {
            // Reads back the text box, so the value carries the "\r\n" line breaks the constructor
            // produced.
            get { return detailsTextBox.Text; }
        }

        internal bool DetailsButtonVisible
        {
            // Set by OnVisibleChanged when the form is shown, so before that it does not yet
            // reflect whether details exist.
            get { return detailsButton.Visible; }
        }

        private bool hasDetails
        {
            // Derived from the text box rather than a stored flag, so it is true exactly when
            // non-empty details were passed to the constructor.
            get { return !string.IsNullOrEmpty(this.Details); }
        }

        /// <summary>Displays a DetailsMessageBox with the specified message and the 'OK' button and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message)
        {
            // Null caption and details give the resource default title, no Details button, an OK
            // button and no icon.
            return Show(message, (string)null, (string)null);
        }

        /// <summary>Displays a DetailsMessageBox with the specified message and caption and the 'OK' button and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <param name="caption">The caption to be displayed in the DetailsMessageBox.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message, string caption)
        {
            return Show(message, caption, (string)null);
        }

        /// <summary>Displays a DetailsMessageBox with the specified message, caption, details and the 'OK' button and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <param name="caption">The caption to be displayed in the DetailsMessageBox.</param>
        /// <param name="details">The details to be displayed in the DetailsMessageBox.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message, string caption, string details)
        {
            return Show(message, caption, details, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        /// <summary>Displays a DetailsMessageBox with the specified message, caption, and buttons and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <param name="caption">The caption to be displayed in the DetailsMessageBox.</param>
        /// <param name="buttons">The buttons to be displayed in the DetailsMessageBox.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons)
        {
            return Show(message, caption, null, buttons, MessageBoxIcon.None);
        }

        /// <summary>Displays a DetailsMessageBox with the specified message, caption buttons and icon and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <param name="caption">The caption to be displayed in the DetailsMessageBox.</param>
        /// <param name="buttons">The buttons to be displayed in the DetailsMessageBox.</param>
        /// <param name="icon">The icon to be displayed in the DetailsMessageBox.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(message, caption, null, buttons, icon);
        }

        /// <summary>Displays an exception in a DetailsMessageBox and returns its result.</summary>
        /// <param name="ex">The exception object to display.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(Exception ex)
        {
            // Uses the exception's own message as the visible text; the full exception text goes
            // into the details.
            return Show(ex.Message, ex);
        }

        /// <summary>Displays a message and an exception in a DetailsMessageBox and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <param name="ex">The exception object to display.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message, Exception ex)
        {
            // Caption comes from the localized resource for error titles.
            return Show(message, Globalization.AssemblyResources.GetString("DetailsMessageBox.Error.Title.Text"), ex);
        }

        /// <summary>Displays a message, a caption, and an exception in a DetailsMessageBox and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <param name="caption">The caption to be displayed in the DetailsMessageBox.</param>
        /// <param name="ex">The exception object to display.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message, string caption, Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            var details = ExceptionHelper.GetFullMessage(ex);
            // Exception dialogs always get a single OK button and the warning icon.
            return Show(message, caption, details, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>Displays a DetailsMessageBox with the specified parameters and returns its result.</summary>
        /// <param name="message">The message to be displayed in the DetailsMessageBox.</param>
        /// <param name="caption">The caption to be displayed in the DetailsMessageBox.</param>
        /// <param name="details">The details to be displayed hidden in the DetailsMessageBox by default. User can expand to view.</param>
        /// <param name="buttons">The buttons to be displayed in the DetailsMessageBox.</param>
        /// <param name="icon">The icon to be displayed in the DetailsMessageBox.</param>
        /// <returns>Result of the button clicked.</returns>
        public static DialogResult Show(string message, string caption, string details, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // The using block disposes the form once ShowDialog returns, and the result is the
            // DialogResult that closeForm stored.
            using (var msgBox = new DetailsMessageBox(message, caption, details, buttons, icon))
            {
                return msgBox.ShowDialog();
            }
        }

        /// <summary>
        /// Finds a button anywhere in the control tree by the Name given in createButtons, e.g.
        /// "okButton"; buttons not added by displayButtons are not children, so they are not found
        /// and the call does nothing.
        /// </summary>
        internal void DoClick(string buttonName)
        {
            var btn = this.Controls.Find(buttonName, true).OfType<Button>().FirstOrDefault();
            if (btn != null)
            {
                // PerformClick raises Click, so the matching handler sets DialogResult and closes
                // the form just as a real click would.
                btn.PerformClick();
            }
        }

        /// <summary>
        /// Layout runs on showing because setWidths measures text through the window handle and
        /// needs the final set of buttons in buttonPanel.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.Visible)
            {
                detailsButton.Visible = this.hasDetails; // cannot set this in designer as this is used for control creation design time warnings only
                // Widths come first: each size step writes one part of MinimumSize and keeps the
                // other.
                this.setWidths();
                this.setHeights();
                // Centring happens after sizing so the final size is the one centred.
                this.CenterToParent();
                this.MaximumSize = this.Size; // the initial size should be minimal unless we choose to display the details
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Base runs first so docked panels take their new size before buttons are centred on
        /// buttonPanel.Width.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.setButtonPositions();
        }

        /// <summary>
        /// An unlisted value such as None clears the image, which makes setWidths collapse iconBox
        /// to zero width.
        /// </summary>
        private void displayIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Asterisk:
                    // same as MessageBoxIcon.Information
                    iconBox.Image = loadBitmap("information.png");
                    break;
                case MessageBoxIcon.Hand:
                    // same as MessageBoxIcon.Error, MessageBoxIcon.Stop
                    iconBox.Image = loadBitmap("stop.png");
                    break;
                case MessageBoxIcon.Exclamation:
                    // same as MessageBoxIcon.Warning
                    iconBox.Image = loadBitmap("warning.png");
                    break;
                case MessageBoxIcon.Question:
                    iconBox.Image = loadBitmap("question_and_answer.png");
                    break;
                default:
                    iconBox.Image = null;
                    break;
            }
        }

        /// <summary>
        /// The Details button is added first, so it comes before the result buttons in
        /// buttonPanel.Controls; setButtonPositions counts it but gives it a fixed spot.
        /// </summary>
        private void displayButtons(MessageBoxButtons buttons)
        {
            if (this.hasDetails)
            {
                buttonPanel.Controls.Add(detailsButton);
            }

            switch (buttons)
            {
                // The OK case sets no CancelButton, so only AcceptButton is wired for it.
                case MessageBoxButtons.OK:
                    buttonPanel.Controls.Add(okButton);
                    this.AcceptButton = okButton;
                    break;
                case MessageBoxButtons.OKCancel:
                    buttonPanel.Controls.Add(okButton);
                    buttonPanel.Controls.Add(cancelButton);
                    this.AcceptButton = okButton;
                    this.CancelButton = cancelButton;
                    break;
                case MessageBoxButtons.YesNo:
                    buttonPanel.Controls.Add(yesButton);
                    buttonPanel.Controls.Add(noButton);
                    this.AcceptButton = yesButton;
                    this.CancelButton = noButton;
                    break;
                case MessageBoxButtons.YesNoCancel:
                    buttonPanel.Controls.Add(yesButton);
                    buttonPanel.Controls.Add(noButton);
                    buttonPanel.Controls.Add(cancelButton);
                    this.AcceptButton = yesButton;
                    this.CancelButton = cancelButton;
                    break;
                case MessageBoxButtons.RetryCancel:
                    buttonPanel.Controls.Add(retryButton);
                    buttonPanel.Controls.Add(cancelButton);
                    this.AcceptButton = retryButton;
                    this.CancelButton = cancelButton;
                    break;
                // Abort gets the Enter key and Ignore the Escape key.
                case MessageBoxButtons.AbortRetryIgnore:
                    buttonPanel.Controls.Add(abortButton);
                    buttonPanel.Controls.Add(retryButton);
                    buttonPanel.Controls.Add(ignoreButton);
                    this.AcceptButton = abortButton;
                    this.CancelButton = ignoreButton;
                    break;
            }

            // Each listed case assigns AcceptButton, which these lines dereference: it is drawn as
            // the default button and given focus so Enter triggers it.
            this.AcceptButton.NotifyDefault(true);
            ((Control)this.AcceptButton).Select();
        }

        /// <summary>
        /// Bitmaps are embedded resources named from the assembly name, e.g. "information.png" is
        /// read as "&lt;assembly name&gt;.Resources.Bitmaps.information.png".
        /// </summary>
        private static Image loadBitmap(string imageName)
        {
            Assembly a = typeof(DetailsMessageBox).Assembly;
            using (Stream stream = a.GetManifestResourceStream(a.GetName().Name + ".Resources.Bitmaps." + imageName))
            {
                var bitmap = new Bitmap(stream, true);
                // Without an argument, makes the bitmap's default transparent colour transparent
                // so the icon blends with the panel.
                bitmap.MakeTransparent();
                return bitmap;
            }
        }

        /// <summary>
        /// Names here are the keys DoClick searches for, and the tab indexes 0 to 7 set keyboard
        /// order across whichever buttons are shown; each Click handler closes the form with its
        /// matching DialogResult.
        /// </summary>
        private void createButtons()
        {
            okButton = new Button();
            okButton.Name = "okButton";
            okButton.FlatStyle = FlatStyle.System;
            okButton.TabIndex = 0;
            okButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.Ok.Button.Text");
            okButton.Click += okButton_Click;

            cancelButton = new Button();
            cancelButton.Name = "cancelButton";
            cancelButton.FlatStyle = FlatStyle.System;
            cancelButton.TabIndex = 6;
            cancelButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.Cancel.Button.Text");
            cancelButton.Click += cancelButton_Click;

            yesButton = new Button();
            yesButton.Name = "yesButton";
            yesButton.FlatStyle = FlatStyle.System;
            yesButton.TabIndex = 1;
            yesButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.Yes.Button.Text");
            yesButton.Click += yesButton_Click;

            noButton = new Button();
            noButton.Name = "noButton";
            noButton.FlatStyle = FlatStyle.System;
            noButton.TabIndex = 2;
            noButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.No.Button.Text");
            noButton.Click += noButton_Click;

            abortButton = new Button();
            abortButton.Name = "abortButton";
            abortButton.FlatStyle = FlatStyle.System;
            abortButton.TabIndex = 3;
            abortButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.Abort.Button.Text");
            abortButton.Click += abortButton_Click;

            retryButton = new Button();
            retryButton.Name = "retryButton";
            retryButton.FlatStyle = FlatStyle.System;
            retryButton.TabIndex = 4;
            retryButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.Retry.Button.Text");
            retryButton.Click += retryButton_Click;

            ignoreButton = new Button();
            ignoreButton.Name = "ignoreButton";
            ignoreButton.FlatStyle = FlatStyle.System;
            ignoreButton.TabIndex = 5;
            ignoreButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.Ignore.Button.Text");
            ignoreButton.Click += ignoreButton_Click;

            detailsButton = new Button();
            detailsButton.Name = "detailsButton";
            detailsButton.FlatStyle = FlatStyle.System;
            // Needs to be after the others so it appears on the right hand side
            detailsButton.TabIndex = 7;
            detailsButton.Text = Globalization.AssemblyResources.GetString("DetailsMessageBox.Details.Button.Text");
            detailsButton.Click += detailsButton_Click;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.OK);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.Cancel);
        }

        private void yesButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.Yes);
        }

        private void noButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.No);
        }

        private void ignoreButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.Ignore);
        }

        private void retryButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.Retry);
        }

        private void abortButton_Click(object sender, EventArgs e)
        {
            closeForm(DialogResult.Abort);
        }

        /// <summary>
        /// ShowDialog returns the value stored here, so the result must be set before Close.
        /// </summary>
        private void closeForm(DialogResult result)
        {
            this.DialogResult = result;
            this.Close();
        }

        private void detailsButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.SuspendLayout();

                // An empty Size means no maximum, undoing the lock set in OnVisibleChanged so the
                // form can grow.
                this.MaximumSize = new Size();

                detailsPanel.Height = 140;
                // Panel and form grow by the same 140 px, e.g. a 150 px form becomes 290 px with
                // the text box filling the new space.
                this.Height += 140;
                // Disabling the button keeps a second click from adding another 140 px.
                detailsButton.Enabled = false;
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.SizeGripStyle = SizeGripStyle.Show;
            }
            finally
            {
                // In finally so the expanded size becomes the new minimum even if a step above
                // throws; the user can enlarge but not shrink below it.
                this.MinimumSize = this.Size;
                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Ensures the message area fits the icon, then sets the form to at least message, buttons
        /// and title bar combined.
        /// </summary>
        private void setHeights()
        {
            if (iconBox.Image != null)
            {
                // we want at least 8 pixels above and below the icon in the message box panel
                messagePanel.Height = Math.Max(messagePanel.Height, iconBox.Image.Height + 16);
            }

            // Example: a 48 px message panel, a 32 px button panel and a 23 px caption give 103
            // px.
            int height = messagePanel.Height + buttonPanel.Height + SystemInformation.CaptionHeight;

            // if the current height is less than the minimum this increases it
            this.Height = Math.Max(this.Height, height);

            // minimum should always be the original height ie. just whats needed for the message
            this.MinimumSize = new Size(this.MinimumSize.Width, this.Height);
        }

        /// <summary>
        /// Sizes the form to the wider of the button row and the measured message plus icon, and
        /// records that width as the minimum.
        /// </summary>
        private void setWidths()
        {
            if (iconBox.Image != null)
            {
                // Icon width plus 12 px margin; paddingBox gets the same width, which the formula
                // below counts as the second iconBox.Width.
                iconBox.Width = iconBox.Image.Width + 12;
                paddingBox.Width = iconBox.Width;
            }
            else
            {
                iconBox.Width = 0;
            }

            Graphics gfx = Graphics.FromHwnd(this.Handle);
            SizeF extent = gfx.MeasureString(messageLabel.Text, messageLabel.Font);

            // Counts every child of buttonPanel, including the Details button when present, e.g.
            // OK and Cancel with details give 3 × 81 + 6 = 249 px.
            int buttonPanelWidth = (buttonPanel.Controls.Count * (defaultButtonWidth + horizontalPadding)) + horizontalPadding;
            if (this.hasDetails)
            {
                // Account for the extra width of the Details button.
                buttonPanelWidth = Math.Max(buttonPanelWidth + horizontalPadding, detailsWidth);
            }

            // Example: 200 px of text and a 32 px icon (iconBox 44 px) give 200 + 12 + 88 = 300
            // px.
            int messageWidth = (int)extent.Width + 12 + (iconBox.Width * 2); // one left, one right - not sure why we need iconBox.Width twice but it works

            // Adds both side borders so the panels get the full computed width inside the frame.
            this.Width = Math.Max(buttonPanelWidth, messageWidth) + (SystemInformation.FixedFrameBorderSize.Width * 2);

            // minimum should always be the original width and the original height
            this.MinimumSize = new Size(this.Width, this.MinimumSize.Height);
        }

        /// <summary>
        /// Centres the result buttons in buttonPanel, in the order displayButtons added them, 81 px
        /// apart, keeping them clear of the Details button at the left.
        /// </summary>
        private void setButtonPositions()
        {
            int x = horizontalPadding;
            const int increment = defaultButtonWidth + horizontalPadding;
            
            if (hasDetails)
            {
                // We need to start at the right hand side.
                int buttonsWidth = ((buttonPanel.Controls.Count - 1) * increment) - horizontalPadding;
                // Integer halves: on a 260 px panel x is 130 − 78 = 52.
                x = (buttonPanel.Width / 2) - (buttonsWidth / 2);

                // Don't overlap the details button
                x = Math.Max(x, increment + horizontalPadding);
            }
            else
            {
                // Example: Yes and No without details are 2 × 81 − 6 = 156 px wide, so on a 260 px
                // panel they start at 52 and 133.
                int buttonsWidth = (buttonPanel.Controls.Count * increment) - horizontalPadding;
                x = (buttonPanel.Width / 2) - (buttonsWidth / 2);
            }

            for (int i = 0; i < buttonPanel.Controls.Count; i++)
            {
                Control c = buttonPanel.Controls[i];

                // We don't want to change the details button position.
                if (c != detailsButton)
                {
                    c.Location = new Point(x, verticalPadding);
                    x += increment;
                }
                else
                {
                    // If it is the details button it should always go in the same place.
                    c.Location = new Point(6, 4);
                }
            }
        }

        /// <summary>
        /// Builds the panels, label, icon box and details text box from this class's resource file,
        /// so most sizes, docking and visibility come from resources; ControlBox is false, so the
        /// dialog has no close box and is closed through its buttons.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DetailsMessageBox));
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.messagePanel = new System.Windows.Forms.Panel();
            this.messageLabel = new System.Windows.Forms.Label();
            this.paddingBox = new System.Windows.Forms.Panel();
            this.iconBox = new System.Windows.Forms.PictureBox();
            this.detailsPanel = new System.Windows.Forms.Panel();
            this.detailsTextBox = new System.Windows.Forms.TextBox();
            this.messagePanel.SuspendLayout();
            this.detailsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonPanel
            // 
            this.buttonPanel.AccessibleDescription = resources.GetString("buttonPanel.AccessibleDescription");
            this.buttonPanel.AccessibleName = resources.GetString("buttonPanel.AccessibleName");
            this.buttonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("buttonPanel.Anchor")));
            this.buttonPanel.AutoScroll = ((bool)(resources.GetObject("buttonPanel.AutoScroll")));
            this.buttonPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("buttonPanel.AutoScrollMargin")));
            this.buttonPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("buttonPanel.AutoScrollMinSize")));
            this.buttonPanel.BackColor = System.Drawing.Color.Transparent;
            this.buttonPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonPanel.BackgroundImage")));
            this.buttonPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("buttonPanel.Dock")));
            this.buttonPanel.Enabled = ((bool)(resources.GetObject("buttonPanel.Enabled")));
            this.buttonPanel.Font = ((System.Drawing.Font)(resources.GetObject("buttonPanel.Font")));
            this.buttonPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("buttonPanel.ImeMode")));
            this.buttonPanel.Location = ((System.Drawing.Point)(resources.GetObject("buttonPanel.Location")));
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("buttonPanel.RightToLeft")));
            this.buttonPanel.Size = ((System.Drawing.Size)(resources.GetObject("buttonPanel.Size")));
            this.buttonPanel.TabIndex = ((int)(resources.GetObject("buttonPanel.TabIndex")));
            this.buttonPanel.Text = resources.GetString("buttonPanel.Text");
            this.buttonPanel.Visible = ((bool)(resources.GetObject("buttonPanel.Visible")));
            // 
            // messagePanel
            // 
            this.messagePanel.AccessibleDescription = resources.GetString("messagePanel.AccessibleDescription");
            this.messagePanel.AccessibleName = resources.GetString("messagePanel.AccessibleName");
            this.messagePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("messagePanel.Anchor")));
            this.messagePanel.AutoScroll = ((bool)(resources.GetObject("messagePanel.AutoScroll")));
            this.messagePanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("messagePanel.AutoScrollMargin")));
            this.messagePanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("messagePanel.AutoScrollMinSize")));
            this.messagePanel.BackColor = System.Drawing.Color.Transparent;
            this.messagePanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("messagePanel.BackgroundImage")));
            this.messagePanel.Controls.Add(this.messageLabel);
            this.messagePanel.Controls.Add(this.paddingBox);
            this.messagePanel.Controls.Add(this.iconBox);
            this.messagePanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("messagePanel.Dock")));
            this.messagePanel.DockPadding.Top = 1;
            this.messagePanel.Enabled = ((bool)(resources.GetObject("messagePanel.Enabled")));
            this.messagePanel.Font = ((System.Drawing.Font)(resources.GetObject("messagePanel.Font")));
            this.messagePanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("messagePanel.ImeMode")));
            this.messagePanel.Location = ((System.Drawing.Point)(resources.GetObject("messagePanel.Location")));
            this.messagePanel.Name = "messagePanel";
            this.messagePanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("messagePanel.RightToLeft")));
            this.messagePanel.Size = ((System.Drawing.Size)(resources.GetObject("messagePanel.Size")));
            this.messagePanel.TabIndex = ((int)(resources.GetObject("messagePanel.TabIndex")));
            this.messagePanel.Text = resources.GetString("messagePanel.Text");
            this.messagePanel.Visible = ((bool)(resources.GetObject("messagePanel.Visible")));
            // 
            // messageLabel
            // 
            this.messageLabel.AccessibleDescription = resources.GetString("messageLabel.AccessibleDescription");
            this.messageLabel.AccessibleName = resources.GetString("messageLabel.AccessibleName");
            this.messageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("messageLabel.Anchor")));
            this.messageLabel.AutoSize = ((bool)(resources.GetObject("messageLabel.AutoSize")));
            this.messageLabel.BackColor = System.Drawing.Color.Transparent;
            this.messageLabel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("messageLabel.Dock")));
            this.messageLabel.Enabled = ((bool)(resources.GetObject("messageLabel.Enabled")));
            this.messageLabel.Font = ((System.Drawing.Font)(resources.GetObject("messageLabel.Font")));
            this.messageLabel.Image = ((System.Drawing.Image)(resources.GetObject("messageLabel.Image")));
            this.messageLabel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("messageLabel.ImageAlign")));
            this.messageLabel.ImageIndex = ((int)(resources.GetObject("messageLabel.ImageIndex")));
            this.messageLabel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("messageLabel.ImeMode")));
            this.messageLabel.Location = ((System.Drawing.Point)(resources.GetObject("messageLabel.Location")));
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("messageLabel.RightToLeft")));
            this.messageLabel.Size = ((System.Drawing.Size)(resources.GetObject("messageLabel.Size")));
            this.messageLabel.TabIndex = ((int)(resources.GetObject("messageLabel.TabIndex")));
            this.messageLabel.Text = resources.GetString("messageLabel.Text");
            this.messageLabel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("messageLabel.TextAlign")));
            this.messageLabel.Visible = ((bool)(resources.GetObject("messageLabel.Visible")));
            // 
            // paddingBox
            // 
            this.paddingBox.AccessibleDescription = resources.GetString("paddingBox.AccessibleDescription");
            this.paddingBox.AccessibleName = resources.GetString("paddingBox.AccessibleName");
            this.paddingBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("paddingBox.Anchor")));
            this.paddingBox.AutoScroll = ((bool)(resources.GetObject("paddingBox.AutoScroll")));
            this.paddingBox.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("paddingBox.AutoScrollMargin")));
            this.paddingBox.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("paddingBox.AutoScrollMinSize")));
            this.paddingBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("paddingBox.BackgroundImage")));
            this.paddingBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("paddingBox.Dock")));
            this.paddingBox.Enabled = ((bool)(resources.GetObject("paddingBox.Enabled")));
            this.paddingBox.Font = ((System.Drawing.Font)(resources.GetObject("paddingBox.Font")));
            this.paddingBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("paddingBox.ImeMode")));
            this.paddingBox.Location = ((System.Drawing.Point)(resources.GetObject("paddingBox.Location")));
            this.paddingBox.Name = "paddingBox";
            this.paddingBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("paddingBox.RightToLeft")));
            this.paddingBox.Size = ((System.Drawing.Size)(resources.GetObject("paddingBox.Size")));
            this.paddingBox.TabIndex = ((int)(resources.GetObject("paddingBox.TabIndex")));
            this.paddingBox.Text = resources.GetString("paddingBox.Text");
            this.paddingBox.Visible = ((bool)(resources.GetObject("paddingBox.Visible")));
            // 
            // iconBox
            // 
            this.iconBox.AccessibleDescription = resources.GetString("iconBox.AccessibleDescription");
            this.iconBox.AccessibleName = resources.GetString("iconBox.AccessibleName");
            this.iconBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("iconBox.Anchor")));
            this.iconBox.BackColor = System.Drawing.Color.Transparent;
            this.iconBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("iconBox.BackgroundImage")));
            this.iconBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("iconBox.Dock")));
            this.iconBox.Enabled = ((bool)(resources.GetObject("iconBox.Enabled")));
            this.iconBox.Font = ((System.Drawing.Font)(resources.GetObject("iconBox.Font")));
            this.iconBox.Image = ((System.Drawing.Image)(resources.GetObject("iconBox.Image")));
            this.iconBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("iconBox.ImeMode")));
            this.iconBox.Location = ((System.Drawing.Point)(resources.GetObject("iconBox.Location")));
            this.iconBox.Name = "iconBox";
            this.iconBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("iconBox.RightToLeft")));
            this.iconBox.Size = ((System.Drawing.Size)(resources.GetObject("iconBox.Size")));
            this.iconBox.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("iconBox.SizeMode")));
            this.iconBox.TabIndex = ((int)(resources.GetObject("iconBox.TabIndex")));
            this.iconBox.TabStop = false;
            this.iconBox.Text = resources.GetString("iconBox.Text");
            this.iconBox.Visible = ((bool)(resources.GetObject("iconBox.Visible")));
            // 
            // detailsPanel
            // 
            this.detailsPanel.AccessibleDescription = resources.GetString("detailsPanel.AccessibleDescription");
            this.detailsPanel.AccessibleName = resources.GetString("detailsPanel.AccessibleName");
            this.detailsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("detailsPanel.Anchor")));
            this.detailsPanel.AutoScroll = ((bool)(resources.GetObject("detailsPanel.AutoScroll")));
            this.detailsPanel.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("detailsPanel.AutoScrollMargin")));
            this.detailsPanel.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("detailsPanel.AutoScrollMinSize")));
            this.detailsPanel.BackColor = System.Drawing.Color.Transparent;
            this.detailsPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("detailsPanel.BackgroundImage")));
            this.detailsPanel.Controls.Add(this.detailsTextBox);
            this.detailsPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("detailsPanel.Dock")));
            this.detailsPanel.DockPadding.Bottom = 8;
            this.detailsPanel.DockPadding.Left = 8;
            this.detailsPanel.DockPadding.Right = 8;
            this.detailsPanel.Enabled = ((bool)(resources.GetObject("detailsPanel.Enabled")));
            this.detailsPanel.Font = ((System.Drawing.Font)(resources.GetObject("detailsPanel.Font")));
            this.detailsPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("detailsPanel.ImeMode")));
            this.detailsPanel.Location = ((System.Drawing.Point)(resources.GetObject("detailsPanel.Location")));
            this.detailsPanel.Name = "detailsPanel";
            this.detailsPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("detailsPanel.RightToLeft")));
            this.detailsPanel.Size = ((System.Drawing.Size)(resources.GetObject("detailsPanel.Size")));
            this.detailsPanel.TabIndex = ((int)(resources.GetObject("detailsPanel.TabIndex")));
            this.detailsPanel.Text = resources.GetString("detailsPanel.Text");
            this.detailsPanel.Visible = ((bool)(resources.GetObject("detailsPanel.Visible")));
            // 
            // detailsTextBox
            // 
            this.detailsTextBox.AcceptsReturn = true;
            this.detailsTextBox.AccessibleDescription = resources.GetString("detailsTextBox.AccessibleDescription");
            this.detailsTextBox.AccessibleName = resources.GetString("detailsTextBox.AccessibleName");
            this.detailsTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("detailsTextBox.Anchor")));
            this.detailsTextBox.AutoSize = ((bool)(resources.GetObject("detailsTextBox.AutoSize")));
            this.detailsTextBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("detailsTextBox.BackgroundImage")));
            this.detailsTextBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("detailsTextBox.Dock")));
            this.detailsTextBox.Enabled = ((bool)(resources.GetObject("detailsTextBox.Enabled")));
            this.detailsTextBox.Font = ((System.Drawing.Font)(resources.GetObject("detailsTextBox.Font")));
            this.detailsTextBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("detailsTextBox.ImeMode")));
            this.detailsTextBox.Location = ((System.Drawing.Point)(resources.GetObject("detailsTextBox.Location")));
            this.detailsTextBox.MaxLength = ((int)(resources.GetObject("detailsTextBox.MaxLength")));
            this.detailsTextBox.Multiline = ((bool)(resources.GetObject("detailsTextBox.Multiline")));
            this.detailsTextBox.Name = "detailsTextBox";
            this.detailsTextBox.PasswordChar = ((char)(resources.GetObject("detailsTextBox.PasswordChar")));
            this.detailsTextBox.ReadOnly = true;
            this.detailsTextBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("detailsTextBox.RightToLeft")));
            this.detailsTextBox.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("detailsTextBox.ScrollBars")));
            this.detailsTextBox.Size = ((System.Drawing.Size)(resources.GetObject("detailsTextBox.Size")));
            this.detailsTextBox.TabIndex = ((int)(resources.GetObject("detailsTextBox.TabIndex")));
            this.detailsTextBox.Text = resources.GetString("detailsTextBox.Text");
            this.detailsTextBox.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("detailsTextBox.TextAlign")));
            this.detailsTextBox.Visible = ((bool)(resources.GetObject("detailsTextBox.Visible")));
            this.detailsTextBox.WordWrap = ((bool)(resources.GetObject("detailsTextBox.WordWrap")));
            // 
            // DetailsMessageBox
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.ControlBox = false;
            this.Controls.Add(this.detailsPanel);
            this.Controls.Add(this.buttonPanel);
            this.Controls.Add(this.messagePanel);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "DetailsMessageBox";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.messagePanel.ResumeLayout(false);
            this.detailsPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
