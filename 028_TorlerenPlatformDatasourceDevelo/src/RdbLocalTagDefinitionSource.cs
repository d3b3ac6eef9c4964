/*
 * Turns each record of the "_locvar" RDB into a tag definition while the base class's
 * LoadDefinitions walks the records. For every record the base class calls GetName, then GetType,
 * then GetProperties. GetProperties reads the fields listed in propertiesThatMatter, appends the
 * output of GetSpecialProperties, and finally runs CheckPropertiesValidity. The constructor passes
 * false for considerDatasourceName, so the base class looks tags up by name alone.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Torleren.PelnoVik.RuntimeConfiguration;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
	/// <summary>
	/// Interface to read PelnoVik local variables from the _locvar RDB.
	/// </summary>
	[ImplementsService(typeof(ITagExistsCheckerAndResolver))]
	[ServiceImplementer]
	public class RdbLocalTagDefinitionSource : RdbTagDefinitionSource
	{
		#region Private Member Variables

		/// <summary>
		/// Maps the upper-cased TYPE text to a name for TypeDescriptor.Parse. It is static, and
		/// every constructor call replaces it with a new instance.
		/// </summary>
		private static Dictionary<string, string> typeStringsDictionary;

        private bool _bDefaultSliderScale;
        private ScaleWrapper _scaleWrapper;

		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new <see cref="RdbLocalTagDefinitionSource"/> object.
		/// </summary>
        public RdbLocalTagDefinitionSource()
            : base("_locvar", false)
		{
			typeStringsDictionary = new Dictionary<string, string>();
			typeStringsDictionary.Add("DIGITAL", "Boolean");
			typeStringsDictionary.Add("INT", "Int16");
			typeStringsDictionary.Add("REAL", "Double");
			typeStringsDictionary.Add("BCD", "Int16");
			typeStringsDictionary.Add("LONG", "Int32");
			typeStringsDictionary.Add("LONGBCD", "Int32");
			typeStringsDictionary.Add("STRING", "String");
			typeStringsDictionary.Add("BYTE", "Byte");
			typeStringsDictionary.Add("UINT", "UInt16");
			typeStringsDictionary.Add("ULONG", "UInt32");
			typeStringsDictionary.Add("", "Int16"); // Default == INT

			propertiesThatMatter.Add(new PropertyStringIdPair ("COMMENT", ExtendedPropertyIds.Comment));
			// ZERO and FULL are each listed twice, so the same field value is stored as both the
			// engineering range and the SCADA range.
			propertiesThatMatter.Add(new PropertyStringIdPair("ZERO", ExtendedPropertyIds.EngineeringRangeLow));
			propertiesThatMatter.Add(new PropertyStringIdPair("FULL", ExtendedPropertyIds.EngineeringRangeHigh));
			propertiesThatMatter.Add(new PropertyStringIdPair ("ZERO", ExtendedPropertyIds.SCADARangeLow));
			propertiesThatMatter.Add(new PropertyStringIdPair ("FULL", ExtendedPropertyIds.SCADARangeHigh));
			propertiesThatMatter.Add(new PropertyStringIdPair("UNITS", ExtendedPropertyIds.EngineeringUnits));
			propertiesThatMatter.Add(new PropertyStringIdPair("FORMAT", NumericFormatIds.FormatPropertyID));

            // Read once per instance. When true, ScaleWrapper may replace the 0..32000 slider
            // defaults in GetSpecialProperties.
            _bDefaultSliderScale = TorlerenParameterWrapper.GetEnvBoolean("General", "DefaultSliderScale", false);
            _scaleWrapper = new ScaleWrapper();
		}
		#endregion

        #region Implementations of Base Class Members

		/// <summary>
		/// For local variable tags, the name is a mostly asimple read of a field.
		/// </summary>
		protected override TagReference GetName(RuntimeDatabaseWrapper w)
		{
			return new TagReference(w.GetFieldValue("NAME").Trim());
		}

		/// <summary>
		/// For local variable tags, the type is a mostly asimple read of a field.
		/// </summary>
		protected override TypeDescriptor GetType(RuntimeDatabaseWrapper w)
		{
			string typeString = w.GetFieldValue("TYPE").Trim();
			string aSize = w.GetFieldValue("ASIZE").Trim();
			typeString = typeString.ToUpper();
			// A TYPE missing from the dictionary throws KeyNotFoundException here. LoadDefinitions
			// catches it, so that record gets no definition.
			string typeName = typeStringsDictionary[typeString];
			// A blank, "0" or "1" ASIZE gives a scalar type.
			if (! (aSize == ""
				|| aSize == "0"
				|| aSize == "1"))
			{
				// Dimensions are multiplied into one flat length. For example, TYPE INT with ASIZE
				// "3,4" gives 12 and "Int16[12]". Text that int.Parse rejects throws, so the
				// record is skipped.
				string[] sizes = aSize.Split(',');
				int size = 1;
				foreach (string idx in sizes)
				{
					size *= int.Parse(idx);
				}
				typeName += "[" + size.ToString() + "]";
			}
			return TypeDescriptor.Parse(typeName);
		}

		/// <summary>
		/// Adds the default slider scale, the tag data type and the numeric format
		/// properties unpacked from the FORMAT field.
		/// </summary>
		protected override List<TagProperty> GetSpecialProperties(RuntimeDatabaseWrapper w)
		{	
			List<TagProperty> specialProperties = new List<TagProperty>();
			string typeString = w.GetFieldValue("TYPE").Trim();
			// Parsed with the invariant culture. If either field is not a number, the exception
			// drops the whole record.
			double zero = Convert.ToDouble (w.GetFieldValue("ZERO").Trim (), IPSIValue.InvariantCulture);
			double full = Convert.ToDouble (w.GetFieldValue("FULL").Trim (), IPSIValue.InvariantCulture);

			
			// Slider scale properties are added only when both range fields are zero. In that case
			// the bounds are 0..32000, or the values ScaleWrapper writes for this type.
			if (zero == 0 && 
				full == 0)
			{
                double defaultMin = 0;
                double defaultMax = 32000;

                if (_bDefaultSliderScale)
                {
                    _scaleWrapper.GetDefaultScale(typeString, ref defaultMin, ref defaultMax);
                }


				specialProperties.Add(
					new TagProperty(
						SliderScalePropertyIds.SCADALowScaleProperty, 
						(IPSIValue) new PSIValue<double>(defaultMin)));
				specialProperties.Add(
					new TagProperty(
						SliderScalePropertyIds.SCADAHighScaleProperty, 
						(IPSIValue) new PSIValue<double>(defaultMax)));

			}

            // Receives the trimmed TYPE text as read, not the upper-cased form used in GetType.
            int nType = _scaleWrapper.GetTagDataTypeAsIDefType(typeString);

			specialProperties.Add(
				new TagProperty(
					TagPropertyIds.Type,
					(IPSIValue) new PSIValue<int>(nType)));

			// FORMAT packs two values. The low byte is the numeric format and the next byte is the
			// width. For example, 0x0A03 gives format 3 and width 10.
			uint format = Convert.ToUInt32(w.GetFieldValue("FORMAT").Trim());

			specialProperties.Add(
				new TagProperty(
					NumericFormatIds.NumericFormatProperty,
					(IPSIValue) new PSIValue<uint>(format & 0xFF)));

			specialProperties.Add(
				new TagProperty(
					NumericFormatIds.FormatWidthProperty,
					(IPSIValue) new PSIValue<uint>((format & 0xFF00) >> 8)));

			return specialProperties;
		}

		/// <summary>
		/// Runs after the special properties are appended. Because of that, the slider scale
		/// properties survive the range removal below.
		/// </summary>
		protected override void CheckPropertiesValidity(List<TagProperty> properties)
		{
			IPSIValue zero = null;
			IPSIValue full = null;
			foreach (TagProperty property in properties)
			{
				switch (property.Id)
				{
					case ExtendedPropertyIds.EngineeringRangeLow:
						zero = property.Value;
						break;
					case ExtendedPropertyIds.EngineeringRangeHigh:
						full = property.Value;
						break;
				}
			}
			// Both engineering limits must be present and equal to a double zero. Any other value,
			// or a missing limit, keeps all range properties.
			if (zero != null &&
				full != null &&
				zero.Equals(ZERO_VALUE) &&
				full.Equals(ZERO_VALUE))
			{
                properties.RemoveAll(isRangeRelatedProperty);
			}
		}
		/// <summary>
        /// Checks if the specified property is associated with the ranges/scaling of a local variable.
		/// </summary>
        /// <param name="property">Property to check.</param>
        /// <returns>True if it is a scaling related property, false otherwise.</returns>
		private static bool isRangeRelatedProperty(TagProperty property)
		{
			// Covers all four range ids, so the SCADA copies of ZERO and FULL are removed together
			// with the engineering ones.
			return 
				property.Id == ExtendedPropertyIds.EngineeringRangeLow ||
				property.Id == ExtendedPropertyIds.EngineeringRangeHigh ||
				property.Id == ExtendedPropertyIds.SCADARangeLow ||
				property.Id == ExtendedPropertyIds.SCADARangeHigh;
		}

		/// <summary>
		/// Datasources are not considered forlocal variable tags.
		/// </summary>
		protected override string GetDatasourceName(RuntimeDatabaseWrapper w)
		{
			// An empty name means LoadDefinitions never stores a datasource for these tags.
			return "";
		}
        #endregion

        #region Private Member Variables
        /// <summary>
        /// Shared double zero that CheckPropertiesValidity compares the range values against.
        /// </summary>
        private static IPSIValue ZERO_VALUE = new PSIValue<double>(0);
        #endregion
	}
}
