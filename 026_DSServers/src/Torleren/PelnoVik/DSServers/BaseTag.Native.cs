// The native half of the IO server's tags (C++ in the product, not in the tree), written from
// their callers: a tag is made from the IO server's definition of a device tag, scaled from its raw
// to its engineering scale, and takes the values its device hands to its callback block.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using NativeInterop;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;

namespace Torleren.PelnoVik.DSServers
{
    public unsafe partial class BaseTag
    {
        private static readonly DeviceEntry.ValueArrived _onValueChanged = OnValueChanged;

        static BaseTag()
        {
            _basicPropertyIds = new List<PropertyId> { PropertyId.Type, PropertyId.Format, PropertyId.RawZero, PropertyId.RawFull, PropertyId.EngUnitsLow, PropertyId.EngUnitsHigh };
        }

        public BaseTag(BaseDataSource dataSource, ITagDefinition* tagDef)
            : base(new string(tagDef->name), new TypeDescriptor(DataTypeToTypeCode(&tagDef->dataType), 1), ScalerFor(tagDef), dataSource)
        {
            _tagDef = tagDef;
            _callback = (TagCallback*)Module1.AllocateMemory(16);
            _callback->tag = (long)GCHandle.ToIntPtr(GCHandle.Alloc(this));
            _callback->onValueChanged = Marshal.GetFunctionPointerForDelegate(_onValueChanged);
        }

        /// <summary>A tag with a raw scale is scaled to its engineering scale.</summary>
        private static IValueScaler ScalerFor(ITagDefinition* tagDef)
        {
            if (tagDef->rawZero == tagDef->rawFull)
            {
                return null;
            }
            return new BaseValueScaler(new TypeDescriptor(DataTypeToTypeCode(&tagDef->dataType), 1), tagDef->rawZero, tagDef->rawFull, tagDef->engZero, tagDef->engFull, tagDef->format);
        }

        internal ITagDefinition* TagDefinition
        {
            get { return _tagDef; }
        }

        internal TagCallback* Callback
        {
            get { return _callback; }
        }

        public override IList<PropertyId> Properties
        {
            get { return _basicPropertyIds; }
        }

        public override TagProperty GetProperty(PropertyId id)
        {
            switch (id)
            {
                case PropertyId.Type:
                    return new TagProperty(id, new PSIValue<string>(DataType.ToString()));
                case PropertyId.Format:
                    return new TagProperty(id, new PSIValue<int>(_tagDef->format));
                case PropertyId.RawZero:
                    return new TagProperty(id, new PSIValue<double>(RangeLow));
                case PropertyId.RawFull:
                    return new TagProperty(id, new PSIValue<double>(RangeHigh));
                case PropertyId.EngUnitsLow:
                    return new TagProperty(id, new PSIValue<double>(EngLow));
                case PropertyId.EngUnitsHigh:
                    return new TagProperty(id, new PSIValue<double>(EngHigh));
                default:
                    throw new ArgumentOutOfRangeException("id");
            }
        }

        /// <summary>Reads the device now; the answer updates the tag.</summary>
        public override void ForceUpdateFromField()
        {
            ReadTagData tagData = new ReadTagData(Name, TagElement.FieldName, new List<PSIAttribute>());
            tagData.Tag = this;
            ((BaseDataSource)DataSource).ReadFromDevice(new Torleren.Platform.Tasks.Task<ReadTagData, TagValue>(tagData, DataSource.TaskQueue, t => { }));
        }

        /// <summary>The device's next value reaches the subscribers even when it has not changed.</summary>
        public override void ForceUpdateOnNextPoll()
        {
            _updatedValue = null;
        }

        /// <summary>A value from the device, its status turned into the value's quality.</summary>
        internal TagValue ValueFromDevice(IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS* args)
        {
            Timestamp timestamp = args->Timestamp != 0 ? args->Timestamp : DateTime.UtcNow.ToFileTime();
            if (args->Status != IAsynchReadWriteCallback.AsynchStatus.Success)
            {
                return new TagValue(FieldTagElement.Value.Value, Quality.BadDeviceFailure, timestamp);
            }
            return new TagValue(IPSIValue.ParsePSIValue(DataType.ValueType, new string(args->Value), CultureInfo.InvariantCulture), Quality.GoodGeneral, timestamp);
        }

        private void HandleValueChanged(IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS* args)
        {
            TagValue value = ValueFromDevice(args);
            UpdateReceivedFromDevice(value, _updatedValue == null ? ValueUpdateMode.AlwaysOnUpdate : ValueUpdateMode.Normal, 0, ValueUpdateModeServerClient.All);
            _updatedValue = value.Value;
        }

        private static void OnValueChanged(void* callback, IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS* args)
        {
            BaseTag tag = DeviceEntry.Owner<BaseTag>(callback);
            IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS copy = *args;
            new Torleren.Platform.Tasks.Task(tag.DataSource.TaskQueue, t => { IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS a = copy; tag.HandleValueChanged(&a); }).Enqueue();
        }

        protected virtual void FinalizeResources()
        {
            if (_callback != null)
            {
                DeviceEntry.Release(_callback, 16);
                _callback = null;
            }
        }
    }

    public unsafe partial class BaseValueScaler
    {
        /// <summary>
        /// Scales values between the raw scale and the engineering scale (and percent of the raw
        /// scale); the display format gives the precision and the exponential notation.
        /// </summary>
        public BaseValueScaler(TypeDescriptor datatype, double rangeLow, double rangeHigh, double engLow, double engHigh, int format)
        {
            _datatype = datatype;
            _rangeLow = rangeLow;
            _rangeHigh = rangeHigh;
            _engLow = engLow;
            _engHigh = engHigh;
            _engScalesMatchRangeScales = rangeLow == engLow && rangeHigh == engHigh;
            TagValueScaling.CalcScalingFactor(out _engScalingFactor, out _engScalingOffset, rangeLow, rangeHigh, engLow, engHigh);
            TagValueScaling.CalcScalingFactor(out _percentScalingFactor, out _percentScalingOffset, rangeLow, rangeHigh, 0.0, 100.0);
            _scalingPrecision = BaseTag.FormatDigits(format);
            _isExponential = BaseTag.FormatIsExp(format);
        }
    }

    public partial class BaseSubscription
    {
        /// <summary>The subscriber's deadband, a percentage of the tag's raw scale, in raw units.</summary>
        private double GetDeadbandAsRange(IList<PSIAttribute> attributes)
        {
            BaseValueScaler scaler = _tag.ValueScaler as BaseValueScaler;
            double deadband = PSIAttribute.GetDeadband(attributes);
            return scaler == null ? deadband : scaler.ConvertDeadbandFromPercentageToRange(deadband);
        }
    }
}
