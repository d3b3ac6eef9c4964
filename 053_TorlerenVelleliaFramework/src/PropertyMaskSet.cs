using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// The flags a property mask set holds: whole-item read-only flags, and per property name a
	/// mask on the server or on the client side.
	/// </summary>
	public enum PropertyFlags
	{
		ReadOnlyFullName,
		ReadOnlyDefinition,
		ReadOnlyVelleliaObjectId,
		Server,
		Client,
		CoreSystemProperty,
		StandardSystemReadOnlyProperty,
		StandardSystemProperty,
		RequiredProperty,
		IgnoredProperty
	}

	/// <summary>
	/// A named set of property masks that items take by naming the set in their
	/// <c>PropertyMaskSets</c> list; registered once per process.
	/// </summary>
	public class PropertyMaskSet
	{
		const char separator = ';';
		static readonly Dictionary<string, PropertyMaskSet> registered = new Dictionary<string, PropertyMaskSet>();
		readonly Dictionary<string, bool> flags = new Dictionary<string, bool>();

		public PropertyMaskSet(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Gets or sets the assembly that holds the display resources of the masked item.
		/// </summary>
		public Assembly ResourcesAssembly { get; set; }

		/// <summary>
		/// Gets or sets the key prefix of the display resources, when it is not the set's name.
		/// </summary>
		public string ResourcesIdentifier { get; set; }

		public bool this[PropertyFlags flag]
		{
			get { return this[flag, null]; }
			set { this[flag, null] = value; }
		}

		public bool this[PropertyFlags flag, string propertyName]
		{
			get
			{
				bool value;
				return flags.TryGetValue(flag + ":" + propertyName, out value) && value;
			}
			set { flags[flag + ":" + propertyName] = value; }
		}

		/// <summary>
		/// Registers the set under its name.
		/// </summary>
		public static void Register(PropertyMaskSet set)
		{
			lock (registered)
			{
				registered[set.Name] = set;
			}
		}

		/// <summary>
		/// Gets a registered set, or null.
		/// </summary>
		public static PropertyMaskSet Get(string name)
		{
			lock (registered)
			{
				PropertyMaskSet set;
				registered.TryGetValue(name, out set);
				return set;
			}
		}

		/// <summary>
		/// Adds a set name to a list of set names, once.
		/// </summary>
		public static string Add(string maskSets, string name)
		{
			List<string> names = Split(maskSets).ToList();
			if (!names.Contains(name))
			{
				names.Add(name);
			}
			return string.Join(separator.ToString(), names.ToArray());
		}

		/// <summary>
		/// Gets the set names of a list.
		/// </summary>
		public static IEnumerable<string> Split(string maskSets)
		{
			return (maskSets ?? string.Empty).Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
