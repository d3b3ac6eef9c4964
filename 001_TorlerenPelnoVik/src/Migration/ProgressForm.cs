using System;
using System.Windows.Forms;

namespace Torleren.PelnoVik.Migration
{
    /// <summary>
    /// A form for showing task progress.
    /// </summary>
    public partial class ProgressForm : Form
    {
        /// <summary>
        /// Refresh interval. (0.05s)
        /// </summary>
        private const int REFRESH_TIME = 50;

        /// <summary>
        /// Last refresh time.
        /// </summary>
        private int _lastTickCount = 0;

        /// <summary>
        /// True if the user has clicked the cancel button
        /// </summary>
        private bool _abort;
        
        /// <summary>
        /// Create and initialize progress form.
        /// </summary>
        public ProgressForm()
        {
            InitializeComponent();

            labelTask.Text = "";
            labelStatus.Text = "";
            _abort = false;
        }

        /// <summary>
        /// Current task text.
        /// </summary>
        public string TaskText
        {
            get { return labelTask.Text; }
            // Repaints without pumping messages, so Abort clicks are not processed by this setter.
            set { labelTask.Text = value; Refresh(); }
        }

        /// <summary>
        /// Current status text.
        /// </summary>
        public string StatusText
        {
            get { return labelStatus.Text; }
            // Pumps messages so the Abort button can be clicked between projects.
            set { labelStatus.Text = value; Refresh(); Application.DoEvents(); }
        }

        /// <summary>
        /// Maximum progress steps.
        /// </summary>
        public int Maximum
        {
            get { return barProgress.Maximum; }
            // Value is reset first so each newly opened table starts from an empty bar.
            set { barProgress.Value = 0; barProgress.Maximum = value; Refresh(); }
        }

        /// <summary>
        /// Step a progress index. If form not responding, refresh it.
        /// The application must do events, or the progress bar cannot show progress.
        /// </summary>
        public void Step()
        {
            barProgress.PerformStep();
            int tick = Environment.TickCount;
            // Repaints at most once per 50 ms. Integer subtraction still gives the elapsed time
            // when TickCount wraps to negative.
            if (tick - _lastTickCount > REFRESH_TIME)
            {
                _lastTickCount = tick;
                Refresh();
                Application.DoEvents();
            }
            else if (barProgress.Value == barProgress.Maximum)
            {
                Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// True if user clicked the abort button.
        /// </summary>
        public bool Abort
        {
            get { return _abort; }
        }

        void buttonAbort_Click(object sender, EventArgs e)
        {
            // Only ever set, never cleared. Each migration run creates a new ProgressForm.
            _abort = true;
        }

        private void ProgressForm_Load(object sender, EventArgs e)
        {
            if (Program.Configuration.Silent)
            {
                Visible = false;
                ShowInTaskbar = false;
                WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// This is a workaround for the main form shows when progress bar
        /// refresh in minimized silent mode.
        /// </summary>
        private void ProgressForm_Activated(object sender, EventArgs e)
        {
            if (Program.Configuration.Silent)
            {
                Visible = false;
            }
        }
    }
}
