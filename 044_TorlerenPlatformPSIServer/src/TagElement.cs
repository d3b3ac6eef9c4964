/*
 * Concrete element that keeps its TagValue in a field, starting with no value, BadGeneral quality
 * and a zero timestamp. After each SetValue, once the base has notified subscriptions and the tag,
 * it also reports the change and the previous value to its tag through PhysicalElementUpdated.
 */
namespace Torleren.Platform.PSI.Server
{
    public class TagElement : TagBaseElement
     {
        public const string FieldName = TagElementName.FIELD_VQT, ValidName = TagElementName.VALID_VQT, OverrideName = TagElementName.OVERRIDE_VQT,
            OverrideModeName = TagElementName.OVERRIDE_MODE_VQT, ControlModeName = TagElementName.CONTROL_INHIBIT_VQT, StatusName = TagElementName.STATUS_VQT;
        private TagValue _value;

        public TagElement(string name, TypeDescriptor datatype, IValueScaler valueScaler, Tag tag, bool readOnly, bool persist, bool replicateToPeers)
            : base(name, datatype, valueScaler, tag, readOnly, persist, replicateToPeers)
         {
            _value = new TagValue(null, Quality.BadGeneral, (Timestamp)0);
         }

         public override TagValue Value
         {
            get { return _value; }
            internal set { _value = value; }
         }

        public override void SetValue(TagValue value, ValueUpdateMode valueUpdateMode, ulong transactionId, ValueUpdateModeServerClient serverClientUpdateMode)
         {
             TagValue oldValue = _value;
             base.SetValue(value, valueUpdateMode, transactionId, serverClientUpdateMode);
             _tag.PhysicalElementUpdated(this, oldValue, valueUpdateMode, transactionId, serverClientUpdateMode);
         }

        /// <summary>
        /// Changes only the TagStatus inside the quality, keeping value and timestamps, and does
        /// nothing when the status already matches, so repeated calls raise no events; the update
        /// goes out with transaction id 0 and the TagElement server-client mode.
        /// </summary>
        public void SetTagStatus(TagStatus expected, ValueUpdateMode valueUpdateMode)
        {
            if (_value.Quality.TagStatus != expected)
            {
                Quality newQuality = _value.Quality;
                newQuality.TagStatus = expected;
                TagValue newValue = new TagValue(_value.Value, newQuality, Value.Timestamp, Value.QualityTimestamp, Value.ValueTimestamp);
                SetValue(newValue, valueUpdateMode, 0, ValueUpdateModeServerClient.TagElement);
            }
        }
    }
}
