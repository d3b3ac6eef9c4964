using System.Collections.Generic;
using System.Xml.Serialization;
using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// XmlSerializer-driven category. It inherits the timestamp string helpers so that ModifiedTime
    /// is stored in the same text format as the hand-written types.
    /// </summary>
    [XmlType(TypeName = "SpecialDayCategory", Namespace = Constants.BaseNamespace)]
    public class XmlSpecialDayCategory : XmlTimestampUtility
    {
        /// <summary>
        /// Storage location for the collection of special days included within this category
        /// </summary>
        private XmlSpecialDayCollection _specialDays = new XmlSpecialDayCollection();


        /// <summary>
        /// Identity
        /// </summary>
        [XmlElement(ElementName = "Id", Namespace = Constants.BaseNamespace)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        private int _id;

        /// <summary>
        /// Identity
        /// </summary>
        [XmlElement(ElementName = "ServerId", Namespace = Constants.BaseNamespace)]
        public int ServerId
        {
            get { return _serverId; }
            set { _serverId = value; }
        }
        private int _serverId;

        /// <summary>
        /// flag to indicate if this entry has been flagged for deletion
        /// </summary>
        [XmlElement(ElementName = "Deleted", Namespace = Constants.BaseNamespace)]
        public bool Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }
        private bool _deleted;

        /// <summary>
        /// last modification time as string for serialisation
        /// </summary>
        [XmlElement(ElementName = "ModifiedTime", Namespace = Constants.BaseNamespace)]
        public string ModifiedTimeAsString
        {
            // Getter and setter convert on every access. An unparseable string is stored as -1,
            // and -1 or 0 is written back as the epoch string.
            get { return CreateTimestampAsString(_modifiedTime); }
            set { _modifiedTime = CreateTimestampFromString(value); }
        }
        
        /// <summary>
        /// last modification time as timestamp for internal use
        /// </summary>
        [XmlIgnore]
        public Timestamp ModifiedTime
        {
            get { return _modifiedTime; }
            set { _modifiedTime = value; }
        }
        private Timestamp _modifiedTime;

        /// <summary>
        /// Name
        /// </summary>
        [XmlElement(ElementName = "Name", Namespace = Constants.BaseNamespace)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        private string _name;

        /// <summary>
        /// Works in conjunction with serialisation hook to build each SpecialDays serialiser collection
        /// </summary>
        [XmlElement(ElementName = "SpecialDays", Namespace = Constants.BaseNamespace)]
        public XmlSpecialDayCollection SpecialDays
        {
            // Read access returns the live dictionary, so adding days through it never restamps
            // CategoryId; only assigning a new collection does.
            get { return _specialDays; } 
            // XmlSerializer assigns this setter after it has read the element, so every day in the
            // loaded collection gets stamped with the category it came from.
            set
            { 
                _specialDays = value;
                foreach (KeyValuePair<int, XmlSpecialDay> specialDay in _specialDays)
                {
                    // Id and ServerId must already be set when this runs. The XML must list them
                    // before SpecialDays, otherwise the days get a number built from zeros.
                    specialDay.Value.CategoryId = UniqueSequenceNumberGenerator.BuildSequentialNumber(ServerId, Id);
                }
            }
        }
    }
}
