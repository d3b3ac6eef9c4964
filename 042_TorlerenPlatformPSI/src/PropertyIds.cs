namespace Torleren.Platform.PSI
{
    // Groups of property ids under the names that tag definition sources use.

    /// <summary>
    /// The id of the tag's data type property.
    /// </summary>
    public static class TagPropertyIds
    {
        public const PropertyId Type = PropertyId.Type;
    }

    /// <summary>
    /// Descriptive and range properties of a SCADA tag.
    /// </summary>
    public static class ExtendedPropertyIds
    {
        public const PropertyId Comment = PropertyId.Comment;
        public const PropertyId EngineeringUnits = PropertyId.Units;
        public const PropertyId EngineeringRangeLow = PropertyId.EngUnitsLow;
        public const PropertyId EngineeringRangeHigh = PropertyId.EngUnitsHigh;
        public const PropertyId SCADARangeLow = PropertyId.RangeLow;
        public const PropertyId SCADARangeHigh = PropertyId.RangeHigh;
    }

    /// <summary>
    /// The display range given to a tag whose SCADA range is empty.
    /// </summary>
    public static class SliderScalePropertyIds
    {
        public const PropertyId SCADALowScaleProperty = PropertyId.SCALLow;
        public const PropertyId SCADAHighScaleProperty = PropertyId.SCALHigh;
    }

    /// <summary>
    /// The display format of a numeric tag: the whole format, and its width and decimal places.
    /// </summary>
    public static class NumericFormatIds
    {
        public const PropertyId FormatPropertyID = PropertyId.Format;
        public const PropertyId FormatWidthProperty = PropertyId.FormatWidth;
        public const PropertyId NumericFormatProperty = PropertyId.FormatDecPlaces;
    }
}
