using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Torleren.Common.Gui.Tests
{
    /// <summary>Answers the next modal dialog by its button, from a timer on the dialog's message loop.</summary>
    public sealed class ModalDialog
    {
        private readonly Timer timer = new Timer { Interval = 50 };

        private ModalDialog(string button, Action<Form> before)
        {
            int ticks = 0;
            timer.Tick += (sender, e) =>
            {
                // A dialog that has not come within five seconds is not waited for any longer.
                if (++ticks > 100)
                {
                    timer.Stop();
                }
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                Button answer = dialog == null ? null : all(dialog).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
                if (answer == null)
                {
                    return;
                }
                timer.Stop();
                Caption = dialog.Text;
                // Mono's message box draws its text itself and keeps it in a field of its own form.
                Text = string.Join("\n", dialog.Controls.Cast<Control>().Select(c => c.Text)
                    .Concat(dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(dialog)))
                    .Where(t => !string.IsNullOrEmpty(t)));
                if (before != null)
                {
                    before(dialog);
                }
                answer.PerformClick();
            };
            timer.Start();
        }

        public string Caption { get; private set; }

        /// <summary>The texts that the dialog shows.</summary>
        public string Text { get; private set; }

        /// <summary>Clicks the button of the next modal dialog that has it, after the optional look at the dialog.</summary>
        public static ModalDialog Answer(string button, Action<Form> before = null)
        {
            return new ModalDialog(button, before);
        }

        private static System.Collections.Generic.IEnumerable<Control> all(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(all));
        }
    }
}
