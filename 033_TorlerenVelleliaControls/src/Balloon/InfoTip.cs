/*
 * Shows a Message as a borderless, topmost pop-up kept out of the taskbar, with the heading and
 * the details in two read-only rich text boxes. The form grows to fit the details text as it lays
 * out. It disposes of itself once focus leaves the form and both text boxes, whose LostFocus
 * events are routed to the form's own handler.
 */
namespace Torleren.Vellelia.Controls.Balloon
{
	using System;
    using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for InfoTip.
	/// </summary>
	public class InfoTip : Form
	{
        private Container components;
        private RichTextBox titleText;
        private RichTextBox messageText;
        private Torleren.Vellelia.Controls.Message message;

		/// <exception cref="System.ArgumentNullException">The message paramater is null</exception>
		public InfoTip(Torleren.Vellelia.Controls.Message message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message", "messages parameter can not be null");
			}

            // Must run before updateDisplay, since it creates the two text boxes that
            // updateDisplay fills.
            this.InitializeComponent();

            this.message = message;
            this.updateDisplay();
		}

        protected override void Dispose(bool disposing)
		{
			if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose(disposing);
		}

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            base.OnPaintBackground(pevent);

            pevent.Graphics.FillRectangle(SystemBrushes.Info, this.DisplayRectangle);
            // Width - 1 and Height - 1 keep the one-pixel border's right and bottom edges inside
            // the form.
            pevent.Graphics.DrawRectangle(new Pen(this.ForeColor), 0, 0, this.Width - 1, this.Height - 1); 
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // Focus moving between the form and its own text boxes leaves ContainsFocus true, so
            // the tip closes only once focus is outside all of them.
            if (!this.ContainsFocus)
            {
                base.OnLostFocus(e);
                // Kill this window
                this.Dispose();
            }
        }

        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(InfoTip));
            this.titleText = new System.Windows.Forms.RichTextBox();
            this.messageText = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // titleText
            // 
            this.titleText.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("titleText.Anchor")));
            this.titleText.AutoSize = ((bool)(resources.GetObject("titleText.AutoSize")));
            this.titleText.BackColor = System.Drawing.SystemColors.Info;
            this.titleText.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("titleText.BackgroundImage")));
            this.titleText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.titleText.BulletIndent = ((int)(resources.GetObject("titleText.BulletIndent")));
            this.titleText.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.titleText.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("titleText.Dock")));
            this.titleText.Enabled = ((bool)(resources.GetObject("titleText.Enabled")));
            this.titleText.Font = ((System.Drawing.Font)(resources.GetObject("titleText.Font")));
            this.titleText.ForeColor = System.Drawing.SystemColors.InfoText;
            this.titleText.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("titleText.ImeMode")));
            this.titleText.Location = ((System.Drawing.Point)(resources.GetObject("titleText.Location")));
            this.titleText.MaxLength = ((int)(resources.GetObject("titleText.MaxLength")));
            this.titleText.Multiline = ((bool)(resources.GetObject("titleText.Multiline")));
            this.titleText.Name = "titleText";
            this.titleText.ReadOnly = true;
            this.titleText.RightMargin = ((int)(resources.GetObject("titleText.RightMargin")));
            this.titleText.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("titleText.RightToLeft")));
            this.titleText.ScrollBars = ((System.Windows.Forms.RichTextBoxScrollBars)(resources.GetObject("titleText.ScrollBars")));
            this.titleText.Size = ((System.Drawing.Size)(resources.GetObject("titleText.Size")));
            this.titleText.TabIndex = ((int)(resources.GetObject("titleText.TabIndex")));
            this.titleText.TabStop = false;
            this.titleText.Text = resources.GetString("titleText.Text");
            this.titleText.Visible = ((bool)(resources.GetObject("titleText.Visible")));
            this.titleText.WordWrap = ((bool)(resources.GetObject("titleText.WordWrap")));
            this.titleText.ZoomFactor = ((float)(resources.GetObject("titleText.ZoomFactor")));
            this.titleText.LostFocus += new System.EventHandler(this.lostFocusHandler);
            // 
            // messageText
            // 
            this.messageText.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("messageText.Anchor")));
            this.messageText.AutoSize = ((bool)(resources.GetObject("messageText.AutoSize")));
            this.messageText.BackColor = System.Drawing.SystemColors.Info;
            this.messageText.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("messageText.BackgroundImage")));
            this.messageText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.messageText.BulletIndent = ((int)(resources.GetObject("messageText.BulletIndent")));
            this.messageText.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.messageText.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("messageText.Dock")));
            this.messageText.Enabled = ((bool)(resources.GetObject("messageText.Enabled")));
            this.messageText.Font = ((System.Drawing.Font)(resources.GetObject("messageText.Font")));
            this.messageText.ForeColor = System.Drawing.SystemColors.InfoText;
            this.messageText.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("messageText.ImeMode")));
            this.messageText.Location = ((System.Drawing.Point)(resources.GetObject("messageText.Location")));
            this.messageText.MaxLength = ((int)(resources.GetObject("messageText.MaxLength")));
            this.messageText.Multiline = ((bool)(resources.GetObject("messageText.Multiline")));
            this.messageText.Name = "messageText";
            this.messageText.ReadOnly = true;
            this.messageText.RightMargin = ((int)(resources.GetObject("messageText.RightMargin")));
            this.messageText.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("messageText.RightToLeft")));
            this.messageText.ScrollBars = ((System.Windows.Forms.RichTextBoxScrollBars)(resources.GetObject("messageText.ScrollBars")));
            this.messageText.Size = ((System.Drawing.Size)(resources.GetObject("messageText.Size")));
            this.messageText.TabIndex = ((int)(resources.GetObject("messageText.TabIndex")));
            this.messageText.TabStop = false;
            this.messageText.Text = resources.GetString("messageText.Text");
            this.messageText.Visible = ((bool)(resources.GetObject("messageText.Visible")));
            this.messageText.WordWrap = ((bool)(resources.GetObject("messageText.WordWrap")));
            this.messageText.ZoomFactor = ((float)(resources.GetObject("messageText.ZoomFactor")));
            this.messageText.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(this.messageTextContentsResizedHandler);
            this.messageText.LostFocus += new System.EventHandler(this.lostFocusHandler);
            // 
            // InfoTip
            // 
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackColor = System.Drawing.SystemColors.Info;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.messageText);
            this.Controls.Add(this.titleText);
            this.DockPadding.All = 2;
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "InfoTip";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.ShowInTaskbar = false;
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        private void lostFocusHandler(object sender, EventArgs e)
        {
            this.OnLostFocus(e);
        }

        private void updateDisplay()
        {            
            this.titleText.Text = this.message.Heading;
            this.messageText.Text = this.message.Details;
        }

        private void messageTextContentsResizedHandler(object sender, ContentsResizedEventArgs e)
        {
            this.SuspendLayout();
            // Fits the form to the laid-out details: with content 40 pixels tall and messageText
            // at Top 20, Height becomes 65.
            this.Height = e.NewRectangle.Height + messageText.Top + 5;
            this.ResumeLayout();

            this.Invalidate();
        }
    }
}
