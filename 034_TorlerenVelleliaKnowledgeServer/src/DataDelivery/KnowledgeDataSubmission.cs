using System;
using System.Collections;
using System.Text;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server.DataDelivery;
using Torleren.Vellelia.General.Server.Exceptions;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Knowledge.Server.DataDelivery
{
	/// <summary>
	/// Represents the data to be submitted for a KnowledgeReportingPoint Data Submission.
	/// </summary>
	[Serializable]
	public class KnowledgeDataSubmission : ReportingPointDataSubmission
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the KnowledgeDataSubmission class with
		/// the specified objectId, sampleTime, dataCacheTag, timeout, throwOnTimeout, namedValues.
		/// </summary>
		/// <param name="objectId">Knowledge Reporting Point Object ID</param>
		/// <param name="sampleTime">Time of the data sample</param>
		/// <param name="dataCacheTag">Used to exclude data in the underlying DataCache that has already been submitted.</param>
		/// <param name="timeout">Time to wait for the submission to complete</param>
		/// <param name="throwOnTimeout">Determines whether a timeout exception will be thrown on timeout</param>
		/// <param name="namedValues">Case insensitive name/value collection of Knowledge Field values.</param>
		/// <param name="duration">Duration of the data sample</param>
		public KnowledgeDataSubmission(string objectId, DateTime sampleTime, string dataCacheTag, int timeout, bool throwOnTimeout,
		                               IDictionary namedValues, TimeSpan duration)
			: base(
				objectId, sampleTime, dataCacheTag, timeout, throwOnTimeout, namedValues)
		{
			// Check for null
			ArgumentCheck.IsNotNull(namedValues, "namedValues");

			// The duration is kept as given; it is only reduced to whole seconds when written to
			// the Duration field or the sample row.
			this.duration = duration;
		}

		public KnowledgeDataSubmission(DateTime timestamp, string objectId)
			: base(timestamp, objectId)
		{
		}

		public KnowledgeDataSubmission(string objectId)
			: base(objectId)
		{
		}

		#endregion

		#region Properties

		// Member variables
		private TimeSpan duration = TimeSpan.Zero;

		/// <summary>
		/// Gets or sets the duration of the data sample; TimeSpan.Zero when it is never set.
		/// </summary>
		public virtual TimeSpan Duration
		{
			// Read by the insert path and by ConvertToVelleliaRecord, which both store it as an Int32
			// count of seconds.
			get { return duration; }
			set { duration = value; }
		}

		#endregion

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
