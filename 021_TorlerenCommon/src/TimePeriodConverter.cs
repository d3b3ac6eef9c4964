namespace Torleren.Common
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;
    using System.Globalization;
    using System.IO;
    using System.Resources;
    using System.Text;
    using System.Xml;

    #endregion

    /// <summary>
    /// Converts a TimePeriod to and from a single XML element whose startTime and endTime
    /// attributes hold culture-invariant date text, so persisted periods read back the same under
    /// any culture.
    /// </summary>
    public sealed class TimePeriodConverter : TypeConverter
    {
        #region Constants

        private const string timePeriodElement = "timperiod";
        private const string startTimeAttribute = "startTime";
        private const string endTimeAttribute = "endTime";
        /// <summary>
        /// Exactly this many attributes must be present on the element (none for an undefined
        /// period); any extra or missing attribute is rejected before the names are checked.
        /// </summary>
        private const int noOfFields = 2;

        #endregion

        /// <summary>
        /// Shared by every instance; taken from TypeConverterHelper so DateTime values use the same
        /// invariant converter as the rest of persistence.
        /// </summary>
        private static TypeConverter dateTimeConverter = TypeConverterHelper.GetStringConverter (typeof (DateTime));

        #region Methods

        public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
        {
            // asked to convert FROM string only
            if (sourceType == typeof (string))
            {
                return true;
            }

            return base.CanConvertFrom (context, sourceType);
        }

        public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
        {
            // asked to convert TO string only
            if (destinationType == typeof (string))
            {
                return true;
            }

            return base.CanConvertTo (context, destinationType);
        }

        public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // asked to convert FROM string
            if (value is string)
            {
                StringReader sr = new StringReader ((string) value);
                XmlTextReader tr = new XmlTextReader (sr);
                // External entities and DTD references are not resolved, so parsing depends only
                // on the supplied text.
                tr.XmlResolver = null;

                // Only the first element is read; declarations, whitespace and comments before it
                // are skipped, and anything after it is ignored.
                while (tr.Read ())
                {
                    XmlNodeType nType = tr.NodeType;
                    if (nType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    // The element name itself is never checked; any element with no attributes
                    // reads as undefined, and any with exactly two named startTime and endTime is
                    // accepted.
                    if (tr.AttributeCount == 0)
                    {
                        return TimePeriod.Undefined;
                    }
                    if (tr.AttributeCount != noOfFields)
                    {
                        throw new NotSupportedException (
                            String.Format (CultureInfo.CurrentCulture, "{0} cannot convert from a {1} that does not " + 
                                "contain {2} xml attributes.", typeof (TimePeriodConverter).Name,
                                typeof (string).FullName, noOfFields));
                    }

                    bool attributesFound = tr.MoveToAttribute (startTimeAttribute);

                    if (!attributesFound)
                    {
                        throw new ArgumentException (startTimeAttribute);
                    }

                    // The attribute text must be in the invariant form written by ConvertTo;
                    // culture-formatted dates from elsewhere may fail to parse here.
                    DateTime start = (DateTime) dateTimeConverter.ConvertFromInvariantString (tr.Value);

                    attributesFound = tr.MoveToAttribute (endTimeAttribute);

                    if (!attributesFound)
                    {
                        throw new ArgumentException (endTimeAttribute);
                    }

                    DateTime end = (DateTime) dateTimeConverter.ConvertFromInvariantString (tr.Value);

                    return new TimePeriod (start, end);
                }
            }
            // Reached for non-string input and for a string with no element at all, so empty or
            // element-free text falls through to the base class, which throws.
            return base.ConvertFrom (context, culture, value);
        }

        public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Null is rejected before the destination type is looked at, so even a non-string
            // conversion of null throws here.
            if (value == null)
            {
                throw new ArgumentNullException ("value");
            }

            // asked to convert TO string
            if (destinationType == typeof (string))
            {
                TimePeriod tp;
                if (value is TimePeriod)
                {
                    tp = (TimePeriod) value;
                }
                else
                {
                    throw new ArgumentException ("Object must be a valuetype of TimePeriod");
                }

                // get a string representation of the TimePeriod
                StringBuilder sb = new StringBuilder ();
                StringWriter sw = new StringWriter (sb);
                // The writer is never flushed explicitly; the element is closed first so the
                // builder holds the complete text before it is read.
                XmlTextWriter tw = new XmlTextWriter (sw);

                // Produces text of the form <timperiod startTime="..." endTime="..." />, or
                // <timperiod /> for an undefined period, which ConvertFrom reads back.
                tw.WriteStartElement (timePeriodElement);

                if (tp.IsDefined)
                {
                    tw.WriteAttributeString (startTimeAttribute, dateTimeConverter.ConvertToInvariantString (tp.Start));
                    tw.WriteAttributeString (endTimeAttribute, dateTimeConverter.ConvertToInvariantString (tp.End));
                }
                tw.WriteEndElement ();

                return sb.ToString ();
            }
            return base.ConvertTo (context, culture, value, destinationType);
        }

        #endregion
    }
}
