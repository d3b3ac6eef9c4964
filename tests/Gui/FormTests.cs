/*
 * Checks that a Form<TView, TPresenter> resolves its presenter from the shared container when it
 * loads. Registered modules supply the presenter's constructor dependencies, and the form is
 * handed to the presenter as its view.
 */
using System.Windows.Forms;
using Autofac;
using Torleren.Vellelia.DependencyInjection;
using Xunit;

namespace Torleren.Common.Gui.Tests
{
    public interface IRecipeView
    {
    }

    public class RecipeStore
    {
    }

    public class RecipePresenter : Presenter<IRecipeView>
    {
        public RecipePresenter(RecipeStore store)
        {
            Store = store;
        }

        public RecipeStore Store { get; private set; }
    }

    public class RecipeForm : Form<IRecipeView, RecipePresenter>, IRecipeView
    {
    }

    public class RecipeModule : Module
    {
        /// <summary>
        /// Static so that the test can compare the injected store by reference.
        /// </summary>
        public static readonly RecipeStore Store = new RecipeStore();

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterInstance(Store);
        }
    }

    public class FormTests
    {
        [Fact]
        public void LoadingTheFormGetsItsPresenterFromTheContainerAndHandsItTheView()
        {
            Injection.RegisterModules<UIModule>();
            Injection.RegisterModules<RecipeModule>();

            using (var form = new RecipeForm())
            {
                // The presenter is absent until the form is shown and DoEvents lets its load run.
                Assert.Null(form.Presenter);
                form.Show();
                Application.DoEvents();

                Assert.Same(RecipeModule.Store, form.Presenter.Store);
                Assert.Same(form, form.Presenter.View);
            }
        }
    }
}
