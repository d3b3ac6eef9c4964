using System;
using System.Text;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Exception thrown when there are any inconsistencies in input information
    /// </summary>
    class InformationException : Exception
    {
        private string mInformationContext = string.Empty;

        public InformationException(string aMessage) : base(aMessage) { }

        /// <summary>
        /// Context for the information when exception is thrown 
        /// </summary>
        public string InformationContext
        {
            get { return mInformationContext; }
            set { mInformationContext = value; }
        }

        /// <summary>
        /// String for the exception, include location of input that causes the exception
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Message comes first, then the localised location text formatted with
            // InformationContext, which is empty unless a caller set it.
            StringBuilder lLocation = new StringBuilder(Message);

            lLocation.AppendFormat(Localised.ErrorIn, InformationContext);

            // The record text is appended only when a caller stored a string under the "InputRow"
            // key in Exception.Data; any other value type there would fail the cast.
            if (Data.Contains("InputRow"))
            {
                lLocation.AppendLine("");
                lLocation.AppendLine(string.Format("\t\t{0}", Localised.ErrorWhileProcessingRecord));
                lLocation.AppendFormat("\t\t{0}", (string)Data["InputRow"]);
            }
            return lLocation.ToString();
        }
    }
}
