/*
 * Checks the Planning module's upgrades: the XML upgrade of an old project file, the creation of
 * configuration items when a project is upgraded from 4.2, and the rewriting of stored numbers for
 * a given culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Torleren.Common.Globalization;
using Torleren.Common.UpgradeServices;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Planning.Server;
using Torleren.Vellelia.Planning.Server.DataDelivery;
using Torleren.Vellelia.Planning.Server.Helper;
using Torleren.Vellelia.Server.UpgradeServices;
using Xunit;

namespace Torleren.Vellelia.Servers.Tests
{
	public class PlanningUpgradeTests
	{
		const string planning = "Torleren.Vellelia.Planning.Server";

		[Fact]
		public void RealTimeRemovalUpgradesAnOldProjectFile()
		{
			XmlDocument document = new XmlDocument();
			// The reference starts at 4.2.4000.0; Grade has a filled AllowValuesExpression and
			// Product an empty one, beside CurrentValue, Units and LastState.
			document.LoadXml(@"<Project>
  <References><Reference name='Torleren.Vellelia.Planning.Server' version='4.2.4000.0' /></References>
  <Item name='Line1' reference='Torleren.Vellelia.Planning.Server' type='Torleren.Vellelia.Planning.Server.PlanningReportingPoint'>
    <Item name='Fields' reference='Torleren.Vellelia.Planning.Server' type='Torleren.Vellelia.Planning.Server.PlanningFieldsFolder'>
      <Item name='Grade' reference='Torleren.Vellelia.Planning.Server' type='Torleren.Vellelia.Planning.Server.PlanningFieldDefinition'>
        <Property name='CurrentValue'>7</Property>
        <Property name='AllowValuesExpression'>A;B</Property>
        <Property name='Units'>t</Property>
      </Item>
      <Item name='Product' reference='Torleren.Vellelia.Planning.Server' type='Torleren.Vellelia.Planning.Server.ProductFieldDefinition'>
        <Property name='LastState'>1</Property>
        <Property name='AllowValuesExpression' />
      </Item>
    </Item>
  </Item>
</Project>");
			XmlUpgrader upgrader = new XmlUpgrader(document);
			UpgradeMessageCollection messages = new UpgradeMessageCollection();
			upgrader.PerformUpgrades(typeof(PlanningReportingPoint).Assembly, messages);

			// The version is raised to 4.2.4480.0, the level the steps reach.
			Assert.Equal(new Version(4, 2, 4480, 0), upgrader.GetReferenceVersion(planning));
			XmlNode grade = document.SelectSingleNode("//Item[@name='Grade']");
			Assert.Null(upgrader.GetPropertyNode(grade, "AllowValuesExpression"));
			// A;B moves unchanged into AllowedValuesFunction, and Units keeps its value t.
			Assert.Equal("A;B", upgrader.GetPropertyNode(grade, "AllowedValuesFunction").InnerText);
			Assert.Equal("t", upgrader.GetPropertyNode(grade, "Units").InnerText);
			XmlNode product = document.SelectSingleNode("//Item[@name='Product']");
			// LastState is removed, and the empty expression yields no AllowedValuesFunction.
			Assert.Null(upgrader.GetPropertyNode(product, "LastState"));
			Assert.Null(upgrader.GetPropertyNode(product, "AllowedValuesFunction"));
			// Single requires exactly one message, so only the move on Grade is reported, not the
			// empty expression on Product.
			Assert.Equal("Grade: AllowValuesExpression moved to AllowedValuesFunction.", messages.Cast<UpgradeMessage>().Single().Message);
		}

		[Fact]
		public void UpgradeCreatesTheStandardItemWithItsRecordStates()
		{
			Project project = new Project("Plant", new DisplayLanguageInfo(CultureInfo.InvariantCulture));
			// Upgrading a bare project from 4.2 creates the Planning configuration with its four
			// record states in order, and a Recipe configuration item.
			new Planning.Server.ReferenceInitializer().OnUpgrade(project, new Version(4, 2), new UpgradeMessageCollection());
			Assert.IsType<PlanningConfiguration>(project["System Configuration.Planning"]);
			Assert.Equal(new[] { "Available", "Active", "Closed", "Error" }, PlanningConfiguration.GetRecordStateManager(project).GetStateNames());
			Assert.NotNull(project["System Configuration.Recipe"]);
		}

		[Fact]
		public void NumericsUpgradeRewritesStoredPlanningNumbers()
		{
			Project project = new Project("Plant", new DisplayLanguageInfo(CultureInfo.InvariantCulture));
			new Planning.Server.ReferenceInitializer().OnInstall(project);
			project.AddNew<ApplicationsFolder>("Area", ChangeContext.User).AddNew<PlanningReportingPoint>("Line1");
			PlanningDataSubmission submission = new PlanningDataSubmission("Area.Line1", "A-1", DateTime.UtcNow);
			// The quantity is submitted as the text 2,5, with a French decimal comma.
			submission.Values["RequiredQuantity"] = new Torleren.Vellelia.General.Server.DataDelivery.DataSubmissionValue("RequiredQuantity", "2,5");
			PlanningDataManager.GetPlanningDataManager(project).ProcessDataSubmission(submission);

			// With fr-FR as the source culture, 2,5 is read as 2.5 and stored back as invariant
			// text.
			DataRepository.GetDataRepository(project).UpgradeContents(typeof(PlanningReportingPoint).Assembly, new CultureInfo("fr-FR"));

			FilterValues filter = new FilterValues();
			filter["Id"] = submission.SetId.ToString(CultureInfo.InvariantCulture);
			// The module descriptor comes from the point type, since no point variable was kept.
			DataRow row = PlanningDataManager.GetPlanningDataManager(project)
				.GetSamplesByFilter(ModuleDescriptor.GetModuleDescriptor(typeof(PlanningReportingPoint)), filter, QueryFlags.None).Tables[0].Rows[0];
			Assert.Equal("2.5", row["RequiredQuantity"]);
		}
	}
}
