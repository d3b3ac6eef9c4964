namespace Torleren.Vellelia.Plant2Business.Common.Interfaces
{
    /// <summary>The runtime-data stream that samples are written to: the item's property and the sample type.</summary>
    public interface ISampleStream
    {
        string Description { get; }
        string ItemFullName { get; }
        string ItemPropertyName { get; }
        string SampleTypeCode { get; }
    }

    /// <summary>The columns of an input table that hold a sample's time, value and quality.</summary>
    public interface IRuntimeDataFieldMappings
    {
        string DateTimeColumn { get; }
        string ValueColumn { get; }
        string QualityColumn { get; }
    }
}
