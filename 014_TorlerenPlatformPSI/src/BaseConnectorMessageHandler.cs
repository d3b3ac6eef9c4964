using Torleren.Platform.Net.Session;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// Ancestor class for all types of message handlers
	/// </summary>
	public abstract class BaseConnectorMessageHandler
	{
		#region Fields

		/// <summary>
		/// One facade shared by all handlers, so tag and subscription state is common to all of
		/// them.
		/// </summary>
		private readonly DataAccessFacade _dataAccessFacade;

		#endregion


		#region Methods

		/// <summary>
		/// A null reply means no immediate reply; oneway and asynchronous handlers reply through
		/// other paths.
		/// </summary>
		public abstract BasePsiReplyMessage ProcessRequest(BasePsiRequestMessage request, BaseConnector connector, ISession session);

		#endregion

		#region Properties

		/// <summary>
		/// Return a reference to our singleton dataaccess facade object instance
		/// </summary>
		protected DataAccessFacade DataAccessFacade
		{
			get
			{
				return this._dataAccessFacade;
			}
		}

		#endregion

		public BaseConnectorMessageHandler(DataAccessFacade dataAccessFacade)
		{
			this._dataAccessFacade = dataAccessFacade;
		}
	}
}
