/*
 * Checks that a bootstrapper run builds the shared dependency container, shows the shell form and
 * pairs it with its presenter. ShellBootstrapper supplies the ShellForm through CreateShell. The
 * form closes itself once it has been shown, so Run returns. The test then reads what the run left
 * behind: the container, the presenter and its view, the caption the presenter set, and the
 * disposed form.
 */
using System;
using System.Windows.Forms;
using Autofac;
using Torleren.Vellelia.DependencyInjection;
using Xunit;

namespace Torleren.Common.Gui.Tests
{
    public interface IShellView
    {
        string Caption { get; set; }
    }

    public class ShellPresenter : Presenter<IShellView>
    {
        public override void OnViewChanged()
        {
            if (View != null)
            {
                // GetType gives the runtime type, so the caption here is "Shell of
                // ShellPresenter", which is the text the test expects.
                View.Caption = "Shell of " + GetType().Name;
            }
        }
    }

    public class ShellForm : Form<IShellView, ShellPresenter>, IShellView
    {
        public bool WasShown { get; private set; }

        public string Caption
        {
            get { return Text; }
            set { Text = value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            WasShown = true;
            // Ends the message loop that Bootstrapper.Run started.
            BeginInvoke(new Action(Close));
        }
    }

    public class ShellBootstrapper : Bootstrapper<ShellForm>
    {
        protected override ShellForm CreateShell()
        {
            return new ShellForm();
        }
    }

    public class BootstrapperTests
    {
        [Fact]
        public void RunBuildsTheContainerAndShowsTheShellWithItsPresenter()
        {
            var bootstrapper = new ShellBootstrapper();
            bootstrapper.Run();

            Assert.Same(Injection.Container, bootstrapper.Container);
            Assert.True(bootstrapper.Shell.WasShown);
            Assert.NotNull(bootstrapper.Shell.Presenter);
            Assert.Same(bootstrapper.Shell, bootstrapper.Shell.Presenter.View);
            Assert.Equal("Shell of ShellPresenter", bootstrapper.Shell.Text);
            // A form that is shown without being modal is disposed when it closes, which shows
            // that the self-close in OnShown really ran.
            Assert.True(bootstrapper.Shell.IsDisposed);
        }
    }
}
