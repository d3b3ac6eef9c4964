using System;

namespace Torleren.Common.Gui
{
	/// <summary>
	/// Provides a generic way to pass data with an <see cref="EventArgs"/> instance.
	/// </summary>
	/// <typeparam name="TData">The data type to pass.</typeparam>
	public class DataEventArgs<TData> : EventArgs
	{
		/// <summary>
		/// The reference is kept as passed, so a mutable TData can still change after the event is
		/// raised.
		/// </summary>
		private readonly TData data;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataEventArgs{TData}"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		public DataEventArgs(TData data)
		{
			this.data = data;
		}

		/// <summary>
		/// Gets the data associated with the <see cref="DataEventArgs{TData}"/>.
		/// </summary>
		public TData Data
		{
			get { return this.data; }
		}
	}
}
