using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using Torleren.Platform.Transport;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Define the value and quality of a PSI tag.
    /// </summary>
    /// <remarks>
    /// The TagValue class is used to represent the value of a PSI tag at a moment in time.
    /// It includes the value itself, its Quality (and the timestamp as of that quality change),
    /// and the timestamp of the tag.
    /// </remarks>
    [Serializable]
    [XmlRoot(ElementName = "tagValue", Namespace = "http://www.vendor.example/Platform/PSI/DataSource/PersistenceCache/V1/")]
    public struct TagValue : ISelfSerializable, IXmlSerializable, IEquatable<TagValue>
    {
        #region XML Element definitions for PSICache

        /// <summary>
        /// XML element and attribute names of the cache file format. Renaming any of them makes
        /// files written earlier unreadable, because ReadXml matches on these exact names.
        /// </summary>
        private const string ValueElem = "v";
        private const string TypeAttr = "type";
        private const string SizeAttr = "size";
        private const string ItemElem = "item";

        /// <summary>
        /// This is public, unlike its siblings, so other code can find the quality element by the
        /// same name.
        /// </summary>
        public const string QualityElem = "q";
        private const string QualityGenericElem = "generic";
        private const string TagStatusElem = "status";
        private const string DatasourceErrorCodeElem = "error";

        private const string TimestampElem = "t";
        private const string QualityTimestampElem = "qt";
        private const string ValueTimestampElem = "vt";

        #endregion

        private const string LogFacility = "DataSource Cache";
        private const string LogCategory = "XmlRead";
        private const int LogEntryTypeId = 0;
        private const string LogSection = "PSIInterfaces";

        /// <summary>
        /// Structure with information except timestamps
        /// </summary>
        private TagValueLight _tagValueLight;

        /// <summary>
        /// The timestamp at which a quality change was applied.
        /// </summary>
        private Timestamp _qualityTimestamp;
        /// <summary>
        /// The timestamp at which a value change was applied.
        /// </summary>
        private Timestamp _valueTimestamp;

        /// <summary>
        /// Constructor to initialize the different members of the TagValue class.
        /// </summary>
        /// <param name="value">The value for this tag value</param>
        /// <param name="quality">The quality for this tag value</param>
        /// <param name="timestamp">The time that the value was effective</param>
        /// <param name="qualityTimestamp">The time that the quality change was applied.</param>
        /// <param name="valueTimestamp">The time that the value change was applied.</param>
        public TagValue(IPSIValue value, Quality quality, Timestamp timestamp, Timestamp qualityTimestamp, Timestamp valueTimestamp)
        {
            // The value, quality and refresh timestamp live in the light structure, which
            // serializes first. The two change timestamps are kept beside it, so the light form
            // can travel on its own.
            _tagValueLight = new TagValueLight(value, quality, timestamp);
            _qualityTimestamp = qualityTimestamp;
            _valueTimestamp = valueTimestamp;
        }

        /// <summary>
        /// Constructor to initialize the different members of the TagValue class.
        /// Allows client code that doesn't know Quality and Value time stamp to create instance of TagValue with defaults values.
        /// </summary>
        /// <param name="value">The value for this tag value</param>
        /// <param name="quality">The quality for this tag value</param>
        /// <param name="timestamp">The time that the value and quality was refreshed from data source</param>
        /// <summary>
        /// A value with no timestamp (0).
        /// </summary>
        public TagValue(IPSIValue value, Quality quality) : this(value, quality, 0)
        {
        }

        public TagValue(IPSIValue value, Quality quality, Timestamp timestamp) : this(value, quality, timestamp, timestamp, timestamp)
        {
        }

        /// <summary>
        /// Structure with all relevant information except Quality Timestamp and Value Timestamp
        /// </summary>
        public TagValueLight TagValueLight
        {
            get
            {
                return _tagValueLight;
            }
        }

        /// <summary>
        /// The value of this tag value
        /// </summary>
        public IPSIValue Value
        {
            get
            {
                return _tagValueLight.Value;
            }
            set
            {
                _tagValueLight.Value = value;
            }
        }

        /// <summary>
        /// The quality for the most recent value change for this tag.
        /// </summary>
        public Quality Quality
        {
            get
            {
                return _tagValueLight.Quality;
            }
            set
            {
                _tagValueLight.Quality = value;
            }
        }

        /// <summary>
        /// The timestamp for when this value was last refreshed.
        /// </summary>
        /// <remarks>
        /// Updated on every data refresh only for polled tags.
        /// </remarks>
        public Timestamp Timestamp
        {
            get
            {
                return _tagValueLight.Timestamp;
            }
            set
            {
                _tagValueLight.Timestamp = value;
            }
        }

        /// <summary>
        /// The timestamp for when either this tag either changed value or quality.
        /// </summary>
        /// <remarks>
        /// Updated only if quality has been changed. If value has been changed, is set to 0.
        /// </remarks>
        public Timestamp QualityTimestamp
        {
            get
            {
                return _qualityTimestamp;
            }
            set
            {
                _qualityTimestamp = value;
            }
        }

        /// <summary>
        /// The timestamp for when either this tag either changed value or quality.
        /// </summary>
        /// <remarks>
        /// Updated only if value has been changed. If quality has been changed without value, is set to 0.
        /// </remarks>
        public Timestamp ValueTimestamp
        {
            get
            {
                return _valueTimestamp;
            }
            set
            {
                _valueTimestamp = value;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object, overriden method.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (obj is TagValue)
            {
                TagValue tagValue = (TagValue)obj;
                return Equals(tagValue);
            }
            
            // A boxed TagValue never reaches this line. Any other object falls through to the base
            // ValueType comparison, which compares runtime types as well and so returns false.
            return base.Equals(obj);
        }

        /// <summary>
        /// Hash function
        /// </summary>
        /// <returns>A hash code for the current Object</returns>
        public override Int32 GetHashCode()
        {
            // The base hash is mixed in as well, so two equal values are expected to hash alike
            // only as far as that base hash agrees for them.
            int i = base.GetHashCode();
            i ^= _tagValueLight.GetHashCode();
            i ^= _qualityTimestamp.GetHashCode();
            i ^= _valueTimestamp.GetHashCode();
            return i;
        }

        /// <summary>
        /// Equality operator, overloaded.
        /// </summary>
        /// <param name="valueL">Left-hand value.</param>
        /// <param name="valueR">Right-hand value.</param>
        /// <returns>true if instances are equal, false otherwise.</returns>
        public static bool operator ==(TagValue valueL, TagValue valueR)
        {
            // A struct cast to object is boxed and is never null, so this branch never runs. Both
            // operators reduce to Equals.
            if ((object)valueL == null)
            {
                return (object)valueR == null;
            }

            return valueL.Equals(valueR);
        }

        /// <summary>
        /// Inequality operator, overloaded.
        /// </summary>
        /// <param name="valueL">Left-hand value.</param>
        /// <param name="valueR">Right-hand value.</param>
        /// <returns>true if instances are different, false otherwise.</returns>
        public static bool operator !=(TagValue valueL, TagValue valueR)
        {
            if ((object)valueL == null)
            {
                return (object)valueR != null;
            }

            return !valueL.Equals(valueR);
        }

        /// <summary>
        /// Return a string containing Value, Quality and Timestamp.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return string.Format("Value {0}, Quality {1}, Timestamp {2}, QualityTimestamp {3}, ValueTimestamp {4}", this.Value, this.Quality, this.Timestamp, _qualityTimestamp, _valueTimestamp);
        }

        /// <summary>
        /// Compare with "other" element.
        /// </summary>
        /// <param name="other">Right-hand value</param>
        /// <returns>true if both items are equal, false otherwise.</returns>
        public Boolean Equals(TagValue other)
        {
            // As in the operators, the boxed struct is never null, so this test never returns
            // false.
            if ((object)other == null)
            {
                return false;
            }

            // All three parts must agree. Two values with the same light data but different change
            // timestamps count as unequal.
            return _tagValueLight.Equals(other._tagValueLight) &&
                _qualityTimestamp == other._qualityTimestamp &&
                _valueTimestamp == other._valueTimestamp;
        }

        /// <summary>
        /// Writes this tag value to a binary stream.
        /// </summary>
        /// <param name="bw">The BinaryWriter where to write</param>
        /// <param name="version">The Product Version</param>
        /// <returns>The number of bytes serialized</returns>
        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // The light part always comes first on the wire. The two Int64 change timestamps
            // follow only from message version V720 rev 0 onward, so older peers read a stream
            // they can parse.
            int result = _tagValueLight.Serialize(bw, version);

            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                bw.Write((Int64)_qualityTimestamp);
                bw.Write((Int64)_valueTimestamp);

                // Two Int64 fields add 16 bytes. This must stay in step with Size and Deserialize.
                result += sizeof(Int64) + sizeof(Int64);
            }

            return result;
        }

        /// <summary>
        /// Reads this tag value from a binary stream.
        /// </summary>
        /// <param name="br">The BinaryReader from where to read</param>
        /// <param name="version">The Product Version</param>
        /// <returns>The number of bytes deserialized</returns>
        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int result = _tagValueLight.Deserialize(br, version);

            // The version check must match the one in Serialize. Otherwise the reader drifts by 16
            // bytes. For older versions the change timestamps keep whatever the struct held before
            // the call.
            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                _qualityTimestamp = br.ReadInt64();
                result += sizeof(Int64);

                _valueTimestamp = br.ReadInt64();
                result += sizeof(Int64);
            }

            return result;
        }

        /// <summary>
        /// Computes the serialized size of this tag value.
        /// </summary>
        /// <param name="version">The Product Version</param>
        /// <returns>The number of bytes used</returns>
        public int Size(MessageVersion version)
        {
            int result = _tagValueLight.Size(version);

            // The same version rule as Serialize: the light size plus 16 bytes from V720 rev 0
            // onward.
            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                result += sizeof(Int64) + sizeof(Int64);
            }

            return result;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // This scans every node until the reader is exhausted, so elements may come in any
            // order. Unknown elements are skipped, and a missing element leaves that field
            // unchanged.
            do
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == TagValue.ValueElem)
                    {
                        // The type and size attributes must be taken before ReadSubtree, because
                        // the subtree reader is positioned on the element itself.
                        reader.MoveToAttribute(TagValue.TypeAttr);
                        string typeAttr = reader.Value;
                        reader.MoveToAttribute(TagValue.SizeAttr);
                        string sizeAttr = reader.Value;
                        reader.MoveToElement();
                        Value = ReadValue(typeAttr, sizeAttr, reader.ReadSubtree());
                    }
                    else if (reader.Name == TagValue.QualityElem)
                    {
                        Quality = ReadQuality(reader.ReadSubtree());
                    }
                    else if (reader.Name == TagValue.TimestampElem)
                    {
                        // Step onto the text node. An empty element gives an empty string, which
                        // parses to timestamp 0.
                        reader.Read();
                        Timestamp = CreateTimestampFromString(reader.Value);
                    }
                    else if (reader.Name == TagValue.QualityTimestampElem)
                    {
                        reader.Read();
                        _qualityTimestamp = CreateTimestampFromString(reader.Value);
                    }
                    else if (reader.Name == TagValue.ValueTimestampElem)
                    {
                        reader.Read();
                        _valueTimestamp = CreateTimestampFromString(reader.Value);
                    }
                }
            } 
            while (reader.Read());
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(TagValue.ValueElem);

            writer.WriteAttributeString(TagValue.TypeAttr, Value.TypeInformation.ToString());
            writer.WriteAttributeString(TagValue.SizeAttr, Value.ArraySize.ToString());

            if (!Value.IsArray)
            {
                // String values pass through EncodeLocalName, and ReadValue reverses this with
                // DecodeName. Both sides must change together.
                writer.WriteElementString(
                    TagValue.ItemElem,
                    (System.TypeCode.String == Value.TypeInformation) ? System.Xml.XmlConvert.EncodeLocalName(Value.ToString()) : Value.ToString()
                    );
            }
            else
            {
                for (Int32 index = 0; index < Value.ArraySize; index++)
                {
                    // GetAsArray is called again on every pass of the loop. The result is the same
                    // each time, so hoisting it would not change the output.
                    var arrayValue = Value.GetAsArray();
                    writer.WriteElementString(
                        TagValue.ItemElem,
                        (System.TypeCode.String == Value.TypeInformation) ? System.Xml.XmlConvert.EncodeLocalName(arrayValue[index].ToString()) : arrayValue[index].ToString()
                        );
                }
            }

            writer.WriteEndElement(); // ValueElem

            writer.WriteStartElement(TagValue.QualityElem);

            writer.WriteElementString(TagValue.QualityGenericElem, this.Quality.Generic.ToString());
            // Tag status is written as its numeric UInt16 so that ReadQuality can parse it back
            // with UInt16.TryParse.
            writer.WriteElementString(TagValue.TagStatusElem, ((UInt16)this.Quality.TagStatus).ToString());
            writer.WriteElementString(TagValue.DatasourceErrorCodeElem, this.Quality.DatasourceErrorCode.ToString());

            writer.WriteEndElement(); // QualityElem

            // Timestamps are written as local-time XML dates and not as raw file times.
            // CreateTimestampAsString clamps values it cannot convert to file time 0.
            string timestampAsString = CreateTimestampAsString(Timestamp);
            writer.WriteElementString(TagValue.TimestampElem, timestampAsString);

            timestampAsString = CreateTimestampAsString(_qualityTimestamp);
            writer.WriteElementString(TagValue.QualityTimestampElem, timestampAsString);

            timestampAsString = CreateTimestampAsString(_valueTimestamp);
            writer.WriteElementString(TagValue.ValueTimestampElem, timestampAsString);
        }

        /// <summary>
        /// Alter timestamps of the new value and quality according to old value and quality.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        /// <returns>Altered value.</returns>
        /// <remarks>
        /// If new quality is the same as old and new timestamp of quality or value is newer than old,
        /// timestamp of quality or value is replaced with an old timestamp of corresponding.
        /// </remarks>
        public static TagValue AlterNewTagValueTimestamps(TagValue oldValue, TagValue newValue)
        {
            TagValue resultValue = newValue;

            bool needAlterQualityTimestamp = true;
            bool needAlterValueTimestamp = true;
            // A zero old timestamp means it was never set, so the new one is kept as it is.
            if (oldValue.QualityTimestamp != 0)
            {
                // 0 value of quality timestamp is possible when TagValue was created
                // on the client side with one of the constructors creating timestamp
                // with quality and value timestamp = 0.

                if (oldValue.Quality == newValue.Quality && (Int64)oldValue.QualityTimestamp <= (Int64)newValue.QualityTimestamp)
                {
                    needAlterQualityTimestamp = false;
                }
            }
            if (oldValue.ValueTimestamp != 0)
            {
                // 0 value of value timestamp is possible when TagValue was created
                // on the client side with one of the constructors creating timestamp
                // with quality and value timestamp = 0.

                if (oldValue.Value == newValue.Value && (Int64)oldValue.ValueTimestamp <= (Int64)newValue.ValueTimestamp)
                {
                    needAlterValueTimestamp = false;
                }
            }

            // A new TagValue is built only when at least one timestamp is taken from the old
            // value. Otherwise newValue is returned unchanged.
            if (!needAlterQualityTimestamp || !needAlterValueTimestamp)
            {
                Timestamp newQualityTimestamp = needAlterQualityTimestamp ? newValue.QualityTimestamp : oldValue.QualityTimestamp;
                Timestamp newValueTimestamp = needAlterValueTimestamp ? newValue.ValueTimestamp : oldValue.ValueTimestamp;

                resultValue = new TagValue(newValue.Value, newValue.Quality, newValue.Timestamp, newQualityTimestamp, newValueTimestamp);
            }

            return resultValue;
        }

        /// <summary>
        /// Creates tag value from TagValueLight.
        /// Due to all timestamps are initialized with 0 this gives an invalid tag value for quality/value timestamps.
        /// </summary>
        /// <param name="tagValueLight">The tag value light.</param>
        /// <returns>Tag value.</returns>
        public static TagValue TagValueFromLight(TagValueLight tagValueLight)
        {
            // Both change timestamps are 0, which AlterNewTagValueTimestamps treats as unset.
            return new TagValue(tagValueLight.Value, tagValueLight.Quality, tagValueLight.Timestamp, 0, 0);
        }

        #region IXmlSerializable Members

        private Timestamp CreateTimestampFromString(string timestampAsString)
        {
            DateTime localTime;
            // The parsed text is treated as local time, and ToFileTime converts it to UTC. Text
            // that does not parse, or dates before the file time epoch, give 0.
            if (DateTime.TryParse(timestampAsString, out localTime) &&
                localTime >= DateTime.FromFileTime(0) && 
                localTime <= DateTime.MaxValue)
            {
                return localTime.ToFileTime();
            }
            else
            {
                return 0;
            }
        }

        private string CreateTimestampAsString(Timestamp timestamp)
        {
            // Negative values, or values beyond DateTime.MaxValue, would make FromFileTime throw,
            // so they are written as the epoch instead.
            DateTime localTime = ((Int64)timestamp >= 0 && (Int64)timestamp <= DateTime.MaxValue.ToFileTime()) ? (DateTime)timestamp : DateTime.FromFileTime(0);

            return System.Xml.XmlConvert.ToString(localTime, System.Xml.XmlDateTimeSerializationMode.Local);
        }

        private IPSIValue ReadValue(string typeCodeAsString, string arrSizeAsString, XmlReader reader)
        {
            TypeCode tc = TypeCode.Empty;
            try
            {
                // Enum.Parse also accepts numeric strings, so a number such as a stored TypeCode
                // value parses too.
                tc = ((TypeCode)Enum.Parse(typeof(TypeCode), typeCodeAsString));
            }
            catch (System.Exception)
            {
                Logger.Write(
                    LogFacility, 
                    LogCategory, 
                    LogEntryTypeId, 
                    System.Diagnostics.TraceEventType.Error, 
                    LogSection,
                    "Invalid Type Code value ignored: typeCode <" + typeCodeAsString + ">");
                return null;
            }

            Int32 arrSize;
            // A negative or non-numeric size drops the whole value, and the tag's Value becomes
            // null.
            if (!Int32.TryParse(arrSizeAsString, out arrSize) || arrSize < 0)
            {
                Logger.Write(
                    LogFacility, 
                    LogCategory, 
                    LogEntryTypeId, 
                    System.Diagnostics.TraceEventType.Error, 
                    LogSection,
                    "Invalid Array Size value ignored: arraySize <" + arrSizeAsString + ">");
                return null;
            }

            string elementAsString = string.Empty;

            try
            {
                // Sizes 0 and 1 are both read as a single scalar item.
                if (arrSize <= 1)
                {
                    reader.ReadToFollowing(TagValue.ItemElem);
                    elementAsString = reader.ReadElementContentAsString();

                    if (TypeCode.String == tc)
                    {
                        elementAsString = System.Xml.XmlConvert.DecodeName(elementAsString);
                    }

                    return IPSIValue.ParsePSIValue(tc, elementAsString, null);
                }
                else
                {
                    reader.ReadToFollowing(TagValue.ItemElem);

                    System.IConvertible[] arrayAsString = new System.IConvertible[arrSize];

                    for (Int32 index = 0; ; )
                    {
                        // An end element means the items are used up. Fewer than arrSize items
                        // rejects the value. Note that the count logged is index + 1.
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            if (index < arrSize)
                            {
                                Logger.Write(
                                    LogFacility,
                                    LogCategory,
                                    LogEntryTypeId,
                                    System.Diagnostics.TraceEventType.Error,
                                    LogSection,
                                    "Array Tag with too few elements ignored: expected <" + arrSize + ">, actual <" + (index + 1) + ">");
                                return null;
                            }
                            break;
                        }

                        // An item past the declared size rejects the whole value and does not
                        // truncate it.
                        if (index == arrSize)
                        {
                            Logger.Write(
                                LogFacility,
                                LogCategory,
                                LogEntryTypeId,
                                System.Diagnostics.TraceEventType.Error,
                                LogSection,
                                "Array Tag with too many elements ignored: expected <" + arrSize + ">, actual <" + (index + 1) + ">");
                            return null;
                        }

                        // ReadElementContentAsString moves to the next sibling, so the next pass
                        // of the loop sees either the next item or the closing tag.
                        elementAsString = reader.ReadElementContentAsString();

                        if (TypeCode.String == tc)
                        {
                            elementAsString = System.Xml.XmlConvert.DecodeName(elementAsString);
                        }

                        // A failed conversion throws, and the outer catch turns it into a logged
                        // null value.
                        arrayAsString[index] = (System.IConvertible)System.Convert.ChangeType(elementAsString, tc);
                        ++index;
                    }

                    return IPSIValue.CreatePSIValueArray(tc, arrayAsString);
                }
            }
            catch (System.Exception)
            {
                Logger.Write(
                    LogFacility, 
                    LogCategory, 
                    LogEntryTypeId, 
                    System.Diagnostics.TraceEventType.Error, 
                    LogSection,
                    "Invalid Tag value ignored: typeCode <" + typeCodeAsString + ">, arraySize <" + arrSizeAsString + ">, tagValue <" + elementAsString + ">");
            }

            return null;
        }

        private Quality ReadQuality(XmlReader reader)
        {
            string quality_generic = string.Empty;
            string quality_status = string.Empty;
            string quality_error = string.Empty;

            // The subtree reader stops at the end of the quality element, so this loop cannot read
            // past it.
            while(reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == TagValue.QualityGenericElem)
                    {
                        reader.Read();
                        quality_generic = reader.Value;
                    }
                    else if (reader.Name == TagValue.TagStatusElem)
                    {
                        reader.Read();
                        quality_status = reader.Value;
                    }
                    else if (reader.Name == TagValue.DatasourceErrorCodeElem)
                    {
                        reader.Read();
                        quality_error = reader.Value;
                    }
                }
            }

            UInt16 generic;
            UInt16 status;
            UInt32 error;
            bool parseErrorFound = false;
            
            if(! UInt16.TryParse(quality_generic, out generic))
            {
                parseErrorFound = true;
            }

            if(! UInt16.TryParse(quality_status, out status))
            {
                parseErrorFound = true;
            }

            if (!UInt32.TryParse(quality_error, out error))
            {
                parseErrorFound = true;
            }

            // If any of the three fields is missing or fails to parse, the whole quality is
            // replaced with UncertainGeneral.
            if(parseErrorFound)
            {
                if (Logger.ShouldLog(LogEntryTypeId, System.Diagnostics.TraceEventType.Error, LogSection))
                {
                    Logger.Write(
                        LogFacility, 
                        LogCategory, 
                        LogEntryTypeId, 
                        System.Diagnostics.TraceEventType.Error, 
                        LogSection,
                        "Invalid Quality value ignored: generic <" + quality_generic + ">, tagStatus <" + quality_status + ">, datasourceErrorCode <" + quality_error + ">");
                }

                return Quality.UncertainGeneral;
            }

            return new Quality(generic, (TagStatus)status, error);
        }

        #endregion
    }
}
