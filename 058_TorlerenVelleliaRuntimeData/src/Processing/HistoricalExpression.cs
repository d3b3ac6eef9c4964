using System;

namespace Torleren.Vellelia.Runtime.Data.Processing
{
	/// <summary>
	/// The settings of a historical expression: the text that computes a value from a
	/// property's history.
	/// </summary>
	[Serializable]
	public class HistoricalExpressionConfig
	{
		public string Expression { get; set; }
	}

	/// <summary>
	/// The operation that evaluates a <see cref="HistoricalExpressionConfig"/> into a stream.
	/// </summary>
	public class HistoricalExpression
	{
	}
}
