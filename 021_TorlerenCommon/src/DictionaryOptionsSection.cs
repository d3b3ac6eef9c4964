using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;

namespace Torleren.Common
{
	/// <summary>
	/// Provides an abstract base class for options sections which contain dictionary based settings.
	/// </summary>
	/// <remarks>
	/// This abstract class provides extra access methods allowing derived classes to easily access settings in a consistent manner.  Derived
	/// classes only need to worry about defining each setting, its default value and meaningful properties for modifying the setting
	/// (for those settings which are considered read-write); all of the hard work of parsing a setting into a strong type is taken care of
	/// by this class.
	/// </remarks>
	public abstract class DictionaryOptionsSection : OptionsSection
	{
		/// <summary>
		/// Represents the default XML element name holding each section option.
		/// </summary>
		private const string defaultSettingElementName = "setting";

		/// <summary>
		/// Represents the default XML attribute name holding the name/key of each section option.
		/// </summary>
		private const string defaultKeyAttributeName = "name";

		/// <summary>
		/// Represents the default XML attribute name holding the value of each section option.
		/// </summary>
		private const string defaultValueAttributeName = "value";

		/// <summary>
		/// Local backing store for the XML element name holding each section option.
		/// </summary>
		private readonly string settingElementName;

		/// <summary>
		/// Local backing store for the XML attribute name holding the name/key of each section option.
		/// </summary>
		private readonly string keyAttributeName;

		/// <summary>
		/// Local backing store for the XML attribute name holding the value of each section option.
		/// </summary>
		private readonly string valueAttributeName;

		/// <summary>
		/// Constructs an instance of the <see cref="DictionaryOptionsSection"/> class to manage the settings in a specific section element.
		/// </summary>
		/// <param name="manager">The <see cref="OptionsManager"/> instance for the set of options containing the <see cref="DictionaryOptionsSection"/>.</param>
		/// <param name="sectionName">The name of the section element holding the options.</param>
		/// <remarks>
		/// This constructor assumes the default XML element name defined by <see cref="DictionaryOptionsSection.defaultSettingElementName"/>
		/// to contain each section option; see <see cref="DictionaryOptionsSection(OptionsManager, string, string, string, string)"/>
		/// for an alternative way to specify the element name used for options.
		/// </remarks>
		protected DictionaryOptionsSection(OptionsManager manager, string sectionName)
			: this(manager, sectionName, defaultSettingElementName, defaultKeyAttributeName, defaultValueAttributeName)
		{
			// Do nothing
		}

		/// <summary>
		/// Constructs an instance of the <see cref="DictionaryOptionsSection"/> class to manage the settings in a specific section element.
		/// </summary>
		/// <param name="manager">The <see cref="OptionsManager"/> instance for the set of options containing the <see cref="DictionaryOptionsSection"/>.</param>
		/// <param name="sectionName">The name of the section element holding the options.</param>
		/// <param name="settingElementName">The XML element name to use when reading each section option.</param>
		/// <param name="keyAttributeName">The XML attribute name to use when reading the key of each section option.</param>
		/// <param name="valueAttributeName">The XML attribute name to use when reading the value of each section option.</param>
		/// <remarks>
		/// After an instance of this class has been constructed using this constructor, the values of each of the specified element names cannot be changed.
		/// </remarks>
		protected DictionaryOptionsSection(OptionsManager manager, string sectionName, string settingElementName, string keyAttributeName, string valueAttributeName)
			: base(manager, sectionName)
		{
			// The three names are fixed for the life of the instance and are spliced into XPath
			// queries and element creation, so an empty name would produce an invalid query or
			// element.
			ArgumentCheck.IsNotNullOrEmpty(settingElementName, "settingElementName");
			ArgumentCheck.IsNotNullOrEmpty(keyAttributeName, "keyAttributeName");
			ArgumentCheck.IsNotNullOrEmpty(valueAttributeName, "valueAttributeName");

			// These names are shared by lookup, enumeration and creation, so a setting written by
			// this section is always found again by the same names.
			this.settingElementName = settingElementName;
			this.keyAttributeName = keyAttributeName;
			this.valueAttributeName = valueAttributeName;
		}

		#region Public Methods

		/// <summary>
		/// Gets the Boolean value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The default value to assume if the setting cannot be found.</param>
		/// <returns>The Boolean value for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting is not listed in the options section, <paramref name="defaultValue"/> will be returned.
		/// </remarks>
		protected bool GetBooleanValue(string settingName, bool defaultValue)
		{
			// A missing setting yields null here, which the parse helper turns into the supplied
			// default.
			string settingValue = GetValue(settingName);
			return ParseBoolean(settingValue, defaultValue);
		}

		/// <summary>
		/// Gets the 32-bit signed integer value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The default value to assume if the setting cannot be found.</param>
		/// <returns>The 32-bit signed integer value for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting is not listed in the options section, <paramref name="defaultValue"/> will be returned.
		/// </remarks>
		protected int GetInt32Value(string settingName, int defaultValue)
		{
			// A missing setting yields null, which the parse helper maps to the default value.
			string settingValue = GetValue(settingName);
			return ParseInt32(settingValue, defaultValue);
		}

		/// <summary>
		/// Gets the 64-bit signed integer value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The default value to assume if the setting cannot be found.</param>
		/// <returns>The 64-bit signed integer value for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting is not listed in the options section, <paramref name="defaultValue"/> will be returned.
		/// </remarks>
		protected long GetInt64Value(string settingName, long defaultValue)
		{
			// A missing setting yields null, which the parse helper maps to the default value.
			string settingValue = GetValue(settingName);
			return ParseInt64(settingValue, defaultValue);
		}		

		/// <summary>
		/// Gets the 32-bit floating-point number value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The default value to assume if the setting cannot be found.</param>
		/// <returns>The 32-bit floating-point number value for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting is not listed in the options section, <paramref name="defaultValue"/> will be returned.
		/// </remarks>
		protected float GetSingleValue(string settingName, float defaultValue)
		{
			// A missing setting yields null, which the parse helper maps to the default value.
			string settingValue = GetValue(settingName);
			return ParseSingle(settingValue, defaultValue);
		}

		/// <summary>
		/// Gets the 64-bit floating-point number value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The default value to assume if the setting cannot be found.</param>
		/// <returns>The 64-bit floating-point number value for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting is not listed in the options section, <paramref name="defaultValue"/> will be returned.
		/// </remarks>
		protected double GetDoubleValue(string settingName, double defaultValue)
		{
			// A missing setting yields null, which the parse helper maps to the default value.
			string settingValue = GetValue(settingName);
			return ParseDouble(settingValue, defaultValue);
		}

		/// <summary>
		/// Gets the <see cref="DateTime"/> value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The default value to assume if the setting cannot be found.</param>
		/// <returns>The <see cref="DateTime"/> value for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting is not listed in the options section, <paramref name="defaultValue"/> will be returned.
		/// </remarks>
		protected DateTime GetDateTimeValue(string settingName, DateTime defaultValue)
		{
			// A missing setting yields null, which the parse helper maps to the default value.
			string settingValue = GetValue(settingName);
			return ParseDateTime(settingValue, defaultValue);
		}

		/// <summary>
		/// Gets the <see cref="TimeSpan"/> value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The default value to assume if the setting cannot be found.</param>
		/// <returns>The <see cref="TimeSpan"/> value for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting is not listed in the options section, <paramref name="defaultValue"/> will be returned.
		/// </remarks>
		protected TimeSpan GetTimeSpanValue(string settingName, TimeSpan defaultValue)
		{
			// A missing setting yields null, which the parse helper maps to the default value.
			string settingValue = GetValue(settingName);
			return ParseTimeSpan(settingValue, defaultValue);
		}

		/// <summary>
		/// Gets the value of a specified setting in this <see cref="DictionaryOptionsSection"/> instance.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		/// <param name="defaultValue">The value to return if the setting cannot be found.</param>
		protected string GetValue(string settingName, string defaultValue)
		{
			string settingValue = GetValue(settingName);
			// Only a missing element falls back to the default; an element present with an empty
			// value attribute returns the empty string.
			if (settingValue != null)
				return settingValue;
			else
				return defaultValue;
		}

		/// <summary>
		/// Gets the value of a specified setting in this <see cref="DictionaryOptionsSection"/> instance.
		/// </summary>
		/// <param name="settingName">The name of the setting to get.</param>
		protected string GetValue(string settingName)
		{
			// The setting name goes straight into the XPath predicate between single quotes, so a
			// name containing a quote changes the query.
			ArgumentCheck.IsNotNullOrEmpty(settingName, "settingName");

			// Only the first element whose key attribute matches is used, so with duplicate keys
			// the later ones are ignored.
			XmlElement settingElement = (XmlElement)this.SectionElement.SelectSingleNode(settingElementName + "[@" + keyAttributeName + "='" + settingName + "']");
			// GetAttribute returns an empty string for a missing value attribute, so null here
			// means only that no matching element exists.
			if (settingElement != null)
				return settingElement.GetAttribute(valueAttributeName);
			else
				return null;
		}

		/// <summary>
		/// Gets a collection of all of the settings (and their values) contained in this <see cref="DictionaryOptionsSection"/> instance.
		/// </summary>
		public StringDictionary GetAllSettings()
		{
			// StringDictionary keys are case-insensitive and Add throws on a duplicate key, so two
			// elements with keys differing only in case make this method throw.
			StringDictionary settings = new StringDictionary();

			XmlNodeList nodes = this.SectionElement.ChildNodes;
			if (nodes != null)
			{
				for (int index = 0; index < nodes.Count; index++)
				{
					// Comments and text nodes are skipped, but every child element is taken as a
					// setting whatever its name.
					XmlElement element = nodes[index] as XmlElement;
					if (element != null)
					{
						// An element without the key attribute yields an empty key, which
						// StringDictionary accepts.
						string key = element.GetAttribute(keyAttributeName);
						string value = element.GetAttribute(valueAttributeName);
						settings.Add(key, value);
					}
				}
			}

			return settings;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Sets the Boolean value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new, Boolean value to set the setting to.</param>
		protected void SetValue(string settingName, bool newValue)
		{
			// Invariant culture keeps the stored text independent of the machine locale so it can
			// be read back anywhere.
			this.SetValue(settingName, newValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets the 32-bit signed integer value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new, 32-bit signed integer value to set the setting to.</param>
		protected void SetValue(string settingName, int newValue)
		{
			this.SetValue(settingName, newValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets the 64-bit signed integer value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new, 64-bit signed integer value to set the setting to.</param>
		protected void SetValue(string settingName, long newValue)
		{
			this.SetValue(settingName, newValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets the 32-bit floating-point number value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new, 32-bit floating-point number value to set the setting to.</param>
		protected void SetValue(string settingName, float newValue)
		{
			this.SetValue(settingName, newValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets the 64-bit floating-point number value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new, 64-bit floating-point number value to set the setting to.</param>
		protected void SetValue(string settingName, double newValue)
		{
			this.SetValue(settingName, newValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets the <see cref="DateTime"/> value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new <see cref="DateTime"/> value to set the setting to.</param>
		/// <remarks>
		/// The new setting value is written out using the invariant culture.
		/// </remarks>
		protected void SetValue(string settingName, DateTime newValue)
		{
			// Invariant culture keeps the stored date text readable by the parse helper regardless
			// of the machine locale.
			this.SetValue(settingName, newValue.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets the <see cref="TimeSpan"/> value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new <see cref="TimeSpan"/> value to set the setting to.</param>
		/// <remarks>
		/// The new setting value is written out using <see cref="TimeSpan.ToString()">TimeSpan.ToString()</see>.
		/// </remarks>
		protected void SetValue(string settingName, TimeSpan newValue)
		{
			// TimeSpan.ToString is culture-independent in its default constant format.
			this.SetValue(settingName, newValue.ToString());
		}

		/// <summary>
		/// Sets the value of a specific setting.
		/// </summary>
		/// <param name="settingName">The name of the setting to set the value of.</param>
		/// <param name="newValue">The new value to set the setting to.</param>
		protected void SetValue(string settingName, string newValue)
		{
			// The name is embedded in an XPath predicate by getSettingElement, so it must not be
			// empty.
			ArgumentCheck.IsNotNullOrEmpty(settingName, "settingName");

			// Reloading first picks up changes made to the file by others, so saving does not
			// overwrite them with a stale copy.
			Manager.LoadSettings();

			// Both lookups run against the freshly loaded document, because LoadSettings replaced
			// the document object that SectionElement must come from.
			XmlElement currentSettingElement = this.getSettingElement(settingName);
			XmlElement newSettingElement = this.createNewSettingElement(settingName, newValue);
			// Null newValue gives no new element, which removes an existing setting; setting null
			// on an absent setting changes nothing.
			if (currentSettingElement != null)
			{
				if (newSettingElement != null)
					this.SectionElement.ReplaceChild(newSettingElement, currentSettingElement);
				else
					this.SectionElement.RemoveChild(currentSettingElement);
			}
			else if (newSettingElement != null)
			{
				this.SectionElement.AppendChild(newSettingElement);
			}

			// Every call writes the whole file, so setting several values costs one load and one
			// save each.
			Manager.SaveSettings();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets the <see cref="XmlElement"/> for a specific setting in the <see cref="OptionsSection.SectionElement"/>.
		/// </summary>
		/// <param name="settingName">The name of the setting whose <see cref="XmlElement"/> is wanted.</param>
		/// <returns>The <see cref="XmlElement"/> for the setting identified by <paramref name="settingName"/>.</returns>
		/// <remarks>
		/// If the specified setting does not exist within the <see cref="OptionsSection.SectionElement"/>, <see langword="null"/> will be returned.
		/// </remarks>
		private XmlElement getSettingElement(string settingName)
		{
			// Uses the same XPath form as GetValue so reads and writes find the same element.
			return this.SectionElement.SelectSingleNode(settingElementName + "[@" + keyAttributeName + "='" + settingName + "']") as XmlElement;
		}

		/// <summary>
		/// Creates a new <see cref="XmlElement"/> for a specific setting in the <see cref="OptionsSection.SectionElement"/>.
		/// </summary>
		/// <param name="settingName">The name to be applied to the new setting element.</param>
		/// <param name="newValue">The value to apply to the new setting element.</param>
		/// <returns>A new <see cref="XmlElement"/> for the specified setting.</returns>
		/// <remarks>
		/// If <paramref name="newValue"/> is <see langword="null"/>, <see langword="null"/> will be returned.
		/// </remarks>
		private XmlElement createNewSettingElement(string settingName, string newValue)
		{
			// A null value means the setting is to be removed rather than written.
			if (newValue != null)
			{
				// The element is created by the section's own document so it can be inserted into
				// that section.
				XmlElement newElement = this.SectionElement.OwnerDocument.CreateElement(settingElementName);
				newElement.SetAttribute(keyAttributeName, settingName);
				newElement.SetAttribute(valueAttributeName, newValue);
				return newElement;
			}
			else
				return null;
		}

		#endregion
	}
}
