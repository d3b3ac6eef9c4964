using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Hand-written reader and writer for a resource's mode, state, DRMode and modification time.
    /// </summary>
    public class XmlOperatingMode : XmlTimestampUtility, IXmlSerializable
    {
        // Element name hardcoded into serialiser. So please change in all region of the code
        const string OperatingModeElem = "OperatingMode";
        const string ModeElem = "Mode";
        const string StateElem = "State";
        const string DRModeElem = "DRMode";
        const string ModifiedTimeElem = "ModifiedTime";

        /// <summary>
        /// Enum for the specified mode
        /// </summary>
        public Resource.OperatingMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// string for the specified state
        /// </summary>
        public string State
        {
            get;
            set;
        }

        /// <summary>
        /// integer for display restrictions
        /// </summary>
        public int DRMode
        {
            get;
            set;
        }

        /// <summary>
        /// the last time the operating mode changed
        /// </summary>
        public Timestamp ModifiedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Unused.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialise an XML instance into a Resource OpertatingMode instance
        /// </summary>
        /// <param name="reader">XmlReader containing the values to read from deserialising the current Resource schedule</param>
        public void ReadXml(XmlReader reader)
        {
            // Initialise member variables for this class so they are not null.
            DRMode = 0;
            // DRMode is reset because a document without a DRMode element would otherwise keep a
            // previous value. The other properties are not reset here.
            if (!reader.IsEmptyElement)
            {
                reader.Read();

                while (true)
                {
                    // Unlike the other readers, this loop exits on its own closing tag and
                    // consumes it. That keeps the subtree reader from ending before Schedules is
                    // reached.
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == OperatingModeElem)
                    {
                        reader.Read();
                        break;
                    }

                    if (reader.NodeType == XmlNodeType.Element || reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == ModeElem)
                            {
                                // Enum.Parse throws on an unknown or empty name, and also accepts
                                // numeric strings, so any integer round-trips even if no member
                                // has that value.
                                reader.Read();
                                String enumValueAsString = reader.Value;
                                //Strings used for serialisation.
                                Mode = (Resource.OperatingMode) Enum.Parse(typeof (Resource.OperatingMode),
                                                                           enumValueAsString);
                            }
                            else if (reader.Name == StateElem)
                            {
                                reader.Read();
                                State = reader.Value;
                                // An empty State element reads as null, so an empty State written
                                // as an empty element reads back as null.
                                if (0 == State.Length)
                                {
                                    State = null;
                                }
                            }
                            else if (reader.Name == DRModeElem)
                            {
                                // ReadElementContentAsInt leaves the reader on the following node;
                                // the outer check then handles it without another Read.
                                DRMode = reader.ReadElementContentAsInt();
                            }
                            else if (reader.Name == ModifiedTimeElem)
                            {
                                reader.Read();
                                ModifiedTime = base.CreateTimestampFromString(reader.Value);
                            }
                            else if (!reader.Read())
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Serialise a XmlOperatingMode instance into XML
        /// </summary>
        /// <param name="writer">XmlWriter to write the XML to.</param>
        public void WriteXml(XmlWriter writer)
        {
            // Mode is written by name, matching the Enum.Parse on read.
            string elementValue = Mode.ToString();
            writer.WriteElementString(ModeElem, elementValue);

            // A null State is written as an empty element and read back as null.
            writer.WriteElementString(StateElem, State);

            elementValue = DRMode.ToString();
            writer.WriteElementString(DRModeElem, elementValue);

            elementValue = CreateTimestampAsString(ModifiedTime);
            writer.WriteElementString(ModifiedTimeElem, elementValue);
        }
    }
}
