namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Expression which is a reference to a value of another element
    /// </summary>
    class Reference : IExpression
    {
        /// <summary>
        /// Content of referenced element
        /// </summary>
        private IContent mContent;

        /// <summary>
        /// Reference is to the pattern parameter
        /// </summary>
        private bool mReferToParameter;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="aContent">Content of the element referenced</param>
        /// <param name="anReferToParameter">Reference is to the pattern parameter</param>
        public Reference(IContent aContent, bool anReferToParameter)
        {
            mContent = aContent;
            mReferToParameter = anReferToParameter;
        }

        /// <summary>
        /// Get the name of the element, return empty string if not an element
        /// </summary>
        public string Name
        {
            get
            {
                // Content that is not an Element, such as a bare attribute, has no name and yields
                // an empty string.
                Element lElement = mContent as Element;
                return lElement?.Name ?? string.Empty;
            }
        }

        /// <summary>
        /// Verify implementation of IExpression
        /// </summary>
        /// <returns>Resolved value</returns>
        public Result Resolve()
        {
            // This returns the value the referenced content holds now, so it depends on that
            // content being evaluated first.
            return mContent.CurrentValue;
        }

        /// <summary>
        /// Verify the implementation of IExpression
        /// </summary>
        /// <returns>Resolved value</returns>
        public Result ResolvePattern()
        {
            // In pattern form only a reference to the pattern parameter gives its real value; any
            // other reference stands for any literal.
            if (mReferToParameter)
            {
                return mContent.CurrentValue;
            }
            return Result.AnyLiteralPattern;
        }
    }

    /// <summary>
    /// Reference element is the root element of an array
    /// </summary>
    class ArrayRootReference : IExpression
    {
        /// <summary>
        /// Array in referring to
        /// </summary>
        private ArraySection mArraySection;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="anArray">ArraySection element referred to</param>
        public ArrayRootReference(ArraySection anArray)
        {
            mArraySection = anArray;
        }

        /// <summary>
        /// Get name of the element
        /// </summary>
        public string Name
        {
            get { return mArraySection.Name; }
        }

        /// <summary>
        /// Resolve the value of the reference
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // Each resolve walks the array again, so the result reflects the elements present at
            // that moment.
            ArrayVisitor lArrayVisitor = new ArrayVisitor();
            mArraySection.Accept(lArrayVisitor);
            return new ArrayResult(lArrayVisitor.Result);
        }

        /// <summary>
        /// Resolve the pattern form of the reference
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            return Result.AnyLiteralPattern;
        }
    }
}
