namespace Torleren.Platform.PSI
{
	using System;

	/// <summary>
	/// Update constraint to decide if a value is published.
	/// </summary>
	[Serializable]
	public enum ValueUpdateMode : ushort
	{
		/// <summary>Value is publish if peer and runtime state are standby or duty.</summary>
		Normal = 0,
		/// <summary>Value is unconditionally published.</summary>
		Unconditional = 1,
		/// <summary>Value is written and pubish is denied.</summary>
		NoUpdate = 2,
		/// <summary>Value is published only if peer state is not duty.</summary>
		PeerUpdate = 3,
		/// <summary>Value is published and PSIM re-published only if peer state is not duty.</summary>
		Write = 4,
		/// <summary>Standby server: value is published and PSIM re-published.</summary>
		StandbyWrite = 5,
		IfChanged = Normal,
		AlwaysOnUpdate = Unconditional,
		Peer = PeerUpdate,
		Internal = 6,
		SkipValidation = 7,
		TimestampOnUpdate = 8,
		WriteLightweightSubscriptionState = 9,
		WriteUpdateImmediately = 10,
		WriteUpdateLocalAndPersist = 11
	}

	/// <summary>
	/// Update constraint to decide if a value is published.
	/// </summary>
	[Serializable]
	public enum ValueUpdateModeServerClient : ushort
	{
		/// <summary>Value is published.</summary>
		All = 0,
		/// <summary>Value is published on server only.</summary>
		Server = 1,
		/// <summary>Value is published on client only.</summary>
		Client = 2,
		ClientOtherUpdate = 3,
		Invalid = 4,
		LazyValue = 5,
		TagElement = 6,
		Value = 7
	}
}
