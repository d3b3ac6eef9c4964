using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework.Validation;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// An item of a project's tree. Items are created by the framework through their
	/// (project, row) constructor, which derived types keep non-public.
	/// </summary>
	public abstract class Item
	{
		readonly Project project;
		readonly ItemRow itemRow;
		readonly ChildItemsCollection items;
		readonly ConfigPropertyCollection configProperties;
		readonly RuntimePropertyCollection properties;
		StringSet displayName;

		protected Item(Project project, ItemRow itemDataRow)
		{
			this.project = project;
			itemRow = itemDataRow;
			items = new ChildItemsCollection();
			configProperties = new ConfigPropertyCollection(this);
			properties = new RuntimePropertyCollection(GetType());
		}

		[Browsable(false)]
		public Project Project { get { return project; } }

		[Browsable(false)]
		public ItemRow ItemRow { get { return itemRow; } }

		public string Name { get { return itemRow.Name; } }

		/// <summary>
		/// Gets the dotted path of names from the project's top down to this item.
		/// </summary>
		public string FullName
		{
			get { return Parent == null ? Name : Parent.FullName + "." + Name; }
		}

		/// <summary>
		/// Gets or sets the display name in each language; the item's name until set.
		/// </summary>
		public StringSet DisplayName
		{
			get { return displayName ?? (StringSet)Name; }
			set { displayName = value; }
		}

		[Browsable(false)]
		public Item Parent { get; private set; }

		[Browsable(false)]
		public ChildItemsCollection Items { get { return items; } }

		[Browsable(false)]
		public ConfigPropertyCollection ConfigProperties { get { return configProperties; } }

		[Browsable(false)]
		public virtual byte[] IconBytes { get { return null; } }

		public virtual bool CanDelete { get { return true; } }
		public virtual bool CanMove { get { return true; } }
		public virtual bool CanRename { get { return true; } }

		/// <summary>
		/// Gets whether the item is still being created.
		/// </summary>
		[Browsable(false)]
		public bool Initializing { get; private set; }

		/// <summary>
		/// Gets whether the item runs: its project is started.
		/// </summary>
		[Browsable(false)]
		public virtual bool IsRunning { get { return project.IsRunning; } }

		/// <summary>
		/// Gets the run state: running while the project runs.
		/// </summary>
		[Browsable(false)]
		public RunState RunState { get { return IsRunning ? RunState.Running : RunState.Stopped; } }

		/// <summary>
		/// Gets the item's runtime values, such as its historical sample streams.
		/// </summary>
		[Browsable(false)]
		public RuntimePropertyCollection Properties { get { return properties; } }

		/// <summary>
		/// Gets or sets the place of the item among its siblings.
		/// </summary>
		public int DisplayOrderPersistenceValue { get; set; }

		/// <summary>
		/// Gives the item's full name.
		/// </summary>
		public override string ToString()
		{
			return FullName;
		}

		/// <summary>
		/// Gets whether the current user holds the right on this item.
		/// </summary>
		public virtual bool Authorize(string right)
		{
			return project.Authorize(this, right);
		}

		public ChildItemsCollection GetItemsByType(Type type)
		{
			ChildItemsCollection found = new ChildItemsCollection();
			foreach (Item item in items)
			{
				if (type.IsInstanceOfType(item))
				{
					found.Add(item);
				}
			}
			return found;
		}

		public Item GetFirstChildItemByType(Type type)
		{
			ChildItemsCollection found = GetItemsByType(type);
			return found.Count > 0 ? found[0] : null;
		}

		public T AddNew<T>() where T : Item
		{
			return AddNew<T>(items.GetNewName(defaultName(typeof(T))));
		}

		public T AddNew<T>(string name) where T : Item
		{
			return AddNew<T>(name, ChangeContext.User);
		}

		/// <summary>
		/// Creates a child of the type under the name; returns null when the new item cancels its
		/// adding.
		/// </summary>
		public T AddNew<T>(string name, ChangeContext changeContext) where T : Item
		{
			return (T)AddNew(typeof(T), name, changeContext);
		}

		/// <summary>
		/// Creates a child of the type under the name; returns null when the new item cancels its
		/// adding.
		/// </summary>
		public Item AddNew(Type type, string name, ChangeContext changeContext)
		{
			return project.CreateItem(type, name, this, changeContext);
		}

		/// <summary>
		/// Validates the item and its children; the messages go to the project's diagnostics.
		/// </summary>
		public bool Validate()
		{
			bool isValid = OnValidate();
			foreach (Item item in items)
			{
				isValid &= item.Validate();
			}
			return isValid;
		}

		/// <summary>
		/// Writes a diagnostic message of this item.
		/// </summary>
		public void WriteTraceMessage(ValidateDiagnosticMessage message)
		{
			project.Diagnostics.Add(message);
		}

		/// <summary>
		/// Writes a trace message of this item at the level.
		/// </summary>
		public void WriteTraceMessage(TraceLevel level, string format, params object[] args)
		{
			Trace.WriteLineIf(level <= TraceLevel.Info, FullName + ": " + string.Format(CultureInfo.InvariantCulture, format, args));
		}

		/// <summary>
		/// Writes an error of this item.
		/// </summary>
		public void WriteTraceMessage(Exception exception, string message)
		{
			Trace.TraceError("{0}: {1}: {2}", FullName, message, exception);
		}

		/// <summary>
		/// Writes a verbose log line of this item.
		/// </summary>
		public void LogVerbose(int category, string format, params object[] args)
		{
			WriteTraceMessage(TraceLevel.Verbose, format, args);
		}

		/// <summary>
		/// Renames the item; items that are sensitive to renames hear of every rename in the
		/// project.
		/// </summary>
		public void Rename(string newName)
		{
			string oldName = FullName;
			itemRow.Name = newName;
			foreach (Item item in project.AllItems)
			{
				if (item.IsSensitiveToRename())
				{
					item.OnItemRenamed(oldName, item == this ? FullName : newName);
				}
			}
		}

		/// <summary>
		/// Gets whether the item hears of the renames of other items.
		/// </summary>
		protected virtual bool IsSensitiveToRename()
		{
			return false;
		}

		/// <summary>
		/// Called when an item of the project was renamed.
		/// </summary>
		protected virtual void OnItemRenamed(string oldName, string newName)
		{
		}

		/// <summary>
		/// Called when a configuration value changed.
		/// </summary>
		protected virtual void OnPropertyChanged(ItemPropertyChangedEventArgs e)
		{
		}

		internal void RaisePropertyChanged(string name, object value)
		{
			if (!Initializing)
			{
				OnPropertyChanged(new ItemPropertyChangedEventArgs(name, value));
			}
		}

		/// <summary>
		/// Runs the validators of the item's type.
		/// </summary>
		protected virtual bool OnValidate()
		{
			Dictionary<Type, ItemTypeValidator> validators = new Dictionary<Type, ItemTypeValidator>();
			PopulateValidators(validators);
			bool isValid = true;
			foreach (ItemTypeValidator validator in validators.Values)
			{
				isValid &= validator.Validate(this);
			}
			return isValid;
		}

		/// <summary>
		/// Adds the validators of the type and of its base types.
		/// </summary>
		protected virtual void PopulateValidators(Dictionary<Type, ItemTypeValidator> validators)
		{
		}

		/// <summary>
		/// Called before the item is added; set Cancel to refuse it.
		/// </summary>
		protected virtual void OnAdding(CancelEventArgs args)
		{
		}

		/// <summary>
		/// Called once the new item is in its parent.
		/// </summary>
		protected virtual void OnCreated()
		{
		}

		internal bool Add(Item parent, ChangeContext changeContext)
		{
			Parent = parent;
			CancelEventArgs args = new CancelEventArgs();
			OnAdding(args);
			if (args.Cancel)
			{
				return false;
			}
			(parent == null ? project.Items : parent.Items).Add(this);
			Initializing = true;
			try
			{
				OnCreated();
			}
			finally
			{
				Initializing = false;
			}
			return true;
		}

		static string defaultName(Type type)
		{
			ItemDisplayAttribute display = (ItemDisplayAttribute)Attribute.GetCustomAttribute(type, typeof(ItemDisplayAttribute));
			return display != null ? display.DisplayName : type.Name;
		}
	}

	/// <summary>
	/// The stored configuration values of an item; a value never set gives the
	/// <see cref="DefaultValueAttribute"/> of the item's property of that name.
	/// </summary>
	public class ConfigPropertyCollection
	{
		readonly Item owner;
		readonly Type itemType;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal ConfigPropertyCollection(Item owner)
		{
			this.owner = owner;
			itemType = owner.GetType();
		}

		public object this[string name]
		{
			get
			{
				object value;
				if (values.TryGetValue(name, out value))
				{
					return value;
				}
				PropertyInfo property = itemType.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				DefaultValueAttribute defaultValue = property == null ? null
					: (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
				return defaultValue == null ? null : defaultValue.Value;
			}
			set
			{
				values[name] = value;
				owner.RaisePropertyChanged(name, value);
			}
		}

		public bool Contains(string name)
		{
			return values.ContainsKey(name);
		}
	}
}

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// Whether an item runs.
	/// </summary>
	public enum RunState
	{
		Stopped,
		Running
	}

	/// <summary>
	/// A configuration value of an item changed.
	/// </summary>
	public class ItemPropertyChangedEventArgs : EventArgs
	{
		public ItemPropertyChangedEventArgs(string propertyName, object value)
		{
			PropertyName = propertyName;
			Value = value;
		}

		public string PropertyName { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>
	/// The runtime values of an item; a value never set of a property marked
	/// <see cref="HistoricalPropertyAttribute"/> is created empty on first use.
	/// </summary>
	public class RuntimePropertyCollection
	{
		readonly Type itemType;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal RuntimePropertyCollection(Type itemType)
		{
			this.itemType = itemType;
		}

		public object this[string name]
		{
			get
			{
				lock (values)
				{
					object value;
					if (!values.TryGetValue(name, out value))
					{
						PropertyInfo property = itemType.GetProperty(name);
						if (property != null && Attribute.IsDefined(property, typeof(HistoricalPropertyAttribute)))
						{
							value = Activator.CreateInstance(property.PropertyType);
							values.Add(name, value);
						}
					}
					return value;
				}
			}
			set
			{
				lock (values)
				{
					values[name] = value;
				}
			}
		}
	}
}
