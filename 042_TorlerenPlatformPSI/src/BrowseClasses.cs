using System;
using System.IO;
using System.Text;
using Torleren.Platform.Transport;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.CodeDom.Compiler;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Represents a datasource, keeping information which can help figure out which instance of the datasource is the right one to use
    /// </summary>
    public class DataSourceInfo : ISelfSerializable
    {
        /// <summary>
        /// Datasource name
        /// </summary>
        private string _datasourceName;

        /// <summary>
        /// Datasource hash
        /// </summary>
        private int _datasourceHash;

        /// <summary>
        /// Datasource online status (true if online)
        /// </summary>
        private bool _datasourceOnlineStatus;

        /// <summary>
        /// Datasource priority
        /// </summary>
        private short _datasourcePriority;

        /// <summary>
        /// Datasource peer state
        /// </summary>
        private PeerDataSourceState _datasourcePeerState;

        /// <summary>
        /// Constructor for datasource keeping information which can help figure out which instance of the datasource is the right one to use
        /// </summary>
        /// <param name="datasourceName">Datasource name</param>
        /// <param name="datasourceHash">Datasource hash</param>
        /// <param name="datasourceOnlineStatus">Datasource online status (true if online)</param>
        /// <param name="datasourcePeerState">Datasource peer state</param>
        /// <param name="datasourcePriority">Datasource priority</param>
        public DataSourceInfo(string datasourceName, int datasourceHash, bool datasourceOnlineStatus, PeerDataSourceState datasourcePeerState, short datasourcePriority)
        {
            // The fields are stored as given. Null is not checked here, but Serialize later writes
            // the name with BinaryWriter.Write(string), which does not accept null.
            this._datasourceName = datasourceName;
            this._datasourceHash = datasourceHash;
            this._datasourceOnlineStatus = datasourceOnlineStatus;
            this._datasourcePriority = datasourcePriority;
            this._datasourcePeerState = datasourcePeerState;
        }

        /// <summary>
        /// Constructor for datasource keeping information. To be used internally by deserializer only
        /// </summary>
        public DataSourceInfo()
        {
        }

        /// <summary>
        /// Datasource name
        /// </summary>
        public string DatasourceName
        {
            get
            {
                return _datasourceName;
            }
        }
 
        /// <summary>
        /// Datasource hash
        /// </summary>
        public int DatasourceHash
        {
            get
            {
                return _datasourceHash;
            }
        } 

        /// <summary>
        /// Datasource  online status (true if online)
        /// </summary>
        public bool DatasourceOnlineStatus
        {
            get
            {
                return _datasourceOnlineStatus;
            }
        }

        /// <summary>
        /// Datasource priority
        /// </summary>
        public short DatasourcePriority
        {
            get
            {
                return _datasourcePriority;
            }
        }

        /// <summary>
        /// Datasource peer state (invalid if the datasource doesn't support peering. See <c>PeerDataSourceState</c> enumeration.)
        /// </summary>
        public PeerDataSourceState DatasourcePeerState
        {
            get
            {
                return _datasourcePeerState;
            }
        }

        #region ISelfSerializable Variables and Functions

        /// <summary>
        /// Method used to serialize the datasource info onto a binary stream
        /// </summary>
        /// <param name="bw">The binary writer</param>
        /// <param name="version">Serialization format version</param>
        /// <returns>number of bytes written to the stream</returns>
        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // Field order is part of the wire format and must match Deserialize exactly: name,
            // hash, online flag, priority, then peer state as an Int32.
            int byteCount = 0;
            bw.Write(_datasourceName);
            // The string's byte count comes from the helper; the length prefix that BinaryWriter
            // adds is covered only if the helper includes it.
            byteCount += SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8);
            bw.Write(_datasourceHash);
            // The sizes follow the fixed .NET binary widths: Int32 is 4 bytes, bool is 1, Int16 is
            // 2, and the enum is written as Int32, so 4.
            byteCount += 4;
            bw.Write(_datasourceOnlineStatus);
            byteCount += 1;
            bw.Write(_datasourcePriority);
            byteCount += 2;
            bw.Write((int)_datasourcePeerState);
            byteCount += 4;
            return byteCount;
        }

        /// <summary>
        /// Method used to deserialize the datasource info from a binary stream
        /// </summary>
        /// <param name="br">The binary reader</param>
        /// <param name="version">Serialization format version</param>
        /// <returns>number of bytes consumed from the stream</returns>
        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int byteCount = 0;
            // The count is recomputed from the decoded string rather than measured on the stream,
            // so it matches Serialize only if the same helper is used on both sides.
            _datasourceName = br.ReadString();
            byteCount += SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8);
            _datasourceHash = br.ReadInt32();
            byteCount += 4;
            _datasourceOnlineStatus = br.ReadBoolean();
            byteCount += 1;
            _datasourcePriority = br.ReadInt16();
            byteCount += 2;
            // An out-of-range integer is cast to the enum without being checked.
            _datasourcePeerState = (PeerDataSourceState)br.ReadInt32();
            byteCount += 4;
            return byteCount;
        }

        /// <summary>
        /// Get the number of bytes this object will take once it is serialized
        /// </summary>
        /// <returns>The number of bytes</returns>
        public int Size(MessageVersion version)
        {
            // Must stay equal to what Serialize writes: name bytes + 4 + 1 + 2 + 4. For example, a
            // name costing 6 bytes gives a size of 17.
            int size = SerializationHelper.GetByteCount(_datasourceName, Encoding.UTF8) + 4 + 1 + 2 + 4;
            return (size);
        }

        #endregion
    }

    /// <summary>
    /// Represents a tag browse entry
    /// </summary>
    public class TagBrowseEntry : ISelfSerializable
    {
        /// <summary>
        /// Constructor for a tag browse entry
        /// </summary>
        /// <param name="tagName">The name of the tag</param>
        /// <param name="datasourceName">The name of the datasource which is advertising this tag</param>
        /// <param name="datasourceHash">The hash of the datasource which is advertising this tag</param>
        /// <param name="tagFields">All the fields for this tag</param>
        public TagBrowseEntry(string tagName, string datasourceName, int datasourceHash, IDictionary<TagBrowseFieldId, IPSIValue> tagFields)
        {
            // The field dictionary is kept by reference, not copied. Later changes made by the
            // caller show through this entry.
            TagName = tagName;
            DatasourceName = datasourceName;
            DatasourceHash = datasourceHash;
            TagFields = tagFields;
        }

        /// <summary>
        /// Constructor used when deserializing a message
        /// Do _NOT_ use to create a new tag browse entry
        /// </summary>
        public TagBrowseEntry()
        {
        }

        /// <summary>
        /// The name of the datasource which is advertising the tag
        /// </summary>
        public string DatasourceName { get; set; }

        /// <summary>
        /// The hash of the datasource which is advertising the tag
        /// </summary>
        public int DatasourceHash { get; private set; }

        /// <summary>
        /// The name of the tag
        /// </summary>
        public string TagName { get; set; }

        /// <summary>
        /// A property to hold a dictionary which maps each browsing field to a PSI (Power Scada Interface) value
        /// </summary>
        public IDictionary<TagBrowseFieldId, IPSIValue> TagFields { get; private set; }

        #region ISelfSerializable Variables and Functions

        /// <summary>
        /// Method used to serialize the tag browse entry onto a binary stream
        /// </summary>
        /// <param name="bw">The binary writer</param>
        /// <param name="version">Serialization format version</param>
        /// <returns>number of bytes written to the stream</returns>
        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int byteCount = 0;
            // Wire order: tag name, datasource name, hash, field count, then for each field a
            // UInt16 id followed by its PSI value. Deserialize reads in the same order.
            bw.Write(TagName);
            byteCount += SerializationHelper.GetByteCount(TagName, Encoding.UTF8);
            bw.Write(DatasourceName);
            byteCount += SerializationHelper.GetByteCount(DatasourceName, Encoding.UTF8);
            bw.Write(DatasourceHash);
            byteCount += 4;
            bw.Write(TagFields.Count);
            byteCount += 4;
            foreach (var keyVal in TagFields)
            {
                // Field ids are narrowed to 16 bits on the wire, so any id above 65535 would be
                // truncated.
                bw.Write((UInt16)keyVal.Key);
                byteCount += 2;
                byteCount += IPSIValue.SerializePSIValue(bw, keyVal.Value);
            }
            return byteCount;
        }

        /// <summary>
        /// Method used to deserialize the tag browse entry from a binary stream
        /// </summary>
        /// <param name="br">The binary reader</param>
        /// <param name="version">Serialization format version</param>
        /// <returns>number of bytes consumed from the stream</returns>
        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int byteCount = 0;
            TagName = br.ReadString();
            byteCount += SerializationHelper.GetByteCount(TagName, Encoding.UTF8);
            DatasourceName = br.ReadString();
            byteCount += SerializationHelper.GetByteCount(DatasourceName, Encoding.UTF8);
            DatasourceHash = br.ReadInt32();
            byteCount += 4;
            var count = br.ReadInt32();
            byteCount += 4;
            // A new dictionary replaces any existing fields. Dictionary.Add throws if the stream
            // repeats a field id.
            TagFields = new Dictionary<TagBrowseFieldId, IPSIValue>();
            for (int i = 0; i < count; i++)
            {
                var key = (TagBrowseFieldId)br.ReadUInt16();
                byteCount += 2;
                IPSIValue val;
                byteCount += IPSIValue.DeserializePSIValue(br, out val);
                TagFields.Add(key, val);
            }
            return byteCount;
        }

        /// <summary>
        /// Get the number of bytes this object will take once it is serialized
        /// </summary>
        /// <returns>number of bytes</returns>
        public int Size(MessageVersion version)
        {
            // Mirrors Serialize: two names, 4 bytes for the hash, 4 for the field count, and then
            // 2 bytes plus the value size for each field.
            int size = SerializationHelper.GetByteCount(TagName, Encoding.UTF8);
            size += SerializationHelper.GetByteCount(DatasourceName, Encoding.UTF8);
            size += 4;
            size += 4;
            foreach (var keyVal in TagFields)
            {
                size += 2;
                size += IPSIValue.Size(keyVal.Value);
            }
            return size;
        }

        #endregion
    }

    /// <summary>
    /// Class holding helper methods related to tag browsing
    /// </summary>
    public class TagBrowseHelper
    {
        #region Sorting

        /// <summary>
        /// Helper method to determine a Sorting method based on the SortOrder
        /// </summary>
        /// <param name="sortOrder">sort order string specified in accordance to Tag Browsing specification</param>
        /// <returns></returns>
        public static List<KeyValuePair<TagBrowseFieldId, bool>> BuildSortOrderExpr(string sortOrder)
        {
        // Each pair holds a field id and a flag that is true for descending. The list order is the
        // sort priority, first entry first.
        List<KeyValuePair<TagBrowseFieldId, bool>> sortOrderExpr = new List<KeyValuePair<TagBrowseFieldId, bool>>();
        TagBrowseFieldId curField = TagBrowseFieldId.TagName; // default first sort column
        bool clusterSpecified = false;
        bool tagSpecified = false;
        bool fullnameSpecified = false;

        // The input is lower-cased so that the case-sensitive switch below matches the lower-case
        // field constants. A null sort order acts like an empty one.
        MatchCollection matches = ReString.sortOrderRegex.Matches((sortOrder ?? string.Empty).ToLower());
        foreach (Match match in matches)
        {
            int groupNum = 0;

            //Enumerate all the submatches
            foreach(Group group in match.Groups)
            {
                // Skip group[0] - the matched expression
                if (group.Success && groupNum > 0)
                {
                   //Convert group number to a text name
                    string groupName = ReString.sortOrderRegex.GroupNameFromNumber(groupNum);

                    // Only the first successful named group of each match is handled (see the
                    // break below). Matches from the whitespace group are ignored.
                    switch (groupName)
                    {
                        case "fld":
                            switch (group.Value)
                            {
                                case TagBrowseField.Cluster:
                                    clusterSpecified = true;
                                    break;
                                case TagBrowseField.TagName:
                                    tagSpecified = true;
                                    break;
                                case TagBrowseField.FullName:
                                    fullnameSpecified = true;
                                    break;
                            }
                            // A field followed by no direction letter is remembered but never
                            // added, so "tag" alone adds nothing. A later field replaces it.
                            curField = TagBrowseField.IdLookup[group.Value];
                            break;

                        case "srt":
                            sortOrderExpr.Add(new KeyValuePair<TagBrowseFieldId, bool>(
                                                curField, (group.Value == SortNotation.Descending) ? true : false));
                            break;
                        
                        default:
                            break;
                    }
                    // Stops at the first successful group, because each regex match yields only
                    // one token.
                    break;
                }
                ++groupNum;
            }
        }

        //Choose sorting key by which the resulting list should be sorted
        if (!fullnameSpecified && (!clusterSpecified || !tagSpecified))
        {
            // A default sort key is appended unless the spec already orders uniquely, either by
            // full name or by both cluster and tag. This keeps the order stable across batches.
            KeyValuePair<TagBrowseFieldId, bool> fieldPair =
                new KeyValuePair<TagBrowseFieldId, bool>(TagBrowseFieldId.DefaultSort, false);
            sortOrderExpr.Add(fieldPair);
        }
        return sortOrderExpr;
    }

        /// <summary>
        /// count is the 1-based position in the sort spec. The first key starts an ordering and
        /// later keys refine it. The cast below only succeeds when the previous call returned an
        /// IOrderedEnumerable.
        /// </summary>
        private static IEnumerable<TagBrowseEntry> OrderBy(IEnumerable<TagBrowseEntry> source, int count, Func<TagBrowseEntry, IPSIValue> fieldFunc, bool descending)
        {
            if (count == 1)  // this is the first to sort by
            {
                if (!descending)
                return source.OrderBy(fieldFunc, new IPSIValueComparator());
                else
                    return source.OrderByDescending(fieldFunc, new IPSIValueComparator());
            }
            else // this is not a first to sort by
            {
                // This relies on source having come from an earlier OrderBy call made by Order; a
                // plain list passed with count > 1 would throw InvalidCastException.
                IOrderedEnumerable<TagBrowseEntry> orderedSource = (IOrderedEnumerable<TagBrowseEntry>)source;
                if (!descending)
                    return orderedSource.ThenBy(fieldFunc, new IPSIValueComparator());
                else
                    return orderedSource.ThenByDescending(fieldFunc, new IPSIValueComparator());
            }
        }

        /// <summary>
        /// Generic function for performing sort based upon the field function and whether or not in descending order
        /// </summary>
        /// <param name="entries">entries or list to be sorted.</param>
        public static void Order(ref IEnumerable<TagBrowseEntry> entries, List<KeyValuePair<TagBrowseFieldId, bool>> sortingSpec)
        {
            // Starts at 1 so that the first spec entry uses OrderBy and the rest use ThenBy. An
            // empty spec leaves entries unchanged. Sorting is deferred until the result is
            // enumerated.
            int sortingCount = 1;

            foreach (KeyValuePair<TagBrowseFieldId, bool> tagPair in sortingSpec)
            {
                entries = OrderBy(entries, sortingCount++, TagBrowseHelper.GetFieldFunc(tagPair.Key), tagPair.Value);
            }
        }

        /// <summary>
        /// Function to convert a field ID into a functor which can query a tag browse entry for a particular field
        /// </summary>
        /// <param name="id">the field id</param>
        /// <returns>A functor to query a tag browse entry for the specific field</returns>
        public static Func<TagBrowseEntry, IPSIValue> GetFieldFunc(TagBrowseFieldId id)
        {
            // A missing field yields null, so the comparer must accept null values.
            return delegate(TagBrowseEntry e)
            {
                IPSIValue val;
                if (e.TagFields.TryGetValue(id, out val)) 
                    return val;
                else
                    return null;
            };
        }
        #endregion

        #region Filter String Manipulation

        /// <summary>
        /// Reads the specified string of filters and performs a bit of pre-processing on it to return a
        /// PSI filter string
        /// </summary>
        /// <param name="filters">PSI filter string</param>
        /// <returns>A processed PSI filter string</returns>
        public static string PrepareFilters(string filters)
        {
            // Input "a=1;b=2" becomes "(a=1) and (b=2)". Input "pump1", which has no comparison
            // operator, becomes "tag=pump1". The filters argument must not be null.
            string result = string.Empty;

            //Split up the filter string, returning filters seperated by delimeter if any
            //The following characters are valid filter delimiters:
            // ;
            string[] splitFilters = filters.Trim().Split(';');

            if (splitFilters.Length > 1)
            {
                foreach (string filter in splitFilters)
                {
                    // Empty segments, such as one left by a trailing ';', are also wrapped and
                    // produce "()".
                    result = result == string.Empty ? "(" + filter + ")" : result + " and (" + filter + ")";
                }
            }
            else
            {
                result = splitFilters[0];
            }

            //If filter doesn't contain any operator then prepend 'tag=' to perform an exact match  
            if (result != string.Empty && !Operator.comparisonRegex.IsMatch(result))
                result = TagBrowseField.TagName + Operator.Eq + result;
                
            return result;
        }

        #endregion

    }
}
