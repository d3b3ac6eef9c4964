/*
 * Declares a named expression with two resolve calls, each returning a Result.
 */
namespace Torleren.PelnoVik.TagGen
{
	internal interface IExpression
	{				
        string Name { get; }
		Result Resolve();
        Result ResolvePattern();        
    }
}
