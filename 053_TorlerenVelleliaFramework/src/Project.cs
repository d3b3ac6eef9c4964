using System;
using System.Collections.Generic;
using System.Reflection;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Data;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// A project: the tree of items, its languages and its run state.
	/// </summary>
	public class Project
	{
		readonly ChildItemsCollection items = new ChildItemsCollection();
		readonly ConfirmWritesManager confirmWritesManager = new ConfirmWritesManager();
		readonly List<ValidateDiagnosticMessage> diagnostics = new List<ValidateDiagnosticMessage>();

		public Project(string name, params DisplayLanguageInfo[] languages)
		{
			Name = name;
			Languages = languages;
		}

		public string Name { get; private set; }

		public DisplayLanguageInfo[] Languages { get; private set; }

		/// <summary>
		/// Gets the project's top items.
		/// </summary>
		public ChildItemsCollection Items { get { return items; } }

		public AllItemsCollection AllItems { get { return new AllItemsCollection(items); } }

		/// <summary>
		/// Gets an item by full name, or null.
		/// </summary>
		public Item this[string fullName] { get { return AllItems[fullName]; } }

		/// <summary>
		/// Gets or sets the project the server runs.
		/// </summary>
		public static Project Current { get; set; }

		/// <summary>
		/// Gets whether this is a client's copy of the project, where configuration is edited;
		/// the server's copy runs it.
		/// </summary>
		public bool IsClient { get; set; }

		/// <summary>
		/// Gets the manager of confirmed variable writes.
		/// </summary>
		public ConfirmWritesManager ConfirmWritesManager { get { return confirmWritesManager; } }

		/// <summary>
		/// Gets or sets whether the project runs.
		/// </summary>
		public bool IsRunning { get; set; }

		/// <summary>
		/// Gets the diagnostic messages items wrote.
		/// </summary>
		public IList<ValidateDiagnosticMessage> Diagnostics { get { return diagnostics; } }

		/// <summary>
		/// Gets or sets the check of a user's rights; every right is granted when none is set.
		/// </summary>
		public Func<Item, string, bool> Authorization { get; set; }

		public bool Authorize(Item item, string right)
		{
			return Authorization == null || Authorization(item, right);
		}

		/// <summary>
		/// Creates a top item of the type.
		/// </summary>
		public T AddNew<T>(string name, ChangeContext changeContext) where T : Item
		{
			return (T)CreateItem(typeof(T), name, null, changeContext);
		}

		public AllItemsByTypeCollection GetItemsByType(Type type)
		{
			List<Item> found = new List<Item>();
			foreach (Item item in AllItems)
			{
				if (type.IsInstanceOfType(item))
				{
					found.Add(item);
				}
			}
			return new AllItemsByTypeCollection(found);
		}

		internal Item CreateItem(Type type, string name, Item parent, ChangeContext changeContext)
		{
			Item item = (Item)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new object[] { this, new ItemRow(name, type) }, null);
			return item.Add(parent, changeContext) ? item : null;
		}
	}
}
