/*
 * Registers the planning and recipe service implementations with the Autofac container, each
 * behind its interface and created once, so every resolution of that interface returns the same
 * instance.
 */
using Autofac;
using Autofac.Builder;
using Torleren.Vellelia.General.Server.DependencyInjection;
using Torleren.Vellelia.Planning.Common;
using Torleren.Vellelia.Planning.Recipe.Server;
using RecipeServices=Torleren.Vellelia.Planning.Recipe.Server.RecipeServices;

namespace Torleren.Vellelia.Planning.Server.DependencyInjection
{
    public class PlanningServicesModule : ServicesModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The lambda runs on first resolution; later resolutions reuse that instance.
            builder.Register(c => new PlanningServices()).As<IPlanningService>().SingletonScoped();
            builder.Register(c => new RecipeServices()).As<IRecipeService>().SingletonScoped();
        }
    }
}
