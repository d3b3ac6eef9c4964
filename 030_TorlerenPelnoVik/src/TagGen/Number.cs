using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Number literal 
    /// </summary>
    class Number : IExpression
    {
        /// <summary>
        /// Zero
        /// </summary>
        private static Number theZero = new Number("0");

        /// <summary>
        /// number value
        /// </summary>
        private NumberResult mNumber;

        /// <summary>
        /// Constructor, if string is not a valid number, exception is thrown
        /// </summary>
        /// <param name="aNumber"></param>
        public Number(string aNumber)
        {
            float lNumber = 0.0f;
            try
            {
                // The current culture is tried first, as everywhere in TagGen; text it rejects,
                // such as "1.5" where a comma is the decimal separator, is read invariantly.
                if (!float.TryParse(aNumber, out lNumber))
                    lNumber = float.Parse(aNumber, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // Any parse failure, including null, is reported as an information error naming
                // the text.
                InformationException lException = new InformationException(string.Format(Localised.ErrorConvertToNumber, aNumber));
                throw lException;
            }
            mNumber = new NumberResult(lNumber);
        }

        /// <summary>
        /// Static number 0
        /// </summary>
        public static IExpression Zero
        {
            // One shared zero instance is returned; it holds no mutable state.
            get { return theZero; }
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <summary>
        /// resolve the number
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            return mNumber;
        }

        /// <summary>
        /// Resolve the number
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            // A number is the same in pattern form as in value form.
            return mNumber;
        }
    }
}
