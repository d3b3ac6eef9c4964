using System;
using System.Linq;
using Autofac;
using Autofac.Features.ResolveAnything;

namespace Torleren.Common.Gui
{
    /// <summary>
    /// Registers what the forms of this library resolve from the container: a
    /// <see cref="Form{TView, TPresenter}"/> resolves its presenter by type when it loads, so each
    /// concrete presenter class is built on demand, with its own dependencies from the container.
    /// </summary>
    public class UIModule : Module
    {
        /// <summary>
        /// Adds the registrations of this module.
        /// </summary>
        /// <param name="builder">The container builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(isPresenter));
        }

        private static bool isPresenter(Type type)
        {
            return type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IPresenter<>));
        }
    }
}
