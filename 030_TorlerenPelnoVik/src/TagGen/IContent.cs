namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	/// Evaluated content of an attribute; Evaluate and EvaluatePattern fill CurrentValue and
	/// CurrentPattern from the Expression set beforehand.
	/// </summary>
	internal interface IContent
	{			
		Result CurrentValue   { get; set; }						// Evaluated value
		Result CurrentHash    { get; set; }						// Evaluated hash
		Result CurrentPattern { get; }							// Evaluated split pattern		
		string Definition     { get; }						// Validated definition		
		IExpression Expression { set; }							// Resolve/ResolvePattern into CurrentValue/CurrentPattern

		void Evaluate();
		void EvaluatePattern();		
	}
}
