/*
 * Runs the Runtime Manager as a single desktop instance. Main looks for a hidden window of a fixed
 * title; if one exists, it sends its own command line there as a trace and exits with 1. Otherwise
 * it checks the configuration (exit 2 on a duplicate server), builds the RuntimeManager, starts or
 * only loads its processes, and runs the message loop with or without RuntimeManagerForm. The loop
 * ends when the window closes or, with ExitAfterShutdown, when StopAll finishes. The form polls
 * the manager once a second and checks for a changed configuration every fifth tick.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Torleren.PelnoVik.RuntimeManager.Resources;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Start of the Runtime Manager: reads the configuration from the command line and the ini file,
    /// starts the runtime processes (none with -n) and shows them (nothing with -hidden). A second
    /// instance passes its command line to the first one as a trace and ends.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Window title searched for with FindWindow; finding it means a first instance is already
        /// running.
        /// </summary>
        private const string SingleInstanceWindow = "PelnoVikRuntimeManagerSingleInstanceHiddenWindow";

        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            // A null class name makes FindWindow match any window with this title; IntPtr.Zero
            // means none exists, so this is the first instance.
            bool firstInstance = InterOpUtil.FindWindow(null, SingleInstanceWindow) == IntPtr.Zero;
            var instances = new SingleInstanceMessageCommunication(firstInstance);
            if (!firstInstance)
            {
                // The second instance reaches the first one only through this trace, which the
                // handler added below logs, and it returns 1 without reading its configuration.
                instances.SendMessage(new CommunicationMessage(null, -1, CommunicationMessageTypeEnum.VerboseTrace, 0,
                    "Runtime Manager started again: " + String.Join(" ", args)));
                return 1;
            }

            var configuration = new TorlerenConfiguration(args);
            var eventLog = new ManagerEventLog();
            instances.MessageReceived += (sender, e) => eventLog.Information(e.Message.StringField);
            try
            {
                // A duplicate server ends the program with code 2 before any process starts; the
                // error is always logged, and is shown in a box only when the window is not
                // hidden.
                configuration.CheckDuplicateServer();
            }
            catch (InvalidConfigurationException e)
            {
                eventLog.Error(e.Message);
                if (!configuration.Hidden)
                    eventLog.ShowError(e.Message);
                return 2;
            }

            var manager = new RuntimeManager(configuration, new WindowMessageCommunication(), eventLog);
            eventLog.Information(String.Format("{0} {1}: {2}", UIResources.strTitleText, InterOpUtil.GetBuildLabel(), configuration.INIPath));
            // Without StartProcesses nothing is launched; LoadProcesses only builds the list and
            // attaches to processes whose ids the configuration already holds.
            if (configuration.StartProcesses)
                manager.StartAll();
            else
                manager.LoadProcesses();

            // When hidden, the context has no main form, so the message loop runs with no window
            // and only ExitThread below ends it; with the form, closing the form ends the loop.
            var context = configuration.Hidden ? new ApplicationContext() : new ApplicationContext(new RuntimeManagerForm(manager, configuration));
            // AllStopped comes at the end of StopAll, whether from the button or from a Stop
            // message of a process; it ends the program only when ExitAfterShutdown is set.
            manager.AllStopped += (sender, e) =>
            {
                if (configuration.ExitAfterShutdown)
                    context.ExitThread();
            };
            Application.Run(context);
            // Reached after the message loop has ended, which gives exit code 0.
            eventLog.Dispose();
            return 0;
        }
    }

    /// <summary>
    /// The Runtime Manager window: one row per runtime process with its state and message, and the
    /// buttons to start, stop or restart them, show their kernel or reload their runtime database. A change of the project or of the configuration is
    /// offered as a restart with the new configuration.
    /// </summary>
    public class RuntimeManagerForm : Form
    {
        private readonly RuntimeManager manager;
        private readonly TorlerenConfiguration configuration;
        /// <summary>
        /// One row per process; each row's Tag holds its ITorlerenProcess, which selected() reads
        /// back.
        /// </summary>
        private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
        /// <summary>
        /// A Windows Forms timer, so tick() runs on the UI thread once every 1000 ms.
        /// </summary>
        private readonly Timer refresh = new Timer { Interval = 1000 };
        /// <summary>
        /// Counts ticks so the configuration check runs on every fifth one, about every five
        /// seconds.
        /// </summary>
        private int ticks;
        /// <summary>
        /// True while the restart question is open; MessageBox.Show runs its own message loop, so
        /// the timer keeps ticking and would otherwise open a second box.
        /// </summary>
        private bool asking;

        public RuntimeManagerForm(RuntimeManager manager, TorlerenConfiguration configuration)
        {
            this.manager = manager;
            this.configuration = configuration;
            Text = UIResources.strTitleText + " - " + configuration.ProjectName;
            Icon = UIResources.Torleren;
            ClientSize = new Size(720, 260);
            // Six columns of width 110 whose order must match the texts array in tick(); the
            // message column is widened to 250 below.
            foreach (string column in new[] { UIResources.strColHeaderProcessText, UIResources.strColHeaderTypeText, UIResources.strColHeaderProcessIDText, UIResources.strCPU, UIResources.strColHeaderStatusText, UIResources.strColHeaderMsgText })
                list.Columns.Add(column, 110);
            list.Columns[5].Width = 250;

            // Right-to-left flow puts the first button added, Close, at the right edge and the
            // last, Start, at the left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(button(UIResources.strBtnCloseText, true, Close));
            // Both stop buttons are enabled only when the configuration grants AccessShutdown.
            buttons.Controls.Add(button(UIResources.strBtnShutdownAllText, configuration.AccessShutdown, manager.StopAll));
            buttons.Controls.Add(button(UIResources.strBtnStartAllText, true, manager.StartAll));
            // With no row selected, selected() returns null and these buttons do nothing.
            buttons.Controls.Add(button(UIResources.strToolStripMenuItemReload, true, () => selected()?.ReloadRDB()));
            buttons.Controls.Add(button(UIResources.strToolStripMenuItemKernel, true, () => selected()?.ShowKernel()));
            buttons.Controls.Add(button(UIResources.strToolStripMenuItemRestart, true, () => selected()?.Restart()));
            buttons.Controls.Add(button(UIResources.strToolStripMenuItemStop, configuration.AccessShutdown, () => selected()?.Stop()));
            buttons.Controls.Add(button(UIResources.strToolStripMenuItemStart, true, () => selected()?.Start()));
            Controls.Add(list);
            Controls.Add(buttons);

            refresh.Tick += (sender, e) => tick();
            refresh.Start();
            // Fills the rows at once, so they appear before the first timer tick.
            tick();
        }

        private static Button button(string text, bool enabled, Action action)
        {
            var button = new Button { Text = text, AutoSize = true, Enabled = enabled };
            button.Click += (sender, e) => action();
            return button;
        }

        private ITorlerenProcess selected()
        {
            return list.SelectedItems.Count == 0 ? null : (ITorlerenProcess)list.SelectedItems[0].Tag;
        }

        private void tick()
        {
            // Snapshot of the manager's list; rows and processes are matched by index for the rest
            // of this tick.
            var processes = manager.TorlerenProcesses.ToArray();
            // Rows are rebuilt only when the number of processes changes; each new row starts with
            // six cells and its process as Tag.
            if (list.Items.Count != processes.Length)
            {
                list.Items.Clear();
                foreach (var process in processes)
                    list.Items.Add(new ListViewItem(new string[6]) { Tag = process });
            }
            for (int i = 0; i < processes.Length; i++)
            {
                var process = processes[i];
                var status = process.ProcessStatus;
                // With Gas above zero the count is appended: message "Loading" and Gas 40 give
                // strMessageWithGasText formatted with "Loading", then a space and 40; otherwise
                // the message alone.
                string[] texts = { process.ComponentString, process.TypeString, process.ProcessIDString, process.CPU.ToString(), stateText(status.State),
                    status.Gas > 0 ? String.Format(UIResources.strMessageWithGasText, status.Message) + " " + status.Gas : status.Message };
                // Cells are written only when their text differs, so unchanged cells are not
                // rewritten every second.
                for (int c = 0; c < texts.Length; c++)
                    if (list.Items[i].SubItems[c].Text != texts[c])
                        list.Items[i].SubItems[c].Text = texts[c];
            }
            // Never checked while the question is already open or while the manager is shutting
            // down.
            if (++ticks % 5 == 0 && !asking && !manager.ShuttingDown && (configuration.HasProjectChanged() || configuration.HasConfigurationChanged()))
            {
                asking = true;
                if (MessageBox.Show(this, UIResources.strTorlerenConfigurationChanged.Replace("(%s)", "(" + configuration.INIPath + ")"), UIResources.strTitleText, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // On yes, the processes of this tick's snapshot are stopped one after another,
                    // each waiting for its end; then the configuration is reread from the same
                    // command line, the list is rebuilt and all are started.
                    foreach (var process in processes)
                        process.Stop();
                    configuration.ResetConfiguration(configuration.CommandLineArgs);
                    manager.LoadProcesses();
                    manager.StartAll();
                }
                asking = false;
            }
        }

        private static string stateText(InstanceStateEnum state)
        {
            switch (state)
            {
                case InstanceStateEnum.Starting: return UIResources.strStarting;
                case InstanceStateEnum.Running: return UIResources.strRunning;
                case InstanceStateEnum.Stopping: return UIResources.strStopping;
                case InstanceStateEnum.Reloading: return UIResources.strReloading;
                case InstanceStateEnum.Hanging: return UIResources.strHanging;
                case InstanceStateEnum.Exception: return UIResources.strException;
                // Any other state, including Stopped, is shown as stopped.
                default: return UIResources.strStopped;
            }
        }
    }
}
