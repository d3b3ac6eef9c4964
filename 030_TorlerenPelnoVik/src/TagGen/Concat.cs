using System.Collections.Generic;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Concatenate multiple array elements into one
    /// </summary>
    class Concat : IExpression
    {
        /// <summary>
        /// Resulting array element
        /// </summary>
        private ArraySection mArraySection;

        /// <summary>
        /// Collection of element to concatenate
        /// </summary>
        private IEnumerable<IExpression> mSources;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="anArray">Resulting array element</param>
        /// <param name="aSources">Collection of element to concatenate</param>
        public Concat(ArraySection anArray, IEnumerable<IExpression> aSources)
        {
            mArraySection = anArray;
            mSources = aSources;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the result and resulting array
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // The array is cleared first, so each resolve rebuilds it from all sources in order.
            mArraySection.RemoveElements();
            foreach(IExpression lSource in mSources)
            {
                Result lResult = lSource.Resolve();
                // Results of other types, such as numbers or booleans, are skipped.
                if(lResult is StringResult)
                {
                    // A string source adds one element named after the source; Name throws for
                    // expression types that have no name.
                    AddToArray(lSource.Name, (string)lResult);
                }
                else if (lResult is ArrayResult)
                {
                    ArrayResult lTemp = lResult as ArrayResult;
                    foreach (StringElement lElement in lTemp.Value)
                    {
                        // An array source adds a copy of each of its elements.
                        AddToArray(lElement.Name, (string)lElement.CurrentValue);
                    }
                }
            }
            return Result.NullResult;
        }

        /// <summary>
        /// Very simple implementastion, return AnyLiteral
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            return Result.AnyLiteralPattern;
        }

        /// <summary>
        /// Add a name value pair to the array referred to the mArraySection
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        private void AddToArray(string name, string value)
        {
            StringElement lElement = new StringElement(mArraySection);
            lElement["name"] = new Content(name);
            lElement["name"].Expression = new Literal(name);
            lElement.Definition = value;
            lElement.Expression = new Literal(value);
            lElement["name"].Evaluate();
            lElement.Evaluate();
        }
    }
}
