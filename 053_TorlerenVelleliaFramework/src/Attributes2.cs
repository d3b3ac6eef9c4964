using System;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// Names the item type a property selects; with <c>includeDerived</c> its derived types too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ItemSelectorAttribute : Attribute
	{
		public ItemSelectorAttribute(Type itemType) : this(itemType, false) { }

		public ItemSelectorAttribute(Type itemType, bool includeDerived)
		{
			ItemType = itemType;
			IncludeDerived = includeDerived;
		}

		public Type ItemType { get; private set; }
		public bool IncludeDerived { get; private set; }
	}

	/// <summary>
	/// Marks a property whose history an operation of the given type computes into the named
	/// historical property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class HistoricalOperationAttribute : Attribute
	{
		public HistoricalOperationAttribute(Type operationType, string outputPropertyName)
		{
			OperationType = operationType;
			OutputPropertyName = outputPropertyName;
		}

		public Type OperationType { get; private set; }
		public string OutputPropertyName { get; private set; }
	}

	/// <summary>
	/// Marks a runtime property whose values are kept over time.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class HistoricalPropertyAttribute : Attribute
	{
		public bool AllowTypeChangeOnWrite { get; set; }
	}

	/// <summary>
	/// Where the code runs: in a client program editing the configuration, or in the server.
	/// </summary>
	public static class ActionContext
	{
		[ThreadStatic]
		static bool isClient;

		public static bool IsClient
		{
			get { return isClient; }
			set { isClient = value; }
		}
	}
}
