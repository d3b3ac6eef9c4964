/*
 * Carries values a user edited to a data manager. Each EditedDataDescriptor holds one value with
 * its set id, data id, field name and target table. EditedDataDescriptorCollection keys the
 * descriptors by field name and adds the user, comment, location and sample time. Through
 * IDataSubmission a manager reads and sets the collection's set id. The typed getters look a value
 * up by name and convert it with the invariant display format.
 */
using System;
using System.Collections;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// Data handed to a data manager to store in one transaction; the manager sets the set id
	/// it stored the data under.
	/// </summary>
	public interface IDataSubmission
	{
		int SetId { get; set; }
	}

	/// <summary>
	/// One value a user edited, with where it is stored.
	/// </summary>
	[Serializable]
	public class EditedDataDescriptor
	{
		/// <summary>
		/// Without a data id the descriptor takes -1 and is not marked as new data.
		/// </summary>
		public EditedDataDescriptor(int setId, string name, object editedValue, TableType baseTable)
			: this(setId, -1, name, editedValue, baseTable, false)
		{
		}

		public EditedDataDescriptor(int setId, string name, object editedValue, TableType baseTable, bool isNewData)
			: this(setId, -1, name, editedValue, baseTable, isNewData)
		{
		}

		public EditedDataDescriptor(int setId, int dataId, string name, object editedValue, TableType baseTable)
			: this(setId, dataId, name, editedValue, baseTable, false)
		{
		}

		public EditedDataDescriptor(int setId, int dataId, string name, object editedValue, TableType baseTable, bool isNewData)
		{
			SetId = setId;
			DataId = dataId;
			Name = name;
			EditedValue = editedValue;
			BaseTable = baseTable;
			IsNewData = isNewData;
		}

		public int SetId { get; set; }
		public int DataId { get; set; }
		public string Name { get; private set; }
		public object EditedValue { get; set; }
		public TableType BaseTable { get; private set; }
		public bool IsNewData { get; private set; }
		public string Comment { get; set; }
		public int DataStatus { get; set; }
		public StringType StringType { get; set; }
	}

	/// <summary>
	/// The edited values of one record by field name, with who edited them and why.
	/// </summary>
	[Serializable]
	public class EditedDataDescriptorCollection : DictionaryBase, IDataSubmission
	{
		/// <summary>
		/// Starting at -1 makes SetId fall back to a descriptor's set id; the sample time is the
		/// moment of creation in UTC.
		/// </summary>
		public EditedDataDescriptorCollection() : this(-1, null, DateTime.UtcNow) { }

		public EditedDataDescriptorCollection(int setId, string userName, DateTime sampleTimeUTC)
		{
			SetId = setId;
			UserName = userName;
			SampleTimeUTC = sampleTimeUTC;
		}

		/// <summary>
		/// Gets or sets the set id; a collection without one takes that of its first value.
		/// </summary>
		public int SetId
		{
			get
			{
				// Example: a collection built with -1 that holds one descriptor of set 7 reports
				// 7, and an empty one reports -1. With several descriptors, the one returned
				// follows the hashtable's enumeration order, not the order of Add.
				if (setId == -1)
				{
					foreach (EditedDataDescriptor descriptor in Dictionary.Values)
					{
						return descriptor.SetId;
					}
				}
				return setId;
			}
			set { setId = value; }
		}

		int setId;

		public string UserName { get; set; }
		public string Comment { get; set; }
		public string Location { get; set; }
		public DateTime SampleTimeUTC { get; private set; }

		public ICollection Values { get { return Dictionary.Values; } }

		public EditedDataDescriptor this[string name]
		{
			get { return (EditedDataDescriptor)Dictionary[name]; }
		}

		public void Add(EditedDataDescriptor descriptor)
		{
			// The key is the descriptor's Name, which cannot change afterwards. Adding a second
			// descriptor with the same name throws ArgumentException.
			Dictionary.Add(descriptor.Name, descriptor);
		}

		public bool ContainsKey(string name)
		{
			return Dictionary.Contains(name);
		}

		public void Remove(string name)
		{
			Dictionary.Remove(name);
		}

		public string GetEditedString(string name)
		{
			return GetEditedString(name, null);
		}

		public string GetEditedString(string name, string defaultValue)
		{
			object value = getEditedValue(name);
			// A missing name or a null edited value gives defaultValue.
			return value == null ? defaultValue : Convert.ToString(value, DisplayFormatInfo.InvariantDisplayFormat);
		}

		public DateTime GetEditedDateTime(string name)
		{
			// There is no default here: a missing name yields null, which Convert.ToDateTime turns
			// into DateTime.MinValue.
			return Convert.ToDateTime(getEditedValue(name), DisplayFormatInfo.InvariantDisplayFormat);
		}

		public bool GetEditedBoolean(string name, bool defaultValue)
		{
			object value = getEditedValue(name);
			return value == null ? defaultValue : Convert.ToBoolean(value, DisplayFormatInfo.InvariantDisplayFormat);
		}

		public TimeSpan GetEditedTimeSpan(string name, TimeSpan defaultValue)
		{
			object value = getEditedValue(name);
			if (value == null)
			{
				return defaultValue;
			}
			// A value that is not already a TimeSpan is read as seconds; for example 90 gives 1
			// minute 30 seconds.
			return value is TimeSpan ? (TimeSpan)value
				: TimeSpan.FromSeconds(Convert.ToDouble(value, DisplayFormatInfo.InvariantDisplayFormat));
		}

		object getEditedValue(string name)
		{
			// The indexer returns null for an unknown name, so each getter treats a missing name
			// like a null value.
			EditedDataDescriptor descriptor = this[name];
			return descriptor == null ? null : descriptor.EditedValue;
		}
	}
}
