using System.Windows.Forms;
using Autofac;

namespace Torleren.Common.Gui
{
    using Torleren.Vellelia.DependencyInjection;

    /// <summary>
    /// A Form with support for dependency injection.
    /// </summary>
    /// <typeparam name="TView">View defined by interface.</typeparam>
    /// <typeparam name="TPresenter">The type of the presenter.</typeparam>
    public abstract class Form<TView, TPresenter> : System.Windows.Forms.Form
        where TView : class
        where TPresenter : IPresenter<TView>
    {
        /// <summary>
        /// Gets or sets the presenter of the view.
        /// </summary>
        /// <value>The presenter of the view.</value>
        public TPresenter Presenter { get; set; }

        /// <summary>
        /// Overrides the OnLoad Event.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void OnLoad(System.EventArgs e)
        {
            // The presenter is resolved when the form loads, not when it is built, so the
            // container must be configured before the form is shown.
            Presenter = Injection.Container.Resolve<TPresenter>();

            // cast to interface to ensure that interface implementation is used, not the Form.
            var presenter = (IPresenter<TView>)Presenter;
            // If the form does not implement TView, the presenter's view is set to null.
            presenter.View = this as TView;

            // The presenter is wired before the base OnLoad, so Load handlers can already use it.
            base.OnLoad(e);
        }
    }
}
