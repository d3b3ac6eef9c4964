namespace Torleren.Common
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Xml;

    #endregion

    /// <summary>
    /// Defines the base class for all OptionsSection objects that manage an ordered list of string values.
    /// </summary>
    /// <seealso cref="OptionsSection"/>
    public abstract class ListOptionsSection : OptionsSection
    {
        /// <summary>
        /// Defaults to "setting" and "value" when the two-argument constructor is used, so each
        /// stored item looks like &lt;setting value="..."/&gt;.
        /// </summary>
        private readonly string settingElementName;
        private readonly string valueAttributeName;

        /// <summary>
        /// Initializes a new instance of the <b>ListOptionsSection</b> class.
        /// </summary>
        /// <param name="manager">The manager that manages this settings section.</param>
        /// <param name="sectionName">The name of this settings section.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <b>manager</b> is <b>null</b>, 
        /// or when <b>sectionName</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentEmptyStringException">
        /// Thrown when <b>sectionName</b> is empty.
        /// </exception>
        protected ListOptionsSection (OptionsManager manager, string sectionName)
            : this (manager, sectionName, "setting", "value")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <b>ListOptionsSection</b> class.
        /// </summary>
        /// <param name="manager">The manager that manages this settings section.</param>
        /// <param name="sectionName">The name of this settings section.</param>
        /// <param name="settingElementName">The name of the XML element describing an individual setting.</param>
        /// <param name="valueAttributeName">The name of the XML attribute describing an individual value.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <b>manager</b> is <b>null</b>, 
        /// or when <b>sectionName</b> is <b>null</b>,
        /// or when <b>settingElementName</b> is <b>null</b>,
        /// or when <b>valueAttributeName</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentEmptyStringException">
        /// Thrown when <b>sectionName</b> is empty,
        /// or when <b>settingElementName</b> is empty,
        /// or when <b>valueAttributeName</b> is empty.
        /// </exception>
        protected ListOptionsSection (OptionsManager manager, string sectionName, string settingElementName, string valueAttributeName)
            : base (manager, sectionName)
        {
            if (settingElementName == null)
            {
                throw new ArgumentNullException ("settingElementName");
            }
            if (settingElementName.Length == 0)
            {
                throw new ArgumentEmptyStringException ("settingElementName");
            }
            if (valueAttributeName == null)
            {
                throw new ArgumentNullException ("valueAttributeName");
            }
            if (valueAttributeName.Length == 0)
            {
                throw new ArgumentEmptyStringException ("valueAttributeName");
            }

            this.settingElementName = settingElementName;
            this.valueAttributeName = valueAttributeName;
        }

        /// <summary>
        /// Method to get all the values in the options section as a string array.
        /// </summary>
        /// <returns>A string array of all the values.</returns>
        protected string[] GetValues ()
        {
            // Order follows document order, which is insertion order since AddValue always
            // appends.
            List<string> values = new List<string> ();

            // Reads the section as currently held without reloading, and assumes the section
            // element exists.
            foreach (XmlNode node in this.SectionElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.Name == this.settingElementName)
                {
                    string value = element.GetAttribute (this.valueAttributeName);
                    // GetAttribute returns an empty string rather than null when the attribute is
                    // missing, so such elements appear as empty entries.
                    if (value != null)
                    {
                        values.Add (value);
                    }
                }
            }

            return values.ToArray ();
        }


        /// <summary>
        /// Method to add a value to the Options file.
        /// </summary>
        /// <param name="newValue">The item to add.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <b>newValue</b> is null.
        /// </exception>
        protected void AddValue (string newValue)
        {
            if (newValue == null)
            {
                throw new ArgumentNullException ("newValue");
            }

            // Reload before changing so edits made elsewhere since the last load are kept rather
            // than overwritten by the save.
            this.Manager.LoadSettings ();

            XmlElement element = this.SectionElement.OwnerDocument.CreateElement (this.settingElementName);

            element.SetAttribute (this.valueAttributeName, newValue);

            // Duplicates are allowed; adding an existing value appends a second entry.
            this.SectionElement.AppendChild (element);

            this.Manager.SaveSettings ();
        }

        /// <summary>
        /// Method to remove a value from the Options file.
        /// </summary>
        /// <param name="existingValue">The value to remove.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <b>existingValue</b> is null.
        /// </exception>
        protected void RemoveValue (string existingValue)
        {
            if (existingValue == null)
            {
                throw new ArgumentNullException ("existingValue");
            }

            this.Manager.LoadSettings ();

            foreach (XmlNode node in this.SectionElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.Name == this.settingElementName)
                {
                    string value = element.GetAttribute (this.valueAttributeName);
                    // Only the first matching entry is removed; stopping immediately also avoids
                    // changing the child list while it is still being enumerated.
                    if (value == existingValue)
                    {
                        this.SectionElement.RemoveChild (element);
                        break;
                    }
                }
            }

            // Saved even when no entry matched.
            this.Manager.SaveSettings ();
        }

        /// <summary>
        /// Method to clear all the values from the Options file.
        /// </summary>
        protected void ClearValues ()
        {
            this.Manager.LoadSettings ();

            // Removes every child, including elements that are not settings, leaving the section
            // element itself in place.
            this.SectionElement.InnerXml = "";

            this.Manager.SaveSettings ();
        }
    }
}
