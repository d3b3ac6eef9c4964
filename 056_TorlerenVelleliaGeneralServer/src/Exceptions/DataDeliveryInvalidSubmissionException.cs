using System;
using System.Runtime.Serialization;

namespace Torleren.Vellelia.General.Server.Exceptions
{
	/// <summary>
	/// A data manager was handed a submission it cannot store.
	/// </summary>
	[Serializable]
	public class DataDeliveryInvalidSubmissionException : Exception
	{
		public DataDeliveryInvalidSubmissionException(string message) : base(message) { }

		protected DataDeliveryInvalidSubmissionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
