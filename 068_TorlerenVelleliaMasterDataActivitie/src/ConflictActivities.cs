/*
 * Finds the differences between two B2MML configurations and passes them to a master data web
 * service. ChangeComparsionActivity indexes both documents by element name and ID, walks the host
 * items and then the Vellelia items, and writes one Conflict element per difference under a root
 * that carries the scenario attributes. MasterDataWebServiceActivity sends a conflicts document's
 * root element to the service of ServerName and copies the eight counts in the reply into its own
 * properties. CompareAndNotifyActivity is a sequence with no code of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Xml;
using Torleren.Vellelia.MasterData.Common;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.MasterData.Activities
{
    /// <summary>
    /// Compares the host's B2MML configuration with Vellelia's (both after their style sheets) and lists the
    /// differences as conflicts of the scenario. Items are the elements with an ID child; those whose name
    /// ends in "Class" are class related, the others instance related. An item only in the host is an Add,
    /// only in Vellelia a Delete; with the same ID, another Description is a Rename and other content an Update.
    /// </summary>
    public class ChangeComparsionActivity : VelleliaActivity
    {
        /// <summary>
        /// These are the two inputs. Items throws if either one is null or has no root element.
        /// </summary>
        public static DependencyProperty VelleliaB2MMLConfigurationProperty = DependencyProperty.Register("VelleliaB2MMLConfiguration", typeof(XmlDocument), typeof(ChangeComparsionActivity));
        public static DependencyProperty HostB2MMLConfigurationProperty = DependencyProperty.Register("HostB2MMLConfiguration", typeof(XmlDocument), typeof(ChangeComparsionActivity));
        public static DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(Model), typeof(ChangeComparsionActivity));
        public static DependencyProperty ExternalIDProperty = DependencyProperty.Register("ExternalID", typeof(string), typeof(ChangeComparsionActivity));
        public static DependencyProperty ScenarioIDProperty = DependencyProperty.Register("ScenarioID", typeof(string), typeof(ChangeComparsionActivity));
        public static DependencyProperty ScenarioNameProperty = DependencyProperty.Register("ScenarioName", typeof(string), typeof(ChangeComparsionActivity));
        public static DependencyProperty ScenarioDescriptionProperty = DependencyProperty.Register("ScenarioDescription", typeof(string), typeof(ChangeComparsionActivity));
        /// <summary>
        /// This is the output, assigned once after both passes over the items.
        /// </summary>
        public static DependencyProperty ConfigurationConflictsProperty = DependencyProperty.Register("ConfigurationConflicts", typeof(XmlDocument), typeof(ChangeComparsionActivity));

        public XmlDocument VelleliaB2MMLConfiguration { get { return (XmlDocument)GetValue(VelleliaB2MMLConfigurationProperty); } set { SetValue(VelleliaB2MMLConfigurationProperty, value); } }
        public XmlDocument HostB2MMLConfiguration { get { return (XmlDocument)GetValue(HostB2MMLConfigurationProperty); } set { SetValue(HostB2MMLConfigurationProperty, value); } }
        public Model Model { get { return (Model)GetValue(ModelProperty); } set { SetValue(ModelProperty, value); } }
        public string ExternalID { get { return (string)GetValue(ExternalIDProperty); } set { SetValue(ExternalIDProperty, value); } }
        public string ScenarioID { get { return (string)GetValue(ScenarioIDProperty); } set { SetValue(ScenarioIDProperty, value); } }
        public string ScenarioName { get { return (string)GetValue(ScenarioNameProperty); } set { SetValue(ScenarioNameProperty, value); } }
        public string ScenarioDescription { get { return (string)GetValue(ScenarioDescriptionProperty); } set { SetValue(ScenarioDescriptionProperty, value); } }
        public XmlDocument ConfigurationConflicts { get { return (XmlDocument)GetValue(ConfigurationConflictsProperty); } set { SetValue(ConfigurationConflictsProperty, value); } }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Both documents are indexed before anything is written, so an empty input fails
            // before ConfigurationConflicts is touched.
            var host = Items(HostB2MMLConfiguration);
            var vellelia = Items(VelleliaB2MMLConfiguration);
            XmlDocument conflicts = new XmlDocument();
            XmlElement root = conflicts.CreateElement("ConfigurationConflicts");
            // The scenario, external ID and site are copied onto the root so the recorded
            // conflicts carry their context. Site is read only when a Model is bound.
            root.SetAttribute("ScenarioID", ScenarioID);
            root.SetAttribute("ScenarioName", ScenarioName);
            root.SetAttribute("ScenarioDescription", ScenarioDescription);
            root.SetAttribute("ExternalID", ExternalID);
            root.SetAttribute("Site", Model != null ? Model.SiteName : null);
            conflicts.AppendChild(root);
            // The checks run in order, so an item yields at most one conflict. A different
            // Description gives Rename even if other children differ too; an item equal in both
            // gives none. For example, host Equipment/E1 "Pump" against Vellelia Equipment/E1
            // "Pump A" gives one Rename that carries both descriptions.
            foreach (var item in host)
            {
                XmlElement other;
                if (!vellelia.TryGetValue(item.Key, out other)) Add(root, "Add", item.Value, null);
                else if (Text(item.Value, "Description") != Text(other, "Description")) Add(root, "Rename", item.Value, other);
                else if (Content(item.Value) != Content(other)) Add(root, "Update", item.Value, other);
            }
            // This pass only looks for Deletes, because items present in both documents were
            // handled in the first pass.
            foreach (var item in vellelia)
            {
                if (!host.ContainsKey(item.Key)) Add(root, "Delete", null, item.Value);
            }
            ConfigurationConflicts = conflicts;
            // The root has only Conflict children, so its child count is the number of conflicts
            // found.
            Log.Information("{0} configuration conflicts found.", root.ChildNodes.Count);
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>The items of a document by element name and ID; a document without items fails with XmlException.</summary>
        private static Dictionary<string, XmlElement> Items(XmlDocument document)
        {
            // An XmlException here stops the comparison when a configuration was never loaded.
            if (document == null || document.DocumentElement == null) throw new XmlException("A B2MML configuration to compare is empty.");
            var items = new Dictionary<string, XmlElement>();
            // All elements in the document are visited, including nested ones. The key is the
            // local name plus the trimmed ID, so <Equipment><ID> E1 </ID></Equipment> becomes
            // "Equipment/E1". The same ID under different element names stays separate. A repeated
            // key keeps the last element in document order.
            foreach (XmlElement element in document.GetElementsByTagName("*").OfType<XmlElement>())
            {
                string id = Text(element, "ID");
                if (id != null) items[element.LocalName + "/" + id] = element;
            }
            return items;
        }

        /// <summary>
        /// Returns the trimmed text of the first direct child element with that local name, or null
        /// if there is none. Items uses the null to skip elements that are not items, and Add turns
        /// it into an empty description.
        /// </summary>
        private static string Text(XmlElement element, string child)
        {
            XmlElement found = element.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == child);
            return found != null ? found.InnerText.Trim() : null;
        }

        /// <summary>
        /// Builds "name=inner XML" for each direct child except Description, sorted ordinally and
        /// joined with newlines. Children ID=E1, Location=L2 and Description=Pump give
        /// "ID=E1\nLocation=L2", so reordering the children is not a change. Attributes on the item
        /// itself are ignored, but a change inside a nested item changes its parent's content as
        /// well.
        /// </summary>
        private static string Content(XmlElement element)
        {
            return string.Join("\n", element.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName != "Description").Select(e => e.LocalName + "=" + e.InnerXml.Trim()).OrderBy(s => s, StringComparer.Ordinal));
        }

        private static void Add(XmlElement root, string type, XmlElement host, XmlElement vellelia)
        {
            // For a Delete the host element is null, so the Vellelia element names the item; in
            // every other case the host element does.
            XmlElement item = host ?? vellelia;
            XmlElement conflict = root.OwnerDocument.CreateElement("Conflict");
            // The suffix match is ordinal and case-sensitive: "EquipmentClass" is Class, while
            // "Equipment" and "equipmentclass" are Instance.
            conflict.SetAttribute("Relation", item.LocalName.EndsWith("Class", StringComparison.Ordinal) ? "Class" : "Instance");
            conflict.SetAttribute("Type", type);
            conflict.SetAttribute("Element", item.LocalName);
            // Items accepted only elements with an ID child, so this attribute always has a value.
            conflict.SetAttribute("ID", Text(item, "ID"));
            // An Add carries only HostDescription, a Delete only VelleliaDescription, and a Rename
            // or Update carries both. A missing Description is written as an empty string.
            if (host != null) conflict.SetAttribute("HostDescription", Text(host, "Description") ?? string.Empty);
            if (vellelia != null) conflict.SetAttribute("VelleliaDescription", Text(vellelia, "Description") ?? string.Empty);
            root.AppendChild(conflict);
        }
    }

    /// <summary>Records the conflicts with the master data web service of ServerName and takes the counts of the new ones.</summary>
    public class MasterDataWebServiceActivity : VelleliaActivity
    {
        /// <summary>
        /// The server whose master data web service records the conflicts.
        /// </summary>
        public static DependencyProperty ServerNameProperty = DependencyProperty.Register("ServerName", typeof(string), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty ConfigurationConflictsProperty = DependencyProperty.Register("ConfigurationConflicts", typeof(XmlDocument), typeof(MasterDataWebServiceActivity));
        /// <summary>
        /// The eight counts are named after the two Relation values and the four Type values that
        /// the comparison writes. They are set only from the service's reply.
        /// </summary>
        public static DependencyProperty ClassRelatedAddConflictCountProperty = DependencyProperty.Register("ClassRelatedAddConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty ClassRelatedRenameConflictCountProperty = DependencyProperty.Register("ClassRelatedRenameConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty ClassRelatedUpdateConflictCountProperty = DependencyProperty.Register("ClassRelatedUpdateConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty ClassRelatedDeleteConflictCountProperty = DependencyProperty.Register("ClassRelatedDeleteConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty InstanceRelatedAddConflictCountProperty = DependencyProperty.Register("InstanceRelatedAddConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty InstanceRelatedRenameConflictCountProperty = DependencyProperty.Register("InstanceRelatedRenameConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty InstanceRelatedUpdateConflictCountProperty = DependencyProperty.Register("InstanceRelatedUpdateConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));
        public static DependencyProperty InstanceRelatedDeleteConflictCountProperty = DependencyProperty.Register("InstanceRelatedDeleteConflictCount", typeof(int), typeof(MasterDataWebServiceActivity));

        public string ServerName { get { return (string)GetValue(ServerNameProperty); } set { SetValue(ServerNameProperty, value); } }
        public XmlDocument ConfigurationConflicts { get { return (XmlDocument)GetValue(ConfigurationConflictsProperty); } set { SetValue(ConfigurationConflictsProperty, value); } }
        public int ClassRelatedAddConflictCount { get { return (int)GetValue(ClassRelatedAddConflictCountProperty); } set { SetValue(ClassRelatedAddConflictCountProperty, value); } }
        public int ClassRelatedRenameConflictCount { get { return (int)GetValue(ClassRelatedRenameConflictCountProperty); } set { SetValue(ClassRelatedRenameConflictCountProperty, value); } }
        public int ClassRelatedUpdateConflictCount { get { return (int)GetValue(ClassRelatedUpdateConflictCountProperty); } set { SetValue(ClassRelatedUpdateConflictCountProperty, value); } }
        public int ClassRelatedDeleteConflictCount { get { return (int)GetValue(ClassRelatedDeleteConflictCountProperty); } set { SetValue(ClassRelatedDeleteConflictCountProperty, value); } }
        public int InstanceRelatedAddConflictCount { get { return (int)GetValue(InstanceRelatedAddConflictCountProperty); } set { SetValue(InstanceRelatedAddConflictCountProperty, value); } }
        public int InstanceRelatedRenameConflictCount { get { return (int)GetValue(InstanceRelatedRenameConflictCountProperty); } set { SetValue(InstanceRelatedRenameConflictCountProperty, value); } }
        public int InstanceRelatedUpdateConflictCount { get { return (int)GetValue(InstanceRelatedUpdateConflictCountProperty); } set { SetValue(InstanceRelatedUpdateConflictCountProperty, value); } }
        public int InstanceRelatedDeleteConflictCount { get { return (int)GetValue(InstanceRelatedDeleteConflictCountProperty); } set { SetValue(InstanceRelatedDeleteConflictCountProperty, value); } }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // The using block disposes the service after the call, even when RecordConflicts
            // throws.
            using (MasterDataWebService service = new MasterDataWebService(ServerName))
            {
                // This needs a conflicts document with a root element. If the call throws, none of
                // the counts below change, so they keep their earlier values.
                ConflictCounts counts = service.RecordConflicts(ConfigurationConflicts.DocumentElement);
                ClassRelatedAddConflictCount = counts.ClassRelatedAdd;
                ClassRelatedRenameConflictCount = counts.ClassRelatedRename;
                ClassRelatedUpdateConflictCount = counts.ClassRelatedUpdate;
                ClassRelatedDeleteConflictCount = counts.ClassRelatedDelete;
                InstanceRelatedAddConflictCount = counts.InstanceRelatedAdd;
                InstanceRelatedRenameConflictCount = counts.InstanceRelatedRename;
                InstanceRelatedUpdateConflictCount = counts.InstanceRelatedUpdate;
                InstanceRelatedDeleteConflictCount = counts.InstanceRelatedDelete;
            }
            return ActivityExecutionStatus.Closed;
        }
    }

    /// <summary>The comparison, the recording of its conflicts and the notification, in order.</summary>
    public class CompareAndNotifyActivity : VelleliaSequenceActivity
    {
    }
}
