/*
 * Upgrades a project XML document for the Knowledge server reference by adjusting the AllowEdit
 * property of IsConfirmed field items. PerformUpgrade first sets AllowEdit to False on the
 * IsConfirmed item in the Knowledge configuration's Standard Fields folder, creating the Property
 * element when it is absent. It then removes AllowEdit from the IsConfirmed and
 * IsConfirmed.Overrriden items in the Fields folder of each Knowledge reporting point. Both steps
 * edit the document held by xmlUpgrader in place, and each returns quietly when a node it expects
 * is missing.
 */
using System;
using System.Xml;
using Torleren.Vellelia.Server.UpgradeServices;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
    public class V4_2_4555_AllowEditChanged : ReferenceUpgrade
    {
        #region Constants

        private const string referenceName = "Torleren.Vellelia.Knowledge.Server";
        private const string systemConfigurationXPath = "Item[@reference='Torleren.Vellelia.General.Server' and @type='Torleren.Vellelia.General.Server.SystemConfiguration']";
        private const string KnowledgeConfigXPath = "Item[@reference='Torleren.Vellelia.Knowledge.Server' and @type='Torleren.Vellelia.Knowledge.Server.KnowledgeConfiguration']";
        private const string KnowledgeReportingPointXPath = "Item[@reference='Torleren.Vellelia.Knowledge.Server' and @type='Torleren.Vellelia.Knowledge.Server.KnowledgeReportingPoint']";
        private const string KnowledgeReportingPointFieldsXPath = "Item[@name='Fields' and @reference='Torleren.Vellelia.Knowledge.Server' and @type='Torleren.Vellelia.Knowledge.Server.KnowledgeFieldsFolder']";
        private const string standardFieldsXPath = "Item[@name='Standard Fields' and @reference='Torleren.Vellelia.General.Server' and @type='Torleren.Vellelia.General.Server.FieldsFolder']";
        private const string isConfirmedTypeXPath = "Item[@name='IsConfirmed']";
        /// <summary>
        /// Matched literally against the item name attribute, so this spelling must equal the
        /// stored name or nothing is found.
        /// </summary>
        private const string isConfirmedOverriddenTypeXPath = "Item[@name='IsConfirmed.Overrriden']";
        /// <summary>
        /// Selects an existing AllowEdit element. The next constant supplies the name attribute
        /// when a new element has to be created.
        /// </summary>
        private const string allowEditTypeXPath = "Property[@name='AllowEdit']";
        private const string allowEditPropertName = "AllowEdit";
        #endregion

        #region ReferenceUpgrade Members

        public override string ReferenceNameBeforeUpgrade
        {
            get { return referenceName; }
        }

        public override Version FrameworkVersion
        {
            get { return new Version(4, 2, 3638, 0); }
        }

        public override Version ReferenceVersion
        {
            get { return new Version(4, 2, 4555, 0); }
        }
        
        public override void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
        {
            XmlDocument document = xmlUpgrader.XmlDocument;
            upgradeKnowledgeStandardFields(document);
            upgradeKnowledgeReportingPoints(document);
        }
        #endregion
        private static void upgradeKnowledgeReportingPoints(XmlDocument document)
        {
            if (document == null || document.DocumentElement == null)
            {
                return;
            }
            // The leading "//" searches every descendant, so reporting points are found at any
            // nesting depth.
            XmlNodeList knownledgeReportingPointsNodes = document.DocumentElement.SelectNodes(string.Format("//{0}", KnowledgeReportingPointXPath));
            if (knownledgeReportingPointsNodes == null)
            {
                return;
            }
            foreach (XmlNode konwledgeReportingpointNode in knownledgeReportingPointsNodes)
            {
                // Only a direct child named 'Fields' of the Knowledge fields folder type is
                // considered.
                XmlNode fieldsNode = konwledgeReportingpointNode.SelectSingleNode(KnowledgeReportingPointFieldsXPath);
                if (fieldsNode != null)
                {
                    // Each call removes AllowEdit only from the first matching child item of this
                    // fields folder.
                    removeNodeProperty(fieldsNode, isConfirmedTypeXPath, allowEditTypeXPath);
                    removeNodeProperty(fieldsNode, isConfirmedOverriddenTypeXPath, allowEditTypeXPath);
                }
            }
        }
        private static void upgradeKnowledgeStandardFields(XmlDocument document)
        {
            if (document == null || document.DocumentElement == null)
            {
                return;
            }
            XmlNode standardKnowledgeFieldsNode = document.DocumentElement.SelectSingleNode(string.Format("/*/{0}/{1}/{2}", systemConfigurationXPath, KnowledgeConfigXPath, standardFieldsXPath));
            if (standardKnowledgeFieldsNode == null)
            {
                return;
            }
            // SelectSingleNode yields null when IsConfirmed is missing, and setNodeProperty then
            // does nothing.
            setNodeProperty(standardKnowledgeFieldsNode.SelectSingleNode(isConfirmedTypeXPath), allowEditTypeXPath, allowEditPropertName, bool.FalseString);
        }
        
        private static void setNodeProperty(XmlNode node, string propertyTypeXPath, string propertyName, string value)
        {
            if (node == null)
            {
                return;
            }
            XmlNode newPropertyNode = node.SelectSingleNode(propertyTypeXPath);
            // If no AllowEdit Property exists yet, one is built as <Property name="AllowEdit"> and
            // appended.
            if (newPropertyNode == null)
            {
                newPropertyNode = node.OwnerDocument.CreateElement("Property");
                newPropertyNode.Attributes.Append(node.OwnerDocument.CreateAttribute("name")).Value = propertyName; 
                node.AppendChild(newPropertyNode);
            }
            // InnerText replaces any existing content, so an old value such as True becomes False.
            newPropertyNode.InnerText = value;
        }

        private static void removeNodeProperty(XmlNode fieldsNode, string nodeToCheckXPath, string propertyTypeXPath)
        {
            XmlNode nodeToCheck = fieldsNode.SelectSingleNode(nodeToCheckXPath);
            if (nodeToCheck != null)
            {
                // Only the first AllowEdit Property child is removed; any duplicates stay.
                XmlNode AllowEditChild = nodeToCheck.SelectSingleNode(propertyTypeXPath);
                if (AllowEditChild != null)
                {
                    nodeToCheck.RemoveChild(AllowEditChild);
                }
            }
        }
    }
}
