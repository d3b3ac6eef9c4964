using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Server.UpgradeServices
{
	/// <summary>
	/// Edits a stored project XML document. Items are <c>Item</c> elements with <c>name</c>,
	/// <c>reference</c> and <c>type</c> attributes and <c>Property</c> children holding the values;
	/// the properties each type stores are described under <c>/*/Types/Type[@reference][@name]</c>
	/// by <c>PropertyDescriptor</c> elements.
	/// </summary>
	public class XmlUpgrader
	{
		readonly XmlDocument xmlDocument;

		/// <summary>
		/// Takes the project document to upgrade.
		/// </summary>
		public XmlUpgrader(XmlDocument xmlDocument)
		{
			this.xmlDocument = xmlDocument;
		}

		/// <summary>
		/// Gets the project document.
		/// </summary>
		public XmlDocument XmlDocument
		{
			get { return xmlDocument; }
		}

		/// <summary>
		/// Runs, in version order, each upgrade step of the assembly whose reference version is
		/// above the project's stored version of that reference, and stores the new version.
		/// </summary>
		public void PerformUpgrades(Assembly referenceAssembly, UpgradeMessageCollection upgradeMessages)
		{
			IEnumerable<ReferenceUpgrade> steps = referenceAssembly.GetTypes()
				.Where(t => typeof(ReferenceUpgrade).IsAssignableFrom(t) && !t.IsAbstract)
				.Select(t => (ReferenceUpgrade)Activator.CreateInstance(t))
				.OrderBy(s => s.ReferenceVersion);
			foreach (ReferenceUpgrade step in steps)
			{
				if (step.ReferenceVersion > GetReferenceVersion(step.ReferenceNameBeforeUpgrade))
				{
					step.PerformUpgrade(this, upgradeMessages);
					SetReferenceVersion(step.ReferenceNameBeforeUpgrade, step.ReferenceVersion);
				}
			}
		}

		/// <summary>
		/// Gets the stored version of a reference, or 0.0 when the project has none.
		/// </summary>
		public Version GetReferenceVersion(string reference)
		{
			XmlElement node = referenceNode(reference, false);
			return node == null ? new Version(0, 0) : new Version(node.GetAttribute("version"));
		}

		/// <summary>
		/// Stores the version of a reference.
		/// </summary>
		public void SetReferenceVersion(string reference, Version version)
		{
			referenceNode(reference, true).SetAttribute("version", version.ToString());
		}

		/// <summary>
		/// Removes a property from the type's descriptors and from every item of the type.
		/// </summary>
		public void RemoveProperty(string reference, string type, string propertyName)
		{
			XmlNode descriptor = GetPropertyDescriptorNode(reference, type, propertyName);
			if (descriptor != null)
			{
				descriptor.ParentNode.RemoveChild(descriptor);
			}
			foreach (XmlNode item in xmlDocument.SelectNodes(itemsXPath(reference, type)))
			{
				XmlNode property = GetPropertyNode(item, propertyName);
				if (property != null)
				{
					item.RemoveChild(property);
				}
			}
		}

		/// <summary>
		/// Adds a property descriptor to the type.
		/// </summary>
		public void AddProperty(string reference, string type, string propertyName, string propertyReference,
			string propertyType, string propertyKind, bool isCollection, string defaultValue)
		{
			XmlElement descriptor = xmlDocument.CreateElement("PropertyDescriptor");
			descriptor.SetAttribute("name", propertyName);
			descriptor.SetAttribute("reference", propertyReference);
			descriptor.SetAttribute("type", propertyType);
			descriptor.SetAttribute("kind", propertyKind);
			descriptor.SetAttribute("collection", XmlConvert.ToString(isCollection));
			descriptor.SetAttribute("default", defaultValue);
			typeNode(reference, type).AppendChild(descriptor);
		}

		/// <summary>
		/// Gets the descriptor of a property of the type, or null.
		/// </summary>
		public XmlNode GetPropertyDescriptorNode(string reference, string type, string propertyName)
		{
			return xmlDocument.SelectSingleNode(typeXPath(reference, type) + "/PropertyDescriptor[@name=" + literal(propertyName) + "]");
		}

		/// <summary>
		/// Gets the value node of an item's property, or null.
		/// </summary>
		public XmlNode GetPropertyNode(XmlNode itemNode, string propertyName)
		{
			return itemNode.SelectSingleNode("Property[@name=" + literal(propertyName) + "]");
		}

		/// <summary>
		/// Adds a value node for a property to an item.
		/// </summary>
		public XmlNode InsertPropertyValue(XmlNode itemNode, string propertyName, bool isNull, string value)
		{
			XmlElement property = itemNode.OwnerDocument.CreateElement("Property");
			property.SetAttribute("name", propertyName);
			if (isNull)
			{
				property.SetAttribute("null", XmlConvert.ToString(true));
			}
			else
			{
				property.InnerText = value;
			}
			return itemNode.AppendChild(property);
		}

		XmlElement referenceNode(string reference, bool create)
		{
			XmlElement node = (XmlElement)xmlDocument.DocumentElement.SelectSingleNode("References/Reference[@name=" + literal(reference) + "]");
			if (node == null && create)
			{
				node = xmlDocument.CreateElement("Reference");
				node.SetAttribute("name", reference);
				child(xmlDocument.DocumentElement, "References").AppendChild(node);
			}
			return node;
		}

		XmlNode typeNode(string reference, string type)
		{
			XmlNode node = xmlDocument.SelectSingleNode(typeXPath(reference, type));
			if (node == null)
			{
				XmlElement element = xmlDocument.CreateElement("Type");
				element.SetAttribute("reference", reference);
				element.SetAttribute("name", type);
				node = child(xmlDocument.DocumentElement, "Types").AppendChild(element);
			}
			return node;
		}

		XmlNode child(XmlNode parent, string name)
		{
			return parent.SelectSingleNode(name) ?? parent.AppendChild(xmlDocument.CreateElement(name));
		}

		static string typeXPath(string reference, string type)
		{
			return "/*/Types/Type[@reference=" + literal(reference) + " and @name=" + literal(type) + "]";
		}

		static string itemsXPath(string reference, string type)
		{
			return "//Item[@reference=" + literal(reference) + " and @type=" + literal(type) + "]";
		}

		static string literal(string value)
		{
			return "'" + value + "'";
		}
	}
}
