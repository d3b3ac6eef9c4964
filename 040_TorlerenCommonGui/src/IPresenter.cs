using System;

namespace Torleren.Common.Gui
{
	/// <summary>
	/// Defines basic method for presenter <see cref="IPresenter{TView}"/>
	/// </summary>
	/// <typeparam name="TView">Type of the view</typeparam>
	public interface IPresenter<TView>
		where TView : class
	{
		/// <summary>
		/// Gets or sets the view that this presenter is responsible for.
		/// </summary>
		TView View { get; set; }

		/// <summary>
		/// Called when the view has been set up by the presenter
		/// </summary>
		void OnViewChanged();
	}
}
