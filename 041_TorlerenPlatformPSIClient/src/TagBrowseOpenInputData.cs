using Torleren.Platform.Transport;
using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Rerpesents the tag browse open data
    /// </summary>
    public class TagBrowseOpenInputData
    {
        /// <summary>
        /// Gets the regular expression for filtering the tags to browse
        /// </summary>
        public string Filters { get; private set; }

        /// <summary>
        /// Gets the tag fields to query
        /// </summary>
        public string Fields { get; private set; }

        /// <summary>
        /// Gets the sort order of the results when browsing tags
        /// </summary>
        public string SortOrder { get; private set; }

        /// <summary>
        /// Gets the string containing the clusters to browse in the Tag subsystem, separated by commas
        /// </summary>
        public string Clusters { get; private set; }

        /// <summary>
        /// Gets if use GenericRegEx in Tag subsystem when querying tag information
        /// </summary>
        public bool UseGenericRegEx { get; private set; }

        /// <summary>
        /// Initializes a new instance of the TagBrowseOpenInputData class
        /// </summary>
        /// <param name="filters">Gets the regular expression for filtering the tags to browse</param>
        /// <param name="fields">Gets the tag fields to query</param>
        /// <param name="sortOrder">Gets the sort order of the results when browsing tags</param>
        /// <param name="clusters">Gets the string containing the clusters to browse in the Tag subsystem, separated by commas</param>
        /// <param name="useGenericRegEx">Gets if use GenericRegEx in Tag subsystem when querying tag information</param>
        public TagBrowseOpenInputData(string filters, string fields, string sortOrder, string clusters, bool useGenericRegEx)
        {
            // Values are stored exactly as passed; nothing here checks for null, empty or badly
            // formed text, so any validation of the filter, field, sort and cluster strings has to
            // happen before construction.
            this.Filters = filters;
            this.Fields = fields;
            this.SortOrder = sortOrder;
            // Clusters is a single comma-separated string rather than a list, so callers must join
            // the names themselves and readers must split them again.
            this.Clusters = clusters;
            this.UseGenericRegEx = useGenericRegEx;
        }
    }
}
