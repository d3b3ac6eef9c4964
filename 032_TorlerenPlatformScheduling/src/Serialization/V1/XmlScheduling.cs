using System.Xml.Serialization;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Root node for serialisation
    /// Note that the namespace must be the same throughout a document for round tripping to work,
    /// therefore all other classes do not include explicit namespace declarations
    /// </summary>
    [XmlRootAttribute(ElementName = "Scheduler", Namespace = Constants.BaseNamespace, IsNullable = false)]
    public class XmlScheduling
    {
        /// <summary>
        /// Resource operating schedules
        /// </summary>
        [XmlElement(ElementName = "ResourceSchedules", Namespace = Constants.BaseNamespace)]
        public XmlResourceScheduleCollection ResourceSchedules
        {
            get { return _resourceSchedules; }
            set { _resourceSchedules = value; }
        }
        private XmlResourceScheduleCollection _resourceSchedules;

        /// <summary>
        /// Holds special day category information
        /// </summary>
        [XmlElement(ElementName = "SpecialDayCategories", Namespace = Constants.BaseNamespace)]
        public XmlSpecialDayCategoryCollection SpecialDayCategories
        {
            get { return _specialDayCategories; }
            set { _specialDayCategories = value; }
        }
        private XmlSpecialDayCategoryCollection _specialDayCategories;

        /// <summary>
        /// flag to indicate if a schedule entry has been modified since last save
        /// </summary>
        [XmlIgnore]
        public bool DirtyFlag
        {
            get { return _dirtyFlag; }
            set { _dirtyFlag = value; }
        }
        private bool _dirtyFlag;
    }
}
