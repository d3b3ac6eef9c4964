using System;
using System.Text;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server.DataDelivery;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Knowledge.Server.DataDelivery
{
	/// <summary>
	/// Represents a Knowledge data submission.
	/// </summary>
	[Serializable]
	public class KnowledgeDataSubmission : ReportingPointDataSubmission
	{
		/// <summary>
		/// The backing variable for the Duration property.
		/// </summary>
		private TimeSpan duration = TimeSpan.Zero;

		public KnowledgeDataSubmission(DateTime timestamp, string objectId)
			: base(timestamp, objectId)
		{
		}

		public KnowledgeDataSubmission(string objectId)
			: base(objectId)
		{
		}

		/// <summary>
		/// Defaults to TimeSpan.Zero when it is never set.
		/// </summary>
		public virtual TimeSpan Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		/// <summary>
		/// Creates the header for the data submission.
		/// </summary>
		/// <param name="formatProvider">The value to use when translating to string.</param>
		/// <returns>The header for the data submission.</returns>
		protected override string CreateHeader(IFormatProvider formatProvider)
		{
			StringBuilder header = new StringBuilder(base.CreateHeader(formatProvider));

			// The duration goes into the header after the base fields, so it always comes last.
			header.Append(FormatNameValue("Duration", Duration, formatProvider));

			// Converted with the invariant display format, so the header text does not depend on
			// the server culture.
			return Convert.ToString(header, DisplayFormatInfo.InvariantDisplayFormat);
		}
	}
}
