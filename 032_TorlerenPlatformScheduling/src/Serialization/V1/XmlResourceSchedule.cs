using System.Xml.Serialization;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Plain XmlSerializer type. OperatingMode and Schedules are custom IXmlSerializable types
    /// nested inside it.
    /// </summary>
    [XmlType(TypeName = "ResourceSchedule", Namespace = Constants.BaseNamespace)]
    public class XmlResourceSchedule
    {
        /// <summary>
        /// Name of the resource granting this schedule (also used as the unique key in the resource schedule collection for easy deserialise)
        /// </summary>
        [XmlElement(ElementName = "Name", Namespace = Constants.BaseNamespace)]
        public string Name
        {
            // Name doubles as the dictionary key. Renaming after load does not rekey the
            // collection entry.
            get { return _name; }
            set { _name = value; }
        }
        private string _name;

        /// <summary>
        /// Operating mode of the resource
        /// </summary>
        [XmlElement(ElementName = "OperatingMode", Namespace = Constants.BaseNamespace)]
        public XmlOperatingMode OperatingMode
        {
            get { return _operatingMode; }
            set { _operatingMode = value; }
        }
        private XmlOperatingMode _operatingMode;

        /// <summary>
        /// Collection of schedule entries defined for this resource
        /// </summary>
        private XmlScheduleCollection _schedules = new XmlScheduleCollection();
        /// <summary>
        /// The field initialiser means a resource read without a Schedules element still has an
        /// empty list, not null.
        /// </summary>
        [XmlElement(ElementName = "Schedules", Namespace = Constants.BaseNamespace)]
        public XmlScheduleCollection Schedules
        {
            get { return _schedules; }
            set { _schedules = value; }
        }
    }
}
