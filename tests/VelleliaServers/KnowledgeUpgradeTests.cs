/*
 * Checks that the Knowledge module's upgrade steps bring old content to its current form, both in
 * a project's XML and in a live project with its stored data. The main test loads a project file
 * whose two references are at old versions and lets an XmlUpgrader apply the steps found in the
 * module assembly. It then checks the raised versions and each rewritten property, type and
 * filter, and runs the upgrader a second time to show the result does not change. The other tests
 * cover the error for a missing configuration item, the creation of that item, and the rewriting
 * of stored numbers for a given culture.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Torleren.Common.Globalization;
using Torleren.Common.UpgradeServices;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Knowledge.Server;
using Torleren.Vellelia.Knowledge.Server.Helper;
using Torleren.Vellelia.Server.UpgradeServices;
using Xunit;

namespace Torleren.Vellelia.Servers.Tests
{
	public class KnowledgeUpgradeTests
	{
		/// <summary>
		/// Reference names, used as keys for the version lookups and as prefixes when building full
		/// type names.
		/// </summary>
		const string general = "Torleren.Vellelia.General.Server";
		const string knowledge = "Torleren.Vellelia.Knowledge.Server";

		/// <summary>
		/// Knowledge starts at 4.2.4000.0 and General at 5.0.5000.0, both below the versions
		/// asserted after the upgrade, so steps of both references apply. The file holds a type
		/// descriptor for Subscriptions, the standard fields, a point whose field still uses old
		/// property names, and a favorite whose filter names two sample criteria.
		/// </summary>
		const string oldProject = @"<Project>
  <References>
    <Reference name='Torleren.Vellelia.Knowledge.Server' version='4.2.4000.0' />
    <Reference name='Torleren.Vellelia.General.Server' version='5.0.5000.0' />
  </References>
  <Types>
    <Type reference='Torleren.Vellelia.Knowledge.Server' name='Torleren.Vellelia.Knowledge.Server.KnowledgeReportingPoint'>
      <PropertyDescriptor name='Subscriptions' reference='mscorlib' type='System.String, mscorlib' kind='Config' />
    </Type>
  </Types>
  <Item name='System Configuration' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.SystemConfiguration'>
    <Item name='Knowledge' reference='Torleren.Vellelia.Knowledge.Server' type='Torleren.Vellelia.Knowledge.Server.KnowledgeConfiguration'>
      <Item name='Standard Fields' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.FieldsFolder'>
        <Item name='IsConfirmed' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition'>
          <Property name='AllowEdit'>True</Property>
        </Item>
        <Item name='Memo' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition'>
          <Property name='ShowInGrid'>True</Property>
        </Item>
        <Item name='Sketch' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition' />
        <Item name='Topic' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition' />
        <Item name='Priority' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition'>
          <Property name='IsMandatory'>True</Property>
        </Item>
      </Item>
    </Item>
  </Item>
  <Item name='Line1' reference='Torleren.Vellelia.Knowledge.Server' type='Torleren.Vellelia.Knowledge.Server.KnowledgeReportingPoint'>
    <Property name='Subscriptions'>Tag1</Property>
    <Item name='Fields' reference='Torleren.Vellelia.Knowledge.Server' type='Torleren.Vellelia.Knowledge.Server.KnowledgeFieldsFolder'>
      <Item name='IsConfirmed' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.CaptureConditionFieldDefinition'>
        <Property name='AllowEdit'>True</Property>
      </Item>
      <Item name='Level' reference='Torleren.Vellelia.Knowledge.Server' type='Torleren.Vellelia.Knowledge.Server.KnowledgeFieldDefinition'>
        <Property name='CurrentValue'>3</Property>
        <Property name='AllowValuesExpression'>Low;High</Property>
      </Item>
    </Item>
  </Item>
  <Item name='Favorites' reference='Torleren.Vellelia.General.Server' type='Torleren.Vellelia.General.Server.FavoritesFolder'>
    <Item name='Shift' type='Torleren.Vellelia.General.Common.FavoriteDescriptor,Torleren.Vellelia.General.Common'>
      <Property name='Module'>Knowledge</Property>
      <Property name='Filter'>Sample DateTime={Last shift},Sample Period={Today}</Property>
    </Item>
  </Item>
</Project>";

		[Fact]
		public void UpgradeStepsRunInOrderOnAnOldProjectFile()
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(oldProject);
			XmlUpgrader upgrader = new XmlUpgrader(document);
			UpgradeMessageCollection messages = new UpgradeMessageCollection();
			// The steps are taken from the given assembly; the message collection gathers what
			// they report.
			upgrader.PerformUpgrades(typeof(KnowledgeReportingPoint).Assembly, messages);

			// Each reference's version is raised to the level its steps reach: 5.0.5046.0 for
			// Knowledge and 5.0.5243.0 for General.
			Assert.Equal(new Version(5, 0, 5046, 0), upgrader.GetReferenceVersion(knowledge));
			Assert.Equal(new Version(5, 0, 5243, 0), upgrader.GetReferenceVersion(general));
			XmlNode point = document.SelectSingleNode("/Project/Item[@name='Line1']");
			Assert.Null(upgrader.GetPropertyNode(point, "Subscriptions"));
			Assert.Null(upgrader.GetPropertyDescriptorNode(knowledge, knowledge + ".KnowledgeReportingPoint", "Subscriptions"));
			XmlNode level = point.SelectSingleNode("Item/Item[@name='Level']");
			// CurrentValue is dropped, while the text Low;High moves unchanged from
			// AllowValuesExpression into AllowedValuesFunction.
			Assert.Null(upgrader.GetPropertyNode(level, "CurrentValue"));
			Assert.Null(upgrader.GetPropertyNode(level, "AllowValuesExpression"));
			Assert.Equal("Low;High", upgrader.GetPropertyNode(level, "AllowedValuesFunction").InnerText);
			// On the point's own field AllowEdit is removed, whereas the standard field of the
			// same name, checked below, keeps the property but with False instead of True.
			Assert.Null(upgrader.GetPropertyNode(point.SelectSingleNode("Item/Item[@name='IsConfirmed']"), "AllowEdit"));

			XmlNode standard = document.SelectSingleNode("//Item[@name='Standard Fields']");
			Assert.Equal("False", upgrader.GetPropertyNode(standard.SelectSingleNode("Item[@name='IsConfirmed']"), "AllowEdit").InnerText);
			XmlNode memo = standard.SelectSingleNode("Item[@name='Memo']");
			// Memo changes from the General capture condition type to the Knowledge field type and
			// its ShowInGrid flips from True to False; Topic keeps its General type.
			Assert.Equal(knowledge + ".KnowledgeFieldDefinition", memo.Attributes["type"].Value);
			Assert.Equal("False", upgrader.GetPropertyNode(memo, "ShowInGrid").InnerText);
			Assert.Equal("False", upgrader.GetPropertyNode(memo, "ShowInPreviewPane").InnerText);
			Assert.Equal("False", upgrader.GetPropertyNode(standard.SelectSingleNode("Item[@name='Priority']"), "IsMandatory").InnerText);
			Assert.Equal(general + ".CaptureConditionFieldDefinition", standard.SelectSingleNode("Item[@name='Topic']").Attributes["type"].Value);
			// The field type's descriptor now declares ShowInPreviewPane with a default of True,
			// while Memo stores False explicitly.
			Assert.Equal("True", upgrader.GetPropertyDescriptorNode(knowledge, knowledge + ".KnowledgeFieldDefinition", "ShowInPreviewPane").Attributes["default"].Value);
			// Sample DateTime={Last shift},Sample Period={Today} becomes Sample Period={Last
			// shift}: the DateTime criterion's value takes the Sample Period name and the Today
			// entry is gone.
			Assert.Equal("Sample Period={Last shift}", document.SelectSingleNode("//Property[@name='Filter']").InnerText);

			// Run again: nothing is left to do.
			string upgraded = document.OuterXml;
			// Comparing OuterXml before and after shows that no step applies twice or rewrites an
			// already upgraded value.
			upgrader.PerformUpgrades(typeof(KnowledgeReportingPoint).Assembly, messages);
			Assert.Equal(upgraded, document.OuterXml);
		}

		[Fact]
		public void StandardFieldsUpgradeReportsAMissingConfiguration()
		{
			XmlDocument document = new XmlDocument();
			// Only General is referenced, at 5.0.5200.0, below the 5.0.5243.0 reached above, and
			// the project has no items, so no Knowledge configuration exists to be found.
			document.LoadXml("<Project><References><Reference name='" + general + "' version='5.0.5200.0' /></References></Project>");
			UpgradeMessageCollection messages = new UpgradeMessageCollection();
			new XmlUpgrader(document).PerformUpgrades(typeof(KnowledgeReportingPoint).Assembly, messages);
			// The missing item is reported as an Error-level message rather than thrown; Contains
			// is used because other messages may be in the same collection.
			Assert.Contains(messages.Cast<UpgradeMessage>(), m => m.MessageLevel == UpgradeMessageLevel.Error && m.Message == "The Knowledge System Configuration item was not found.");
		}

		[Fact]
		public void UpgradeCreatesTheStandardItem()
		{
			Project project = new Project("Plant", new DisplayLanguageInfo(CultureInfo.InvariantCulture));
			// Upgrading a bare project from 4.2 creates the configuration item, found by its
			// dotted path under System Configuration.
			new Knowledge.Server.ReferenceInitializer().OnUpgrade(project, new Version(4, 2), new UpgradeMessageCollection());
			Assert.IsType<KnowledgeConfiguration>(project.AllItems["System Configuration.Knowledge"]);
		}

		[Fact]
		public void NumericsUpgradeRewritesStoredNumbersInvariant()
		{
			Project project = new Project("Plant", new DisplayLanguageInfo(CultureInfo.InvariantCulture));
			new Knowledge.Server.ReferenceInitializer().OnInstall(project);
			KnowledgeReportingPoint point = project.AddNew<ApplicationsFolder>("Area", ChangeContext.User).AddNew<KnowledgeReportingPoint>("Line1");
			((KnowledgeFieldsFolder)point.FieldsFolder).AddField();
			((KnowledgeFieldDefinition)point.FieldsFolder.Items["Field"]).DataType = typeof(double);
			// Both values use German separators: in 1.234,5 the dot groups thousands and the comma
			// marks decimals.
			int setId = point.Capture(DateTime.UtcNow, TimeSpan.Zero, new Hashtable { { "Field", "1.234,5" }, { "Topic", "1,5" } });

			DataRepository repository = DataRepository.GetDataRepository(project);
			// Stored numbers are read in de-DE and written back invariant, so 1.234,5 is parsed as
			// 1234.5 and stored as 1234.5.
			repository.UpgradeContents(typeof(KnowledgeReportingPoint).Assembly, new CultureInfo("de-DE"));

			KnowledgeDataManager manager = (KnowledgeDataManager)repository.GetService(typeof(KnowledgeDataManager));
			DataRow[] fields = manager.GetData(new FieldDescriptorCollection()).Tables["Field"].Select();
			Assert.Equal("1234.5", fields.Single(r => (string)r["Field"] == "Field")["DataValue"]);
			// Topic was given no numeric type here, and its 1,5 is left as it was.
			Assert.Equal("1,5", fields.Single(r => (string)r["Field"] == "Topic")["DataValue"]);
		}
	}
}
