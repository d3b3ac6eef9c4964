using System;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Collections;
using PluginFramework = Torleren.Platform.PluginFramework;


namespace Torleren.Platform.PSI
{
	/// <summary>
	/// Builds and stores the relationship between a message request type and the appropriate handler
	/// for that type of msg.
	/// </summary>
	public sealed class MessageHandlerBuilder
	{
		#region Fields

		/// <summary>
		/// Missing keys give null on the indexer; GetHandler uses TryGetValue so it can throw
		/// instead.
		/// </summary>
		private KeyNotFoundNullReturnDictionary<Type, BaseConnectorMessageHandler> _handlers; // Stores the mapping between a messages type and the handler for that msg.
		private DataAccessFacade _dataAccessFacade;

		#endregion
	
		#region Constructors

		/// <summary>
		/// Creates the data access facade and registers a handler for each request message type
		/// </summary>
        public MessageHandlerBuilder()
		{
		    this._dataAccessFacade = new DataAccessFacade();
            this._handlers = new KeyNotFoundNullReturnDictionary<Type, BaseConnectorMessageHandler>();
        
            this._handlers.Add(typeof(TagExistsRequestMessage), new TagExistsHandler(this._dataAccessFacade));
            this._handlers.Add(typeof(ResolveTagRequestMessage), new ResolveTagHandler(this._dataAccessFacade));
			this._handlers.Add(typeof(SubscribeRequestMessage), new SubscribeHandler(this._dataAccessFacade));
			this._handlers.Add(typeof(TagReadRequestMessage), new TagReadHandler(this._dataAccessFacade));
			this._handlers.Add(typeof(TagWriteRequestMessage), new TagWriteHandler(this._dataAccessFacade));
			// One instance serves all three control messages, since it switches on the runtime
			// type.
			OnewaySubscriptionHandler oneway = new OnewaySubscriptionHandler(this._dataAccessFacade);
			this._handlers.Add(typeof(ActivateSubscriptionMessage), oneway);
			this._handlers.Add(typeof(DeactivateSubscriptionMessage), oneway);
			this._handlers.Add(typeof(UnsubscribeMessage), oneway);

            this._handlers.Add(typeof(ReadPropertiesRequestMessage), new ReadPropertiesHandler(this._dataAccessFacade));
            
        }
		
		#endregion

		#region Properties

		/// <summary>
		/// Returns the singleton DataAccessFacade instance. Use of this property
		/// enables transport modules to pre-populate the DataAccessFacade prior to
		/// any negotiations with client code.
		/// </summary>
		public DataAccessFacade DataAccessFacadeObject
		{
			get { return this._dataAccessFacade; }
		}

		#endregion

		#region Methods
		
		/// <summary>
		/// Returns the BaseConnectorMessageHandler mapped to the incoming message type as per the contructor of this class.
		/// </summary>
		public BaseConnectorMessageHandler GetHandler(Type messageType)
		{
			BaseConnectorMessageHandler handler = null;
			// Matching is on the exact runtime type, so a subclass of a registered message type is
			// not found.
			if (!this._handlers.TryGetValue(messageType, out handler))
			{
				throw new NotImplementedException(string.Format("Could not find type {0} in the lookup message handlers table.", messageType.ToString()));
			}
			return handler;
		}
		
		#endregion
	}
}
