namespace Torleren.Common.Gui
{
	/// <summary>
	/// Implements a basic presenter that is responsible for a single view.
	/// </summary>
	/// <typeparam name="TView">The type of the view.</typeparam>
	public abstract class Presenter<TView> : IPresenter<TView>
		where TView : class
	{
		private TView view;

		/// <summary>
		/// Gets or sets the view that this presenter is responsible for.
		/// </summary>
		public TView View
		{
			get { return view; }
			// OnViewChanged runs on every assignment, including null and re-assigning the same
			// view, so overrides must tolerate both.
			set { view = value; OnViewChanged(); }
		}

		/// <summary>
		/// Called when the view has been set up by the presenter.
		/// Override to add basic initialisation for the concrete view.
		/// </summary>
		public virtual void OnViewChanged()
		{
		}
	}
}
