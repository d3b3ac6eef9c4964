using System;

namespace Torleren.Vellelia.Runtime.Data
{
	/// <summary>
	/// The runtime value of one property of an item.
	/// </summary>
	[Serializable]
	public sealed class PropertyRow
	{
		readonly string name;
		readonly object value;
		readonly DateTime time;

		public PropertyRow(string name, object value, DateTime time)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			this.name = name;
			this.value = value;
			this.time = time;
		}

		/// <summary>
		/// Gets the name of the property.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the value of the property.
		/// </summary>
		public object Value
		{
			get { return value; }
		}

		/// <summary>
		/// Gets the time at which the property took its value.
		/// </summary>
		public DateTime Time
		{
			get { return time; }
		}
	}
}
