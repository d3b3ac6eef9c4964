using System.Windows.Forms;
using Autofac;

namespace Torleren.Common.Gui
{
    using Torleren.Vellelia.DependencyInjection;

    /// <summary>
    /// Starts an application with a configured dependency injection container.
    /// </summary>
    /// <typeparam name="TShell">The type of the main form.</typeparam>
    public abstract class Bootstrapper<TShell>
        where TShell : Form
    {
        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>The container.</value>
        public Container Container { get; private set; }

        /// <summary>
        /// Gets the shell.
        /// </summary>
        /// <value>The shell.</value>
        public TShell Shell { get; private set; }

        /// <summary>
        /// Run the application.
        /// </summary>
        public void Run()
        {
            Run(true);
        }

        /// <summary>
        /// Run the application.
        /// </summary>
        /// <param name="autoRun">True to start the message loop with the shell.</param>
        public void Run(bool autoRun)
        {
            // The container is created and configured before the shell, so the shell and its forms
            // can resolve services while they are built.
            Container = CreateContainer();
            ConfigureContainer();

            Shell = CreateShell();

            // With autoRun false the shell is created but not shown, and the caller must start the
            // message loop itself.
            if (autoRun)
            {
                // This call blocks until the shell closes.
                Application.Run(Shell);
            }
        }

        /// <summary>
        /// Creates the shell.
        /// </summary>
        /// <returns>The shell.</returns>
        protected abstract TShell CreateShell();

        /// <summary>
        /// Creates the service container.
        /// </summary>
        /// <returns>The container.</returns>
        protected virtual Container CreateContainer()
        {
            // The default returns the shared Injection container, so Form's OnLoad resolves from
            // the same container.
            return Injection.Container;
        }

        /// <summary>
        /// Configures the container.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            // Overrides that register their own modules should call this base method, or UIModule
            // is not registered.
            Injection.RegisterModules<UIModule>();
        }
    }
}
