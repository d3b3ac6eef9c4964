namespace Torleren.Platform.Scheduling.Interfaces
{
    /// <summary>
    /// The get fields interface allows retrieving field data by the field name
    /// </summary>
    public interface IFields
    {
        /// <summary>
        /// Retrieve field data by the field name
        /// </summary>
        /// <param name="fieldName">Field name</param>
        /// <returns>Field data</returns>
        string GetfieldData(string fieldName);
    }
}
