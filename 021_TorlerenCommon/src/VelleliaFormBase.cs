using System.ComponentModel;
using System.Windows.Forms;

namespace Torleren.Common
{
    /// <summary>
    /// Base Vellelia form.
    /// </summary>
    public class VelleliaFormBase : Form
    {
        #region Fields

        private Container components = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VelleliaFormBase"/> class.
        /// </summary>
        public VelleliaFormBase()
        {
            // A derived form's own InitializeComponent runs after this one, so its settings
            // override these defaults. AboutForm, for example, replaces FixedDialog with
            // SizableToolWindow.
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// These are the baseline dialog settings: fixed border, no minimize or maximize, centered
        /// on screen.
        /// </summary>
        private void InitializeComponent()
        {
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(490, 270);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VelleliaFormBase";
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Base";
        }

        #endregion
    }
}
