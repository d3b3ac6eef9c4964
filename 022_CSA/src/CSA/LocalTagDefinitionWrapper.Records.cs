using System;
using System.Collections.Generic;
using Torleren.Platform.PSI;

namespace CSA
{
    public partial class LocalTagDefinitionWrapper
    {
        /// <summary>
        /// Reads every local variable of the runtime database into the definitions the kernel hands
        /// to CSAToPSI_Allocate.
        /// </summary>
        public static unsafe List<LocalTagDefinition> ReadLocalTags()
        {
            List<LocalTagDefinition> definitions = new List<LocalTagDefinition>();
            using (LocalTagDefinitionWrapper wrapper = new LocalTagDefinitionWrapper())
            {
                if (!wrapper.Open())
                    return definitions;
                LocalTagDefinition definition = new LocalTagDefinition();
                for (bool found = wrapper.GetFirstRecord(&definition); found; found = wrapper.GetNextRecord(&definition))
                    definitions.Add(definition);
                wrapper.Close();
            }
            return definitions;
        }

        /// <summary>
        /// Builds a definition from the current record: NAME, the TYPE (an array of the product of
        /// the ASIZE dimensions), the slider scale from ZERO and FULL (when both are 0: 0 to 32000, or the type's range with DefaultSliderScale), the data type and the FORMAT (low byte format, next byte width).
        /// </summary>
        private unsafe void BuildRecordData(LocalTagDefinition* tagDefinition)
        {
            string typeString = _localVarsRDB.GetFieldValue("TYPE").Trim().ToUpper();
            string typeName = _typeStringsDictionary[typeString];
            string aSize = _localVarsRDB.GetFieldValue("ASIZE").Trim();
            if (aSize != "" && aSize != "0" && aSize != "1")
            {
                int size = 1;
                foreach (string dimension in aSize.Split(','))
                    size *= int.Parse(dimension);
                typeName += "[" + size + "]";
            }
            double zero = Convert.ToDouble(_localVarsRDB.GetFieldValue("ZERO").Trim(), IPSIValue.InvariantCulture);
            double full = Convert.ToDouble(_localVarsRDB.GetFieldValue("FULL").Trim(), IPSIValue.InvariantCulture);
            if (zero == 0 && full == 0)
            {
                full = 32000;
                if (_bDefaultSliderScale)
                    _scaleWrapper.GetDefaultScale(typeString, ref zero, ref full);
            }
            uint format = Convert.ToUInt32(_localVarsRDB.GetFieldValue("FORMAT").Trim());
            List<TagProperty> properties = new List<TagProperty>();
            properties.Add(new TagProperty(SliderScalePropertyIds.SCADALowScaleProperty, new PSIValue<double>(zero)));
            properties.Add(new TagProperty(SliderScalePropertyIds.SCADAHighScaleProperty, new PSIValue<double>(full)));
            properties.Add(new TagProperty(TagPropertyIds.Type, new PSIValue<int>(_scaleWrapper.GetTagDataTypeAsIDefType(typeString))));
            properties.Add(new TagProperty(NumericFormatIds.NumericFormatProperty, new PSIValue<uint>(format & 0xFF)));
            properties.Add(new TagProperty(NumericFormatIds.FormatWidthProperty, new PSIValue<uint>((format & 0xFF00) >> 8)));
            *tagDefinition = new LocalTagDefinition(new TagReference(_localVarsRDB.GetFieldValue("NAME").Trim()), TypeDescriptor.Parse(typeName), properties);
        }
    }
}
