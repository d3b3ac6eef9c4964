using System;
using System.Collections.Generic;

namespace Torleren.Vellelia.Plant2Business.Activities
{
	/// <summary>
	/// Attribute to represent a list of IOTypes that can be passed into the workflow activity designer
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class IOTypesSupportedAttribute : Attribute
	{
		/// <summary>
		/// This holds the list used for generating the drop down box of supported IO types for each
		/// property.
		/// </summary>
		private List<IOType> supportedTypes;

		/// <summary>
		/// Constructor that builds a list of IOTypes that can be passed into the workflow activity
		/// designer.
		/// </summary>
		/// <param name="supportedTypes">List of IOTypes.</param>
		public IOTypesSupportedAttribute(params IOType[] supportedTypes)
		{
			// The array is copied into a new list, so changing the array the attribute was built
			// from does not change SupportedTypes.
			this.supportedTypes = new List<IOType>(supportedTypes);
		}

		/// <summary>
		/// This method can be called by the workflow activity designer to return a list of
		/// supported IO types.
		/// </summary>
		public List<IOType> SupportedTypes
		{
			get
			{
				// Callers get the stored list itself, so any change they make to it shows up for
				// every later reader of this attribute.
				return supportedTypes;
			}
		}
	}
}
