using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
    using System;

    /// <summary>
    /// Iterate through a database table, apply filter and put appropriated field to &lt;array> element
    /// </summary>
    class Select : IExpression
    {
        /// <summary>
        /// &lt;table> element
        /// </summary>
        private TableSection mTableSection;

        /// <summary>
        /// &lt;array> element
        /// </summary>
        private ArraySection mArraySection;

        /// <summary>
        /// Table field expression
        /// </summary>
        private IExpression mTableField;

        /// <summary>
        /// Filter expression
        /// </summary>
        private IExpression mTableFilter;

        /// <summary>
        /// Index for the array element
        /// </summary>
        private int mKeyIndex;

        /// <summary>
        /// Field name for the key element
        /// </summary>
        private IContent mKeyField;

        /// <summary>
        /// Field name for the value element
        /// </summary>
        private IContent mValueField;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="aTable">&lt;table> element</param>
        /// <param name="anArray">&lt;array> element</param>
        /// <param name="aTableField">Table field expression</param>
        /// <param name="aTableFilter">Filter expression</param>
        public Select(TableSection aTable, ArraySection anArray, IExpression aTableField, IExpression aTableFilter)
        {
            mTableSection = aTable;
            mArraySection = anArray;
            mTableField = aTableField;
            mTableFilter = aTableFilter;
            // Marking the table as used happens at construction, before any resolve.
            aTable.IsInUsed = true;
        }

        /// <summary>
        /// Name of the element, only valid for literal which is a reference
        /// </summary>
        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Resolve the filter, apply the filter and put the key and value to the array
        /// </summary>
        /// <returns></returns>
        public Result Resolve()
        {
            // While the table is closed the cached fields and counter are dropped, so the next
            // open starts the index again at 0.
            if (!mTableSection.IsOpen)
            {
                // Table is not open, return null to all expressions and reset all counters
                mKeyIndex = 0;
                mKeyField = null;
                mValueField = null;
                return Result.NullResult;
            }

            // Field lookup is done once per open table and then cached.
            if (null == mValueField)
            {
                string lFields = mTableField.Resolve();
                // "Key,Value" selects a key field and a value field; a single name gives only
                // values, keyed by a running index. Names after the second are ignored.
                string[] lFieldName = lFields.Split(',');
                mValueField = mTableSection.GetFieldContentByName(lFieldName[0].Trim());
                if (null == mValueField)
                {
                    throw new InformationException(string.Format(Localised.InvalidSelectExpressionTableFieldNotDefined, lFieldName[0]));
                }
                if (2 <= lFieldName.Length)
                {
                    mKeyField = mValueField;
                    mValueField = mTableSection.GetFieldContentByName(lFieldName[1].Trim());
                    if (null == mValueField)
                    {
                        throw new InformationException(string.Format(Localised.InvalidSelectExpressionTableFieldNotDefined, lFieldName[1]));
                    }
                }
            }

            // The filter is tested on the current record; the array grows by one element per
            // selected record, across calls.
            bool lIsRecordSelected = mTableFilter.Resolve();
            if (lIsRecordSelected)
            {
                Result lKeyValue = mKeyField?.CurrentValue;
                // With no key field, keys are "0", "1", and so on, counting only selected records.
                string lKey = (null != lKeyValue) ? (string)lKeyValue : string.Format("{0}", mKeyIndex++);
                string lValue = mValueField.CurrentValue;
                StringElement lElement = new StringElement(mArraySection);
                lElement["name"] = new Content(lKey);
                lElement["name"].Expression = new Literal(lKey);
                lElement["name"].Evaluate();
                lElement.Definition = lValue;
                lElement.Expression = new Literal(lValue);
                lElement.Evaluate();
            }
            return Result.NullResult;
        }

        /// <summary>
        /// Select in pattern form
        /// </summary>
        /// <returns></returns>
        public Result ResolvePattern()
        {
            return Result.AnyLiteralPattern;
        }
    }
}
