using System;

namespace Torleren.Vellelia.Controls
{
	/// <summary>
	/// Supports automatic export of InstrumentGraphic properties to/from HTML parameters
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class HtmlExportAttribute : Attribute
	{
		/// <summary>
		/// Gets indicator on if this property should be exported
		/// </summary>
		public bool Export
		{
			get
			{
				return this.export;
			}
		}
		readonly bool export;

		/// <summary>
		/// Create a new instance of the HtmlProperty
		/// </summary>
		/// <param name="export">Set true if this property is readable/writable</param>
		public HtmlExportAttribute(bool export)
		{
			// Only marks the property; whether it is exported is decided by code that reads this
			// attribute.
			this.export=export;
		}
	}
}
