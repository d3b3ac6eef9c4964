using System;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// Names how an item type is shown: its display name, its group and its icon resource.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ItemDisplayAttribute : Attribute
	{
		public ItemDisplayAttribute(string displayName, string group, string iconResource)
		{
			DisplayName = displayName;
			Group = group;
			IconResource = iconResource;
		}

		public string DisplayName { get; private set; }
		public string Group { get; private set; }
		public string IconResource { get; private set; }
	}

	/// <summary>
	/// Marks an item type that is not offered for display in the add-item lists.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class NoItemDisplayAttribute : Attribute
	{
	}

	/// <summary>
	/// Names a type under which items of the marked type may be added; with
	/// <c>includeDerived</c> its derived types too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ParentAllowedAttribute : Attribute
	{
		public ParentAllowedAttribute(Type parentType) : this(parentType, false) { }

		public ParentAllowedAttribute(Type parentType, bool includeDerived)
		{
			ParentType = parentType;
			IncludeDerived = includeDerived;
		}

		public Type ParentType { get; private set; }
		public bool IncludeDerived { get; private set; }
	}

	/// <summary>
	/// Names a type under which items of the marked type may not be added by a user.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ParentDeniedAttribute : Attribute
	{
		public ParentDeniedAttribute(Type parentType)
		{
			ParentType = parentType;
		}

		public Type ParentType { get; private set; }
	}

	/// <summary>
	/// Names a type of child that items of the marked type may hold.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ChildAllowedAttribute : Attribute
	{
		public ChildAllowedAttribute(Type childType)
		{
			ChildType = childType;
		}

		public Type ChildType { get; private set; }
	}

	/// <summary>
	/// Marks an item type that holds no children added by a user.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class NoChildrenAllowedAttribute : Attribute
	{
	}

	/// <summary>
	/// Offers the marked method as a menu command of the item, in the given order.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MenuCommandAttribute : Attribute
	{
		public MenuCommandAttribute(string text) : this(text, 0) { }

		public MenuCommandAttribute(string text, int order)
		{
			Text = text;
			Order = order;
		}

		public string Text { get; private set; }
		public int Order { get; private set; }
	}

	/// <summary>
	/// Marks a property that is stored with the item's configuration.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ConfigPropertyAttribute : Attribute
	{
	}
}
