/*
 * Lets a property grid edit a StringSet, which holds one string per DisplayLanguageInfo. Edited as
 * text, it reads or writes a single language's value. Expanded, it lists one string sub-property
 * for each language other than invariant. ConvertFrom and GetPropertiesSupported read the current
 * StringSet through context.PropertyDescriptor and context.Instance, so they need a context
 * supplied by the grid, while ConvertTo and GetProperties also work without one. Each sub-property
 * is a StringSetPropertyDescriptor that reads and writes that same StringSet instance, and after a
 * write it pushes the instance back through the outer property descriptor so the owning object
 * sees the change.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Torleren.Common.Globalization
{
    public class StringSetConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Without a context ConvertFrom cannot find the StringSet being edited, so string
            // input is only accepted when a context is present.
            if (context != null && (sourceType == typeof(string))) return true;

            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;

            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            ArgumentCheck.IsNotNull(context, "context");
            ArgumentCheck.IsNotNull(value, "value");

            // The existing StringSet is changed in place rather than replaced, so values for other
            // languages survive; typed text always goes to the invariant language entry.
            StringSet stringSetValue = (StringSet)context.PropertyDescriptor.GetValue(context.Instance);
            stringSetValue[DisplayLanguageInfo.InvariantDisplayLanguage] = (string)value;
            return stringSetValue;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            ArgumentCheck.IsNotNull(value, "value");

            StringSet stringSetValue = value as StringSet;
            if (null == stringSetValue)
                throw new ArgumentException(string.Format("A {0} was specified where a {1} was expected.", value.GetType().FullName, typeof(StringSet).FullName), "value");

            ArgumentCheck.IsNotNull(destinationType, "destinationType");
            if (destinationType != typeof(string))
                throw new NotSupportedException("only convertion to typeof(string) is supported");

            // With a context, the collapsed grid row shows the invariant value, which is the entry
            // ConvertFrom writes; without one, the value for the current UI culture is returned.
            DisplayLanguageInfo displayLanguageInfo =
                context != null //context == null when property grid is not used
                    ? new DisplayLanguageInfo(CultureInfo.InvariantCulture)
                    : new DisplayLanguageInfo(Culture.Instance.CurrentUICulture);

            // A missing value becomes an empty string, so this never returns null.
            return stringSetValue[displayLanguageInfo] ?? string.Empty;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            bool supported = false;
            if (context != null && context.Instance != null)
            {
                StringSet stringSetValue = (StringSet)context.PropertyDescriptor.GetValue(context.Instance);
                ArrayList languages = new ArrayList(stringSetValue.DisplayLanguages);
                // The expand button appears only if some language besides invariant remains; for
                // example, a set holding the invariant language plus one other leaves one entry,
                // so this returns true.
                languages.Remove(DisplayLanguageInfo.InvariantDisplayLanguage);
                if (languages.Count > 0)
                    supported = true;
            }

            return supported;
        }		

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            ArgumentCheck.IsNotNull(value, "value");

            StringSet stringSet = value as StringSet;
            if(null == stringSet)
                throw new ArgumentException(string.Format("A {0} was specified where a {1} was expected.", value.GetType().FullName, typeof(StringSet).FullName), "value");

            PropertyDescriptorCollection properties =
                new PropertyDescriptorCollection(new PropertyDescriptor[0]);

            // Sub-properties take their read-only state from the outer property; with no context
            // or descriptor they are editable.
            bool isReadOnly = (context != null && context.PropertyDescriptor != null) ?
                context.PropertyDescriptor.IsReadOnly : false;


            foreach (DisplayLanguageInfo displayLanguage in stringSet.DisplayLanguages)
            {
                // do not show a member for the invariant culture
                if (!displayLanguage.Culture.Equals(CultureInfo.InvariantCulture))
                {
                    properties.Add(new StringSetPropertyDescriptor(context, stringSet, displayLanguage, isReadOnly));
                }
            }
            return properties;
        }


        private class StringSetPropertyDescriptor : SimplePropertyDescriptor
        {
            private readonly ITypeDescriptorContext context;
            private readonly StringSet stringSet;
            private readonly bool readOnly;
            private DisplayLanguageInfo displayLanguage;

            /// <summary>
            /// The descriptor name is the culture name, or "Invariant" when that name is empty, as
            /// it is for the invariant culture; DisplayName shows the culture's display name
            /// instead.
            /// </summary>
            public StringSetPropertyDescriptor(ITypeDescriptorContext context, StringSet stringSet, DisplayLanguageInfo displayLanguage, bool readOnly)
                : base(stringSet.GetType(), displayLanguage.Culture.Name.Length > 0 ? displayLanguage.Culture.Name : "Invariant", typeof(string))
            {
                this.context = context;
                this.stringSet = stringSet;
                this.displayLanguage = displayLanguage;
                this.readOnly = readOnly;
            }

            public override bool IsReadOnly
            {
                get
                {
                    // While this flag is off, every language row is read-only whatever readOnly
                    // holds.
                    if (!VelleliaEnvironment.MultilanguageSupport)
                    {
                        return true;
                    }

                    return readOnly;
                }
            }

            public override string DisplayName
            {
                get { return displayLanguage.Culture.DisplayName; }
            }

            public override object GetValue(object component)
            {
                // The component argument is ignored; values always come from the StringSet
                // captured at construction.
                return stringSet[displayLanguage];
            }

            public override void SetValue(object component, object value)
            {
                stringSet[displayLanguage] = value as string;
                // Assigning the same StringSet back through the outer descriptor is what notifies
                // the owning object; with no context or instance, the change stays only in the
                // StringSet.
                if (context != null && context.Instance != null) //not notified of changes if property grid is not used
                    context.PropertyDescriptor.SetValue(context.Instance, stringSet);
            }

            public override bool ShouldSerializeValue(object component)
            {
                // Only languages with an explicit entry count as serializable or resettable, and
                // ResetValue removes that entry.
                return stringSet.Entries.Contains(displayLanguage);
            }

            public override bool CanResetValue(object component)
            {
                return stringSet.Entries.Contains(displayLanguage);
            }

            public override void ResetValue(object component)
            {
                stringSet.Entries.Remove(displayLanguage);
            }

            public override string Description
            {
                get { return string.Format("Value displayed for {0} DisplayLanguage", displayLanguage.Culture.DisplayName); }
            }
        }
    }
}
