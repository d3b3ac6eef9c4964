using Autofac.Core;

namespace Torleren.Vellelia.DependencyInjection
{
    /// <summary>
    /// Holds the program's shared dependency injection container.
    /// </summary>
    public static class Injection
    {
        private static readonly object syncRoot = new object();
        private static Container container;

        /// <summary>
        /// Gets the shared container, created empty on first use.
        /// </summary>
        public static Container Container
        {
            get
            {
                lock (syncRoot)
                {
                    if (container == null)
                    {
                        container = new Container();
                    }
                    return container;
                }
            }
        }

        /// <summary>
        /// Adds the registrations of the module to the shared container.
        /// </summary>
        /// <typeparam name="TModule">The type of the module.</typeparam>
        public static void RegisterModules<TModule>()
            where TModule : IModule, new()
        {
            Container.RegisterModule(new TModule());
        }
    }
}
