using System.Collections.Generic;
using Autofac;
using Autofac.Core;

namespace Torleren.Vellelia.DependencyInjection
{
    /// <summary>
    /// A container that takes more modules after it is first used. Each module opens a nested
    /// lifetime scope over the previous one, so components resolve from all modules registered so
    /// far, and a later registration of a service wins over an earlier one.
    /// </summary>
    public class Container
    {
        private readonly object syncRoot = new object();
        private readonly Stack<ILifetimeScope> scopes = new Stack<ILifetimeScope>();

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="Container"/> class.
        /// </summary>
        public Container()
        {
            scopes.Push(new ContainerBuilder().Build());
        }

        /// <summary>
        /// Adds the registrations of the module.
        /// </summary>
        /// <param name="module">The module.</param>
        public void RegisterModule(IModule module)
        {
            lock (syncRoot)
            {
                scopes.Push(scopes.Peek().BeginLifetimeScope(builder => builder.RegisterModule(module)));
            }
        }

        /// <summary>
        /// Resolves the service from all registrations so far.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <returns>The component that provides the service.</returns>
        public T Resolve<T>()
        {
            ILifetimeScope current;
            lock (syncRoot)
            {
                current = scopes.Peek();
            }
            return current.Resolve<T>();
        }
    }
}
