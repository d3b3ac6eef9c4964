namespace Torleren.Common
{
    using System;
    using System.Configuration;
    using System.Xml;
    using System.Collections.Specialized;

    /// <summary>
    /// Processes section handlers.
    /// </summary>
    public sealed class ValueListSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// Encapsulating name of the add element
        /// </summary>
        private const string addElementName = "add";

        /// <summary>
        /// The encapsulating name of the remove element
        /// </summary>
        private const string removeElementName = "remove";
        
        /// <summary>
        /// The encapsulating name of the clear element
        /// </summary>
        private const string clearElementName = "clear";
        
        /// <summary>
        /// The encapsulating name of the attribute that holds the value
        /// </summary>
        private const string valueAttributeName = "value";

        /// <summary>
        /// Creates the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="configContext">The config context.</param>
        /// <param name="section">The section.</param>
        /// <returns>A collection of strings.</returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            StringCollection strings = new StringCollection();
            StringCollection iniValues = parent as StringCollection;

            // parent holds the inherited list from a higher config level. Copying it first lets
            // this section's add, remove and clear act on top of it.
            if (parent != null)
            {
                foreach (string s in iniValues)
                {
                    strings.Add(s);
                }
            }

            // The section element itself may have no attributes at all.
            checkForUnrecognizedAttributes(section, section);

            foreach (XmlNode node in section.ChildNodes)
            {
                if (!isIgnorableAlsoCheckForNonElement(section, node))
                {
                    if (node.Name == addElementName)
                    {
                        // The value attribute is removed before the check that follows, so only
                        // extra attributes trigger the unrecognized-attribute error.
                        string value = removeRequiredAttribute(section, node, valueAttributeName);
                        checkForUnrecognizedAttributes(section, node);
                        // Duplicates are kept: adding the same value twice stores it twice.
                        strings.Add(value);
                    }
                    else if (node.Name == removeElementName)
                    {
                        string value = removeRequiredAttribute(section, node, valueAttributeName);
                        checkForUnrecognizedAttributes(section, node);
                        // Only the first matching occurrence is removed. A value that is not
                        // present is ignored.
                        strings.Remove(value);
                    }
                    else if (node.Name == clearElementName)
                    {
                        checkForUnrecognizedAttributes(section, node);
                        // Clear also drops the inherited parent values, so later add elements
                        // start from an empty list.
                        strings.Clear();
                    }
                    else
                    {
                        throw new ConfigurationErrorsException(String.Format(
                            "An unrecognized element was found.  Section name: '{0}'.  Unrecognized element name: '{1}'.",
                            section.Name, node.Name), node);
                    }
                }
            }

            return strings;
        }

        /// <summary>
        /// Checks for unrecognized attributes.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="node">The node.</param>
        private static void checkForUnrecognizedAttributes(XmlNode section, XmlNode node)
        {
            if (node.Attributes.Count != 0)
            {
                throw new ConfigurationErrorsException(String.Format(
                    "An unrecognized attribute was found.  Section name: '{0}'.  Unrecognized attribute name: '{1}'.",
                    section.Name, node.Attributes[0].Name), node);
            }
        }

        /// <summary>
        /// Determines whether ignorable also check for non element.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="node">The node.</param>
        /// <returns><c>true</c> if a comment or whitespace, otherwise <c>false</c></returns>
        private static bool isIgnorableAlsoCheckForNonElement(XmlNode section, XmlNode node)
        {
            // Comments and whitespace are skipped. Any other non-element node, such as text or
            // CDATA, is a configuration error.
            if (node.NodeType == XmlNodeType.Comment || node.NodeType == XmlNodeType.Whitespace)
            {
                return true;
            }

            if (node.NodeType != XmlNodeType.Element)
            {
                throw new ConfigurationErrorsException(String.Format(
                    "An unrecognized node was found.  Section name: '{0}'.", section.Name), node);
            }

            return false;
        }

        /// <summary>
        /// Removes the required attribute.
        /// </summary>
        /// <param name="section">The section.</param>
        /// <param name="node">The node.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>The required value.</returns>
        private static string removeRequiredAttribute(XmlNode section, XmlNode node, string attributeName)
        {
            XmlNode attribute = node.Attributes.RemoveNamedItem(attributeName);

            if (attribute == null)
            {
                throw new ConfigurationErrorsException(String.Format(
                    "A required attribute is missing.  Section name: '{0}'.  Attribute name: '{1}'.", section.Name,
                    attributeName), node);
            }

            // Present but empty values are rejected, as well as missing ones.
            if (attribute.Value.Length == 0)
            {
                throw new ConfigurationErrorsException(String.Format(
                    "An attribute is empty.  Section name: '{0}'.  Attribute name: '{1}'.", section.Name,
                    attributeName), node);
            }

            return attribute.Value;
        }
    }
}
