using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using Torleren.Common.Globalization;
using Torleren.Vellelia.General.Common;

namespace Torleren.Vellelia.General.Server.DataDelivery
{
	/// <summary>
	/// Stores one data submission in the transaction.
	/// </summary>
	public delegate void DataSubmissionHandler(IDbTransaction transaction, IDataSubmission dataSubmission);

	/// <summary>
	/// Data sent to a module's data manager to be stored as one record of an object.
	/// </summary>
	[Serializable]
	public abstract class DataSubmission : IDataSubmission
	{
		protected DataSubmission(DateTime created, string objectId)
		{
			Created = created;
			ObjectID = objectId;
			SetId = -1;
		}

		/// <summary>
		/// Gets the time the record was taken.
		/// </summary>
		public DateTime Created { get; private set; }

		/// <summary>
		/// Gets the full name of the object the record belongs to.
		/// </summary>
		public string ObjectID { get; private set; }

		/// <summary>
		/// Gets or sets the set id the record was stored under; -1 before.
		/// </summary>
		public int SetId { get; set; }

		public override string ToString()
		{
			return CreateHeader(DisplayFormatInfo.InvariantDisplayFormat);
		}

		/// <summary>
		/// Describes the submission as name=value pairs.
		/// </summary>
		protected virtual string CreateHeader(IFormatProvider formatProvider)
		{
			return FormatNameValue("ObjectID", ObjectID, formatProvider) + FormatNameValue("Created", Created, formatProvider);
		}

		protected static string FormatNameValue(string name, object value, IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "{0}={1};", name, value);
		}
	}

	/// <summary>
	/// A record captured by a reporting point: the values of its fields by name.
	/// </summary>
	[Serializable]
	public class ReportingPointDataSubmission : DataSubmission
	{
		readonly Hashtable values = new Hashtable();

		public ReportingPointDataSubmission(DateTime timestamp, string objectId) : base(timestamp, objectId) { }

		public ReportingPointDataSubmission(string objectId) : this(DateTime.UtcNow, objectId) { }

		/// <summary>
		/// A record of the named field values taken at sampleTime. A submission is stored at once
		/// when it is processed, and no data cache is kept, so dataCacheTag, timeout and
		/// throwOnTimeout change nothing. A null namedValues is left to the caller to refuse.
		/// </summary>
		public ReportingPointDataSubmission(string objectId, DateTime sampleTime, string dataCacheTag, int timeout, bool throwOnTimeout, IDictionary namedValues)
			: this(sampleTime, objectId)
		{
			if (namedValues != null)
			{
				foreach (DictionaryEntry entry in namedValues)
				{
					values[entry.Key] = new DataSubmissionValue((string)entry.Key, entry.Value);
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="DataSubmissionValue"/>s by field name.
		/// </summary>
		public IDictionary Values { get { return values; } }
	}

	/// <summary>
	/// New values for fields of an object's existing record at a sample time.
	/// </summary>
	[Serializable]
	public class UpdateReportingPointDataSubmission : ReportingPointDataSubmission
	{
		public UpdateReportingPointDataSubmission(string objectId, DateTime sample) : base(sample, objectId) { }

		/// <summary>
		/// Gets the sample time of the record to update.
		/// </summary>
		public DateTime Sample { get { return Created; } }
	}

	/// <summary>
	/// The value of one field of a submission.
	/// </summary>
	[Serializable]
	public class DataSubmissionValue
	{
		public DataSubmissionValue(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }
		public string Comment { get; set; }
		public int Status { get; set; }
		public StringType StringType { get; set; }

		public string ToString(IFormatProvider formatProvider)
		{
			return string.Format(formatProvider, "{0}={1}", Name, Value);
		}
	}
}
