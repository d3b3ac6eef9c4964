/*
 * Ordered list of named field values with case-insensitive name lookup, usable only through
 * subclasses because the constructor is protected; AddFieldData appends without checking for an
 * existing name, so duplicate names can exist.
 */
using System;
using System.Collections.Generic;

using Torleren.Platform.Scheduling.Interfaces;

namespace Torleren.Platform.Scheduling
{
	public class FieldsManager : IFields
	{
		private List<KeyValuePair<string, IConvertible>> Fields
		{
			get;
			set;
		}

		protected FieldsManager()
		{	
			Fields = new List<KeyValuePair<string, IConvertible>>();
		}

		/// <summary>
		/// Returns the string form of the first field whose name matches ignoring case, or null if
		/// there is none; a matching field whose value is null throws.
		/// </summary>
		public string GetfieldData(string fieldName)
		{
			for (int i = 0; i < Fields.Count; i++)
			{
				KeyValuePair<string, IConvertible> pair = Fields[i];
				if (pair.Key.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
				{
					return Fields[i].Value.ToString();
				}
			}

			return null;
		}

		public void AddFieldData(string name, IConvertible value)
		{
			Fields.Add(new KeyValuePair<string, IConvertible>(name, value));
		}

		/// <summary>
		/// Only the first match is replaced, and the replacement moves to the end of the list under
		/// the new spelling of the name; a name with no match leaves the list unchanged.
		/// </summary>
		public void UpdateFieldData(string name, IConvertible value)
		{
			for (int i = 0; i < Fields.Count; i++)
			{
				if (Fields[i].Key.Equals(name, StringComparison.InvariantCultureIgnoreCase))
				{
					Fields.RemoveAt(i);
					Fields.Add(new KeyValuePair<string, IConvertible>(name, value));
					return;
				}
			}
		}
	}
}
