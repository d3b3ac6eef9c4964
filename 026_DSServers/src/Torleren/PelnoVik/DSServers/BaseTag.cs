/*
 * Base field tag that wraps a native tag definition and exposes range and engineering limits,
 * polling flags and format-mask helpers. The limits come from the attached BaseValueScaler when
 * there is one, and otherwise from the data type's minimum and maximum. The polling flags are read
 * from the owning BaseDataSource. The static helpers translate native data type codes and decode a
 * packed format integer, and CreateSubscription makes every subscription on this tag a
 * BaseSubscription. Both disposing paths end in FinalizeResources.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;

namespace Torleren.PelnoVik.DSServers
{
    public unsafe partial class BaseTag : FieldTag, IDisposable
    {
        /// <summary>
        /// Native tag definition and callback pointers held by this tag.
        /// </summary>
        protected ITagDefinition* _tagDef;
        protected TagCallback* _callback;

        /// <summary>
        /// Shared across all tags and initially null.
        /// </summary>
        protected static IList<PropertyId> _basicPropertyIds = null;

        // Identifies properties that require a license to be accessed
        protected static IList<PropertyId> _basicPropertyIdsLicence = null;

        protected IPSIValue _updatedValue;

        private void DisposeResources()
        {
            FinalizeResources();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool fDisposing)
        {
            if (fDisposing)
            {
                DisposeResources();
            }
            else
            {
                FinalizeResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize keeps a finalizer from running for a tag that is already disposed,
            // and KeepAlive holds the instance reachable until then.
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }

        public virtual Double RangeLow
        {
            get
            {
                // The scaler field is read into a local once, so the null test and the read see
                // the same reference. A non-null scaler must be a BaseValueScaler, or the cast
                // throws.
                IValueScaler valueScaler = _valueScaler;

                if (valueScaler != null)
                {
                    Double low = ((BaseValueScaler)valueScaler).RangeLow;

                    GC.KeepAlive(this);
                    return low;
                }
                else
                {
                    // With no scaler, RangeLow and EngLow both fall back to the data type minimum,
                    // so the two are equal for unscaled tags.
                    Double val = _datatype.MinValue;
                    GC.KeepAlive(this);
                    return val;
                }
            }
        }

        public virtual Double RangeHigh
        {
            get
            {
                IValueScaler valueScaler = _valueScaler;

                if (valueScaler != null)
                {
                    Double high = ((BaseValueScaler)valueScaler).RangeHigh;

                    GC.KeepAlive(this);
                    return high;
                }
                else
                {
                    // Likewise, RangeHigh and EngHigh both fall back to the data type maximum when
                    // there is no scaler.
                    Double val = _datatype.MaxValue;
                    GC.KeepAlive(this);
                    return val;
                }
            }
        }

        public virtual Double EngLow
        {
            get
            {
                IValueScaler valueScaler = _valueScaler;

                if (valueScaler != null)
                {
                    Double low = ((BaseValueScaler)valueScaler).EngLow;

                    GC.KeepAlive(this);
                    return low;
                }
                else
                {
                    Double val = _datatype.MinValue;
                    GC.KeepAlive(this);
                    return val;
                }
            }
        }

        public virtual Double EngHigh
        {
            get
            {
                IValueScaler valueScaler = _valueScaler;

                if (valueScaler != null)
                {
                    Double high = ((BaseValueScaler)valueScaler).EngHigh;

                    GC.KeepAlive(this);
                    return high;
                }
                else
                {
                    Double val = _datatype.MaxValue;
                    GC.KeepAlive(this);
                    return val;
                }
            }
        }

        public virtual Boolean IsPolled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The polling flags belong to the data source, not the tag. DataSource must be a
                // BaseDataSource, or the cast throws.
                Boolean ret = ((BaseDataSource)DataSource).IsPolled;
                GC.KeepAlive(this);
                return ret;
            }
        }

        public virtual Boolean IsBackgroundPolled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Boolean ret = ((BaseDataSource)DataSource).IsBackgroundPolled;
                GC.KeepAlive(this);
                return ret;
            }
        }

        /// <summary>
        /// Translates the native data type at a non-null pointer into a TypeCode. The native long
        /// types map to the 32-bit codes Int32 and UInt32, and any type other than the eight listed
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static System.TypeCode DataTypeToTypeCode(ITagDefinition.DataType* dataType)
        {
            switch ((*dataType))
            {
                case ITagDefinition.DataType.dataType_Boolean:
                    return TypeCode.Boolean;
                case ITagDefinition.DataType.dataType_Byte:
                    return TypeCode.Byte;
                case ITagDefinition.DataType.dataType_Short:
                    return TypeCode.Int16;
                case ITagDefinition.DataType.dataType_Unsigned_Short:
                    return TypeCode.UInt16;
                case ITagDefinition.DataType.dataType_Long:
                    return TypeCode.Int32;
                case ITagDefinition.DataType.dataType_Float:
                    return TypeCode.Single;
                case ITagDefinition.DataType.dataType_String:
                    return TypeCode.String;
                case ITagDefinition.DataType.dataType_Unsigned_Long:
                    return TypeCode.UInt32;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Part of predefined Format Mask
        // Width is the total required width on the screen 
        // Example 1:         xxxxxx.xx  Width = 9
        // Divide this into two sets xxxxxx and xx
        // Example 1a:         Left=xxxxxx Right=xx  Digits = 2
        // Example 2:         xxxxxx.xx  Width = 9
        // Divide this into two sets xx and xxxxxx (Backwards set)
        // Example 2:         Left=xx Right=xxxxxx  Digits = -6
        public static int FormatWidth(int format)
        {
            // Low Byte Bits0-7
            return format & byte.MaxValue;
        }
        // Number of digits on Right.
        public static int FormatDigits(int format)
        {
            // High Byte  Bits8-15
            return ((short)format >> 8) & byte.MaxValue;
        }

        /// <summary>
        /// Bit 20 is independent of the width and digits bytes. For format 0x100209, FormatWidth
        /// returns 9, FormatDigits returns 2 and FormatIsExp returns true; 0x000209 gives the same
        /// width and digits but false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean FormatIsExp(int format)
        {
            // Exponential Notation Bit20
            return ((format >> 20) & 0x1) == 1;
        }

        /// <summary>
        /// The new subscription is built around this tag, so the cast of its tag to BaseTag inside
        /// BaseSubscription holds.
        /// </summary>
        public override Subscription CreateSubscription(IList<PSIAttribute> attributes, ITagElement element, [MarshalAs(UnmanagedType.U1)] bool active)
        {
            BaseSubscription sub = new BaseSubscription(this, element, attributes, active);
            return sub;
        }
    }
}
