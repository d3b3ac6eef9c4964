/*
 * Rewrites configuration XML so that items named Memo or Sketch, still typed as the general
 * server's CaptureConditionFieldDefinition, point to KnowledgeFieldDefinition in the Knowledge
 * server reference instead. PerformUpgrade takes the upgrader's document and runs one helper for
 * Memo and then one for Sketch. Each helper selects every matching Item element at any depth and
 * overwrites its type and reference attributes. The overridden properties report the reference
 * name this upgrade applies to and the reference and framework versions it targets.
 */
using System.Xml;
using Torleren.Vellelia.Server.UpgradeServices;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
    public class V5_0_5122_MemoAndSketchFieldTypeChanged : ReferenceUpgrade
    {
        private const string referenceName = "Torleren.Vellelia.General.Server";
        /// <summary>
        /// Matching on name, old reference and old type together means an item already moved to the
        /// new type no longer matches, so running the upgrade again changes nothing.
        /// </summary>
        private const string memoTypeXPath = "Item[@name='Memo' and @reference='Torleren.Vellelia.General.Server' and @type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition']";
        private const string sketchTypeXPath = "Item[@name='Sketch' and @reference='Torleren.Vellelia.General.Server' and @type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition']";
        private const string newReferenceName = "Torleren.Vellelia.Knowledge.Server";
        private const string newTypeName = "Torleren.Vellelia.Knowledge.Server.KnowledgeFieldDefinition";

        /// <summary>
        /// Gets the reference name before upgrade.
        /// </summary>
        /// <value>The reference name before upgrade.</value>
        public override string ReferenceNameBeforeUpgrade
        {
            get { return referenceName; }
        }

        /// <summary>
        /// Gets the version to upgrade to.
        /// </summary>
        /// <value>The reference version to upgrade to.</value>
        public override System.Version ReferenceVersion
        {
            get { return new System.Version(5, 0, 5122, 0); }
        }

        /// <summary>
        /// Gets the version to upgrade to.
        /// </summary>
        /// <value>The version to upgrade to</value>
        public override System.Version FrameworkVersion
        {
            get { return new System.Version(5, 0, 4220, 0); }
        }

        /// <summary>
        /// Performs the upgrade
        /// </summary>
        /// <param name="xmlUpgrader">XML Upgrader</param>
        /// <param name="upgradeMessages">An extended list of errors encountered during the upgrade.</param>
        public override void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
        {
            XmlDocument doc = xmlUpgrader.XmlDocument;

            upgradeMemoTypeReference(doc);
            upgradeSketchTypeReference(doc);
        }

        private static void upgradeMemoTypeReference(XmlDocument xmlDocument)
        {
            // The "//" prefix searches the whole document at any depth, giving
            // "//Item[@name='Memo' and ...]"; the null check keeps the loop from running on a
            // missing result.
            XmlNodeList itemCols = xmlDocument.SelectNodes(string.Format("//{0}", memoTypeXPath));
            if (itemCols != null)
            {
                foreach (XmlNode node in itemCols)
                {
                    // The XPath predicates compare both attributes, so every matched node has a
                    // type and a reference attribute and these indexers find them.
                    node.Attributes["type"].Value = newTypeName;
                    node.Attributes["reference"].Value = newReferenceName;
                }
            }
        }

        /// <summary>
        /// Same steps as the Memo helper, driven by the Sketch XPath.
        /// </summary>
        private static void upgradeSketchTypeReference(XmlDocument xmlDocument)
        {
            XmlNodeList itemCols = xmlDocument.SelectNodes(string.Format("//{0}", sketchTypeXPath));
            if (itemCols != null)
            {
                foreach (XmlNode node in itemCols)
                {
                    node.Attributes["type"].Value = newTypeName;
                    node.Attributes["reference"].Value = newReferenceName;
                }
            }
        }
    }
}
