/*
 * Updates the Knowledge standard fields in configuration XML. PerformUpgrade looks for the
 * Standard Fields folder under System Configuration and then Knowledge; if it is absent it records
 * an error and changes nothing. Otherwise it first registers the ShowInPreviewPane property
 * descriptor for KnowledgeFieldDefinition with a default of "True", but only if it is missing. It
 * then sets IsMandatory, ShowInDetails and ShowInGrid to False on Priority and Topic, and also
 * sets ShowInPreviewPane to False on Memo and Sketch. Each helper catches its own exceptions and
 * records them as upgrade messages, so a failure on one field does not stop the others.
 */
using System.Xml;
using Torleren.Vellelia.Server.UpgradeServices;
using Torleren.Common.UpgradeServices;

namespace Torleren.Vellelia.Knowledge.Server.Upgrades
{
    public class V5_0_5243_StandardFieldUpdates : ReferenceUpgrade
    {
        private const string referenceName = "Torleren.Vellelia.General.Server";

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
            get { return new System.Version(5, 0, 5243, 0); }
        }

        /// <summary>
        /// Gets the version to upgrade to.
        /// </summary>
        /// <value>The version to upgrade to</value>
        public override System.Version FrameworkVersion
        {
            get { return new System.Version(5, 0, 4324, 0); }
        }

        /// <summary>
        /// Performs the upgrade
        /// </summary>
        /// <param name="xmlUpgrader">XML Upgrader</param>
        /// <param name="upgradeMessages">An extended list of errors encountered during the upgrade.</param>
        public override void PerformUpgrade(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
        {
            XmlDocument doc = xmlUpgrader.XmlDocument;
            // Requires the three nested Item names in exactly this parent-to-child order; "//"
            // lets the System Configuration item sit at any depth.
            XmlNode standardFields = doc.SelectSingleNode("//Item[@name='System Configuration']/Item[@name='Knowledge']/Item[@name='Standard Fields']");

            if (standardFields != null)
            {
                // Runs before the per-field steps, which write ShowInPreviewPane values on Memo
                // and Sketch.
                addShowInPreviewPaneTypeReference(xmlUpgrader, upgradeMessages);
                upgradeField("Priority", standardFields, xmlUpgrader, upgradeMessages);
                upgradeField("Topic", standardFields, xmlUpgrader, upgradeMessages);
                upgradeKnowledgeField("Memo", standardFields, xmlUpgrader, upgradeMessages);
                upgradeKnowledgeField("Sketch", standardFields, xmlUpgrader, upgradeMessages);
            }
            else
                upgradeMessages.Add(UpgradeMessageLevel.Error, "The Knowledge System Configuration item was not found.");
        }

        private static void addShowInPreviewPaneTypeReference(XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
        {
            try
            {
                XmlNode typeNode = xmlUpgrader.GetPropertyDescriptorNode("Torleren.Vellelia.Knowledge.Server",
                    "Torleren.Vellelia.Knowledge.Server.KnowledgeFieldDefinition", "ShowInPreviewPane");

                // Adding only when the lookup returns null keeps the step repeatable: an existing
                // descriptor, including its default, is left untouched.
                if (typeNode == null)
                    xmlUpgrader.AddProperty("Torleren.Vellelia.Knowledge.Server",
                        "Torleren.Vellelia.Knowledge.Server.KnowledgeFieldDefinition", "ShowInPreviewPane",
                        "Torleren.Vellelia.Knowledge.Server", "System.Boolean, mscorlib", "Config", false, "True");
            }
            catch (System.Exception ex)
            {
                // The exception is recorded and the remaining field updates still run.
                upgradeMessages.Add(ex, "Upgrade of the ShowInPreviewPane Property Failed.");
            }
        }

        private static void upgradeField(string name, XmlNode standardFieldsFolder, XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
        {
                try
                {
                    // memoNode holds whichever field is named by the argument, such as Priority or
                    // Topic, not only Memo.
                    XmlNode memoNode = standardFieldsFolder.SelectSingleNode(string.Format("Item[@name='{0}']", name));
                    XmlNode mandatoryNode = xmlUpgrader.GetPropertyNode(memoNode, "IsMandatory");
                    // All three properties follow one pattern: insert a False value when no
                    // property node exists, otherwise overwrite its text, so each ends as "False"
                    // either way.
                    if (mandatoryNode == null)
                        xmlUpgrader.InsertPropertyValue(memoNode, "IsMandatory", false, bool.FalseString);
                    else
                        mandatoryNode.InnerText = bool.FalseString;
                    XmlNode showInDetailsNode = xmlUpgrader.GetPropertyNode(memoNode, "ShowInDetails");
                    if (showInDetailsNode == null)
                        xmlUpgrader.InsertPropertyValue(memoNode, "ShowInDetails", false, bool.FalseString);
                    else
                        showInDetailsNode.InnerText = bool.FalseString;
                    XmlNode showInGridNode = xmlUpgrader.GetPropertyNode(memoNode, "ShowInGrid");
                    if (showInGridNode == null)
                        xmlUpgrader.InsertPropertyValue(memoNode, "ShowInGrid", false, bool.FalseString);
                    else
                        showInGridNode.InnerText = bool.FalseString;
                }
                catch (System.Exception ex)
                {
                    // An exception at any step abandons the remaining steps for this field only,
                    // and the message carries the field name.
                    upgradeMessages.Add(ex, "Upgrade of Field '{0}' failed.", name);
                }
        }

        private static void upgradeKnowledgeField(string name, XmlNode standardFieldsFolder, XmlUpgrader xmlUpgrader, UpgradeMessageCollection upgradeMessages)
        {
                try
                {
                    // upgradeField catches its own exceptions, so a failure there is logged and
                    // control still reaches the ShowInPreviewPane step below; this method's catch
                    // covers only the later lookup and write, and a failure there logs a second
                    // message with the same text.
                    upgradeField(name, standardFieldsFolder, xmlUpgrader, upgradeMessages);

                    // The field node is selected again here because upgradeField does not return
                    // it.
                    XmlNode memoNode = standardFieldsFolder.SelectSingleNode(string.Format("Item[@name='{0}']", name));
                    XmlNode showInPaneNode = xmlUpgrader.GetPropertyNode(memoNode, "ShowInPreviewPane");
                    // Same insert-or-overwrite pattern, leaving ShowInPreviewPane as "False" on
                    // Memo and Sketch.
                    if (showInPaneNode == null)
                        xmlUpgrader.InsertPropertyValue(memoNode, "ShowInPreviewPane", false, bool.FalseString);
                    else
                        showInPaneNode.InnerText = bool.FalseString;
                }
                catch (System.Exception ex)
                {
                    upgradeMessages.Add(ex, "Upgrade of Field '{0}' failed.", name);
                }
        }
    }
}
