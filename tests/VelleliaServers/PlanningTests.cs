/*
 * Tests a planning reporting point end to end: its record states, the tag and recipe downloads run
 * when a record is activated, queries and view descriptors, services resolved from an Autofac
 * container, the web service's nested recipe and the processing of data submissions. Each test
 * builds a fresh Plant, which installs the planning module into a new project holding one area and
 * the point Line1. Records are inserted through Insert and read back through Record by their set
 * id, and every test that calls Insert turns IsRunning on first. The services and web service
 * tests also set the static Project.Current, which all tests share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Autofac;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.ItemSpecializations;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Sessions;
using Torleren.Vellelia.Planning.Common;
using Torleren.Vellelia.Planning.Recipe.Server;
using Torleren.Vellelia.Planning.Server;
using Torleren.Vellelia.Planning.Server.DataDelivery;
using Torleren.Vellelia.Planning.Server.DependencyInjection;
using Torleren.Vellelia.Planning.Server.Helper;
using Torleren.Vellelia.Runtime.Data;
using Xunit;
using PlanningViews = Torleren.Vellelia.Planning.Server.ViewDescriptorProvider;

namespace Torleren.Vellelia.Servers.Tests
{
	public class PlanningTests
	{
		/// <summary>
		/// One fixed UTC time is the planned start of every inserted record and the time of each
		/// submission, so results do not depend on the clock.
		/// </summary>
		static readonly DateTime start = new DateTime(2024, 5, 6, 6, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Fixture holding the project, its area and point, with helpers to insert and read records
		/// and to build the service container.
		/// </summary>
		sealed class Plant
		{
			public Project Project;
			public ApplicationsFolder Area;
			public PlanningReportingPoint Point;

			public Plant()
			{
				Project = new Project("Plant", new DisplayLanguageInfo(CultureInfo.InvariantCulture));
				new Planning.Server.ReferenceInitializer().OnInstall(Project);
				Area = Project.AddNew<ApplicationsFolder>("Area", ChangeContext.User);
				Point = Area.AddNew<PlanningReportingPoint>("Line1");
			}

			/// <summary>
			/// Builds the edited data of a new set, every descriptor carrying the set id -1 like
			/// the collection: ObjectId, ActivityId and PlannedStartDateTime go to the PlanningItem
			/// table, RequiredQuantity and Product to the PlanningPeriod table. The point defaults
			/// to Line1, and the returned id is what Record expects.
			/// </summary>
			public int Insert(string activity, double quantity, string product = null, PlanningReportingPoint point = null)
			{
				point = point ?? Point;
				EditedDataDescriptorCollection data = new EditedDataDescriptorCollection(-1, "planner", start);
				data.Add(new EditedDataDescriptor(-1, "ObjectId", point.FullName, TableType.PlanningItem, true));
				data.Add(new EditedDataDescriptor(-1, "ActivityId", activity, TableType.PlanningItem, true));
				data.Add(new EditedDataDescriptor(-1, "PlannedStartDateTime", start, TableType.PlanningItem, true));
				data.Add(new EditedDataDescriptor(-1, "RequiredQuantity", quantity, TableType.PlanningPeriod, true));
				// Product is added only when given, so a record inserted without it has no Product
				// field; FieldsEditedThroughTheServiceAreStored relies on that.
				if (product != null)
				{
					data.Add(new EditedDataDescriptor(-1, "Product", product, TableType.PlanningPeriod, true));
				}
				return point.InsertSampleData(data);
			}

			/// <summary>
			/// Looks the set up by its id, formatted invariant, with deleted sets included, and
			/// returns the first row; for a missing set Rows[0] throws and the test fails.
			/// </summary>
			public DataRow Record(int setId)
			{
				FilterValues filter = new FilterValues();
				filter["Id"] = setId.ToString(CultureInfo.InvariantCulture);
				return PlanningDataManager.GetPlanningDataManager(Project)
					.GetSamplesByFilter(ModuleDescriptor.GetModuleDescriptor(Point), filter, QueryFlags.IncludeDeletedSets).Tables[0].Rows[0];
			}

			/// <summary>
			/// The project is marked running and made the static current project before the
			/// container is built; ServicesRunAsTheSessionUser shows the services refuse a project
			/// that is not running.
			/// </summary>
			public IContainer Services()
			{
				Project.IsRunning = true;
				Project.Current = Project;
				ContainerBuilder builder = new ContainerBuilder();
				builder.RegisterModule(new PlanningServicesModule());
				return builder.Build();
			}

			public Variable NewVariable(string name, SampleTypeCode type)
			{
				Variable variable = Area.AddNew<Variable>(name);
				variable.DataType = type;
				return variable;
			}

			public PlanningActionsFolder Actions { get { return (PlanningActionsFolder)Point.Items["Actions"]; } }
		}

		[Fact]
		public void PlannedOrdersMoveThroughTheDefaultStates()
		{
			Plant plant = new Plant();
			plant.Project.IsRunning = true;
			int first = plant.Insert("A-1", 250);
			int second = plant.Insert("A-2", 100);
			// A new record starts Available, and its only manual transition is Active.
			Assert.Equal("Available", plant.Record(first)["State"]);
			Assert.Equal("A-1", plant.Record(first)["ActivityId"]);
			// The quantity 250 is read back as the text 250.
			Assert.Equal("250", plant.Record(first)["RequiredQuantity"]);
			Assert.Equal(new[] { "Active" }, plant.Point.GetValidManualStates(first));
			Assert.True(plant.Point.CanEditRecordForState(first));

			MessageDescriptor result = plant.Point.RequestRecordStateChange(first, "Active", null);
			Assert.Equal(MessageType.Information, result.MessageType);
			Assert.Equal("The record state was changed to 'Active'.", result.Message);
			Assert.Equal("Active", plant.Record(first)["State"]);
			Assert.Equal(first, (int)plant.Point.GetActiveSample().Tables[0].Rows.Cast<DataRow>().Single()["Id"]);

			// Active holds one record at a time.
			result = plant.Point.RequestRecordStateChange(second, "Active", null);
			// The refusal comes as a Warning, and the second record keeps its state.
			Assert.Equal(MessageType.Warning, result.MessageType);
			Assert.Equal("Available", plant.Record(second)["State"]);

			// Closed is a destination of Active only.
			Assert.Equal(MessageType.Warning, plant.Point.RequestRecordStateChange(second, "Closed", null).MessageType);
			plant.Point.RequestRecordStateChange(first, "Closed", null);
			Assert.Equal("Closed", plant.Record(first)["State"]);
			// Once Closed, the first record has no manual transitions left, and the Active slot it
			// frees lets the second record be activated.
			Assert.Empty(plant.Point.GetValidManualStates(first));
			plant.Point.RequestRecordStateChange(second, "Active", null);
			Assert.Equal("Active", plant.Record(second)["State"]);
		}

		[Fact]
		public void ActivatingDownloadsTagsAndSignalsTheStatusTag()
		{
			Plant plant = new Plant();
			Variable setpoint = plant.NewVariable("Setpoint", SampleTypeCode.Double);
			Variable status = plant.NewVariable("Status", SampleTypeCode.Int32);
			// The mapper copies RequiredQuantity to Setpoint, and the status tag writes to Status
			// with 0 for reset, 1 for success and 2 for failure.
			TagDownloadAction action = plant.Actions.AddNew<TagDownloadAction>("Download");
			TagDownloadFieldMapper mapper = action.AddNew<TagDownloadFieldMapper>("Quantity");
			mapper.Source = "RequiredQuantity";
			mapper.Destination = setpoint;
			StatusTag statusTag = action.AddNew<StatusTag>("Done");
			statusTag.Destination = status;
			statusTag.ResetValue = 0;
			statusTag.SuccessValue = 1;
			statusTag.FailureValue = 2;
			plant.Project.IsRunning = true;
			int setId = plant.Insert("A-1", 250);

			MessageDescriptor result = plant.Point.RequestRecordStateChange(setId, "Active", null);
			Assert.Equal("Active", plant.Record(setId)["State"]);
			Assert.Equal(MessageType.Information, result.MessageType);
			// Activation wrote the quantity 250 as a double and the success value 1 to the status
			// variable.
			Assert.Equal(250.0, setpoint.Value);
			Assert.Equal(1, status.Value);
			Assert.True(action.Validate());
		}

		[Fact]
		public void AFailedDownloadPutsTheRecordInError()
		{
			Plant plant = new Plant();
			Variable setpoint = plant.NewVariable("Setpoint", SampleTypeCode.Double);
			// A read-only destination makes the mapper invalid and the download fail.
			setpoint.ReadOnly = true;
			TagDownloadAction action = plant.Actions.AddNew<TagDownloadAction>("Download");
			TagDownloadFieldMapper mapper = action.AddNew<TagDownloadFieldMapper>("Quantity");
			mapper.Source = "RequiredQuantity";
			mapper.Destination = setpoint;
			plant.Project.IsRunning = true;
			int setId = plant.Insert("A-1", 250);

			MessageDataDescriptor messages = new MessageDataDescriptor();
			Assert.False(mapper.Validate(ref messages));
			// The message names the mapper and the destination by their full dotted paths.
			Assert.Equal("Area.Line1.Actions.Download.Quantity: the destination Area.Setpoint is read-only.", messages.Message);

			MessageDescriptor result = plant.Point.RequestRecordStateChange(setId, "Active", null);
			// A failed download sends the record to Error instead of Active, writes nothing to the
			// setpoint, and leaves Available as the only manual way out of Error.
			Assert.Equal("Error", plant.Record(setId)["State"]);
			Assert.Equal("The download failed: the record state was changed to 'Error'", result.Message);
			Assert.Null(setpoint.Value);
			Assert.Equal(new[] { "Available" }, plant.Point.GetValidManualStates(setId));
		}

		[Fact]
		public void ActivatingDownloadsTheProductRecipeAfterConfirmation()
		{
			Plant plant = new Plant();
			RecipeSchema schema = plant.Project.AddNew<RecipeSchema>("Bread", ChangeContext.User);
			RecipeParameterGroup mix = schema.AddNew<RecipeParameterGroup>("Mix");
			// Only Flour is scalable; Water keeps its recipe value whatever the quantity.
			mix.AddNew<RecipeParameter>("Flour").Scalable = true;
			mix.AddNew<RecipeParameter>("Water");
			Product loaf = plant.Project.AddNew<Product>("Loaf", ChangeContext.User);
			ProductRecipe recipe = loaf.AddNew<ProductRecipe>("Recipe");
			recipe.RecipeSchema = "Bread";
			// The active recipe is defined for a quantity of 100, with 50 of flour and 30 of
			// water.
			recipe.SetActiveRecipe(100, "v1", new Hashtable { { "Mix.Flour", 50.0 }, { "Mix.Water", 30.0 } });

			// The client's copy creates the download and its mappers when the schema is chosen.
			plant.Project.IsClient = true;
			plant.Point.RecipeSchema = "Bread";
			plant.Project.IsClient = false;
			// The download action made on the client side is fetched from the Actions folder, and
			// its mappers are reached by group and parameter name.
			RecipeDownloadAction download = RecipeDownloadAction.GetRecipeDownloadAction(plant.Actions, false);
			Variable flour = plant.NewVariable("Flour", SampleTypeCode.Double);
			Variable water = plant.NewVariable("Water", SampleTypeCode.Double);
			((FieldMapper)download.Items["Mix"].Items["Flour"]).Destination = flour;
			((FieldMapper)download.Items["Mix"].Items["Water"]).Destination = water;
			((RecipeDownloadFieldMapper)download.Items["Mix"].Items["Flour"]).Maximum = 150.0;
			plant.Project.IsRunning = true;
			int setId = plant.Insert("A-1", 200, "Loaf");

			// Without a confirmation the first request returns the values for review: Flour scales
			// 50 × 200 / 100 = 100, Water stays 30, and the record stays Available with nothing
			// written.
			MessageDataDescriptor confirm = (MessageDataDescriptor)plant.Point.RequestRecordStateChange(setId, "Active", null);
			Assert.True(confirm.InteractionRequired);
			Assert.Equal(100.0, confirm["Mix.Flour"]);
			Assert.Equal(30.0, confirm["Mix.Water"]);
			Assert.Equal("Available", plant.Record(setId)["State"]);
			Assert.Null(flour.Value);

			// Clearing InteractionRequired and passing the descriptor back completes the
			// activation and writes the confirmed values.
			confirm.InteractionRequired = false;
			MessageDescriptor result = plant.Point.RequestRecordStateChange(setId, "Active", confirm);
			Assert.Equal("Active", plant.Record(setId)["State"]);
			Assert.Contains("The recipe was downloaded for product 'Loaf'.", result.Message);
			Assert.Equal(100.0, flour.Value);
			Assert.Equal(30.0, water.Value);
		}

		[Fact]
		public void ARecipeValueAboveItsLimitStopsTheDownload()
		{
			Plant plant = new Plant();
			RecipeSchema schema = plant.Project.AddNew<RecipeSchema>("Bread", ChangeContext.User);
			schema.AddNew<RecipeParameterGroup>("Mix").AddNew<RecipeParameter>("Flour").Scalable = true;
			ProductRecipe recipe = plant.Project.AddNew<Product>("Loaf", ChangeContext.User).AddNew<ProductRecipe>("Recipe");
			recipe.RecipeSchema = "Bread";
			// Flour 50 at quantity 100 scales to 100 for the 200 ordered below, above the maximum
			// of 80.
			recipe.SetActiveRecipe(100, null, new Hashtable { { "Mix.Flour", 50.0 } });
			plant.Project.IsClient = true;
			plant.Point.RecipeSchema = "Bread";
			plant.Project.IsClient = false;
			RecipeDownloadAction download = RecipeDownloadAction.GetRecipeDownloadAction(plant.Actions, false);
			RecipeDownloadFieldMapper mapper = (RecipeDownloadFieldMapper)download.Items["Mix"].Items["Flour"];
			mapper.Destination = plant.NewVariable("Flour", SampleTypeCode.Double);
			mapper.Maximum = 80.0;
			plant.Project.IsRunning = true;
			int setId = plant.Insert("A-1", 200, "Loaf");

			MessageDescriptor result = plant.Point.RequestRecordStateChange(setId, "Active", null);
			// The limit breach returns a Caution before any confirmation is asked, and the record
			// stays Available.
			Assert.Equal(MessageType.Caution, result.MessageType);
			Assert.Contains("The value 100 of Mix.Flour is outside  to 80.", result.Message);
			Assert.Equal("Available", plant.Record(setId)["State"]);
		}

		[Fact]
		public void QueryReadsThePlanningView()
		{
			Plant plant = new Plant();
			((PlanningFieldsFolder)plant.Point.FieldsFolder).AddField();
			plant.Project.IsRunning = true;
			int setId = plant.Insert("A-1", 250);
			PlanningQueryEngine engine = new PlanningQueryEngine(ModuleDescriptor.GetModuleDescriptor(plant.Point));
			FilterValues filter = new FilterValues();
			filter["Location"] = "Area.Line1";

			DataTable view = engine.Query(plant.Project, null, filter, QueryFlags.None).Tables[0];
			DataRow row = view.Rows.Cast<DataRow>().Single();
			Assert.Equal(setId, row["Id"]);
			Assert.Equal("A-1", row["ActivityId"]);
			Assert.Equal("250", row["RequiredQuantity"]);
			Assert.Equal("Available", row["State"]);
			Assert.True(view.Columns.Contains("Field"));

			// The filter keeps its Location and adds State; the one record is Available, so no row
			// matches.
			filter["State"] = "Active";
			Assert.Equal(0, engine.Query(plant.Project, null, filter, QueryFlags.None).Tables[0].Rows.Count);
		}

		[Fact]
		public void QueryOnSeveralLocationsReadsTheRecordsOfEach()
		{
			Plant plant = new Plant();
			PlanningReportingPoint line2 = plant.Area.AddNew<PlanningReportingPoint>("Line2");
			PlanningReportingPoint line3 = plant.Area.AddNew<PlanningReportingPoint>("Line3");
			plant.Project.IsRunning = true;
			plant.Insert("A-1", 250);
			plant.Insert("B-1", 100, null, line2);
			plant.Insert("C-1", 50, null, line3);
			FilterValues filter = new FilterValues();
			// Locations are separated by semicolons, so Line3's record is left out; rows are
			// sorted before comparing since their order is not relied on.
			filter["Location"] = "Area.Line1;Area.Line2";

			DataTable view = PlanningDataManager.GetPlanningDataManager(plant.Project)
				.GetModuleQueryEngine(ModuleDescriptor.GetModuleDescriptor(plant.Point)).Query(plant.Project, null, filter, QueryFlags.None).Tables[0];
			Assert.Equal(new[] { "A-1", "B-1" }, view.Rows.Cast<DataRow>().Select(row => (string)row["ActivityId"]).OrderBy(id => id));
		}

		[Fact]
		public void ViewsOfferTheRunningPlanningPoints()
		{
			Plant plant = new Plant();
			PlanningViews provider = new PlanningViews(ModuleDescriptor.GetModuleDescriptor(plant.Point));
			List<ViewDescriptor> views = new List<ViewDescriptor>();
			provider.FillViewDescriptors("Plant", "Location", plant.Area, views);
			// While the project is not running, no view is offered.
			Assert.Empty(views);

			plant.Project.IsRunning = true;
			// The list is reused; the first call added nothing, so Single sees only what this call
			// adds.
			provider.FillViewDescriptors("Plant", "Location", plant.Area, views);
			ReportingPointViewDescriptor view = (ReportingPointViewDescriptor)views.Single();
			Assert.Equal("Planning.StandardView", view.Name);
			Assert.Equal("Planning", view.DisplayName[CultureInfo.InvariantCulture]);
			Assert.Equal("Area.Line1", view.ReportingPointName);
			Assert.Equal(typeof(PlanningQueryEngine).FullName, view.QueryEngine);
			// The descriptor carries the standard view name, the point's path, the planning query
			// engine type and the point's fields.
			Assert.True(view.FieldDescriptors.Contains("RequiredQuantity"));
		}

		[Fact]
		public void ServicesRunAsTheSessionUser()
		{
			Plant plant = new Plant();
			IContainer container = plant.Services();
			int setId = plant.Insert("A-1", 250);
			IPlanningService planning = container.Resolve<IPlanningService>();
			// Resolving twice gives the same instance, which also serves as the record state
			// service.
			Assert.Same(planning, container.Resolve<IPlanningService>());
			IRecordStateService states = (IRecordStateService)planning;
			Guid session = SessionManager.StartSession("anna", "Anna Berg");

			// State names come in the order Available, Active, Closed, Error; calls name the point
			// by its path and the record by its set id.
			Assert.Equal(new[] { "Available", "Active", "Closed", "Error" }, states.GetStateNames(session));
			Assert.Equal(new[] { "Active" }, states.GetManualStateTransitions(session, "Area.Line1", setId));
			states.RequestRecordStateChange(session, "Area.Line1", setId, "Active", new MessageDataDescriptor());
			Assert.Equal("Active", plant.Record(setId)["State"]);

			// An edit is sent as a DataSet whose table Data holds the set id and the changed
			// column, wrapped in a DataSetString.
			DataSet edit = new DataSet();
			DataTable table = edit.Tables.Add("Data");
			table.Columns.Add("Id", typeof(int));
			table.Columns.Add("State", typeof(string));
			table.Rows.Add(setId, "Closed");
			planning.UpdateSampleData(session, "Area.Line1", new DataSetString(edit));
			Assert.Equal("Closed", plant.Record(setId)["State"]);

			// An unknown session is refused with UnauthorizedAccessException, and once the project
			// stops running a known session gets InvalidOperationException.
			Assert.Throws<UnauthorizedAccessException>(() => states.GetStateNames(Guid.NewGuid()));
			plant.Project.IsRunning = false;
			Assert.Throws<InvalidOperationException>(() => states.GetStateNames(session));
		}

		[Fact]
		public void FieldsEditedThroughTheServiceAreStored()
		{
			Plant plant = new Plant();
			IPlanningService planning = plant.Services().Resolve<IPlanningService>();
			int setId = plant.Insert("A-1", 250);

			// RequiredQuantity is a field of the set; Product is a field the set does not have yet.
			DataSet edit = new DataSet();
			DataTable table = edit.Tables.Add("Data");
			table.Columns.Add("Id", typeof(int));
			table.Columns.Add("RequiredQuantity", typeof(string));
			table.Columns.Add("Product", typeof(string));
			// The record was inserted without a product, so this update changes an existing field
			// and adds a new one.
			table.Rows.Add(setId, "99", "Loaf");
			planning.UpdateSampleData(SessionManager.StartSession("anna", "Anna Berg"), "Area.Line1", new DataSetString(edit));
			DataRow row = plant.Record(setId);
			Assert.Equal("99", row["RequiredQuantity"]);
			Assert.Equal("Loaf", row["Product"]);
		}

		[Fact]
		public void WebServiceGivesTheNestedRecipe()
		{
			Plant plant = new Plant();
			// The Bread schema has a scalable parameter Dough pointing to the product Dough, and a
			// string parameter Salt.
			RecipeSchema schema = plant.Project.AddNew<RecipeSchema>("Bread", ChangeContext.User);
			RecipeParameterGroup mix = schema.AddNew<RecipeParameterGroup>("Mix");
			RecipeParameter dough = mix.AddNew<RecipeParameter>("Dough");
			dough.Scalable = true;
			mix.AddNew<RecipeParameter>("Salt").DataType = TypeCode.String;
			Product loaf = plant.Project.AddNew<Product>("Loaf", ChangeContext.User);
			loaf.ProductId = "P1";
			Product doughProduct = plant.Project.AddNew<Product>("Dough", ChangeContext.User);
			doughProduct.ProductId = "P2";
			dough.NestedProduct = doughProduct;
			RecipeSchema doughSchema = plant.Project.AddNew<RecipeSchema>("DoughSchema", ChangeContext.User);
			doughSchema.AddNew<RecipeParameterGroup>("Base").AddNew<RecipeParameter>("Flour").Scalable = true;
			ProductRecipe loafRecipe = loaf.AddNew<ProductRecipe>("Recipe");
			loafRecipe.RecipeSchema = "Bread";
			// Both recipes are defined for a quantity of 10: Loaf with Dough 8 and Salt fine,
			// Dough with Flour 4.
			loafRecipe.SetActiveRecipe(10, "first", new Hashtable { { "Mix.Dough", 8.0 }, { "Mix.Salt", "fine" } });
			ProductRecipe doughRecipe = doughProduct.AddNew<ProductRecipe>("Recipe");
			doughRecipe.RecipeSchema = "DoughSchema";
			doughRecipe.SetActiveRecipe(10, null, new Hashtable { { "Base.Flour", 4.0 } });
			plant.Project.IsRunning = true;
			// The service is created without a project argument, so the test makes this project
			// current and starts a session before calling it.
			Project.Current = plant.Project;
			Guid session = SessionManager.StartSession("anna", "Anna Berg");
			PlanningWebService service = new PlanningWebService();

			XmlDocument result = new XmlDocument();
			// Asking for 20 of P1 doubles the recipe quantity: Dough becomes 8 × 20 / 10 = 16,
			// Salt stays fine, and the nested P2 is computed for 16, giving Flour 4 × 16 / 10 =
			// 6.4.
			result.LoadXml(service.GetNestedRecipe(session.ToString(), "P1", "20"));
			XmlElement product1 = (XmlElement)result.SelectSingleNode("/root/product");
			Assert.Equal("P1", product1.GetAttribute("id"));
			Assert.Equal("1", product1.GetAttribute("version"));
			XmlElement doughParameter = (XmlElement)product1.SelectSingleNode("parameter[@name='Mix.Dough']");
			Assert.Equal("16", doughParameter.GetAttribute("value"));
			Assert.Equal("fine", product1.SelectSingleNode("parameter[@name='Mix.Salt']/@value").Value);
			XmlElement nested = (XmlElement)doughParameter.SelectSingleNode("product");
			Assert.Equal("P2", nested.GetAttribute("id"));
			Assert.Equal("6.4", nested.SelectSingleNode("parameter[@name='Base.Flour']/@value").Value);

			// A product made of itself is refused.
			((RecipeParameter)doughSchema.Items["Base"].Items["Flour"]).NestedProduct = loaf;
			// The nesting now loops from Loaf through Dough back to Loaf, which throws
			// InvalidOperationException; an unknown product id gives ArgumentException.
			Assert.Throws<InvalidOperationException>(() => service.GetNestedRecipe(session.ToString(), "P1", "20"));
			Assert.Throws<ArgumentException>(() => service.GetNestedRecipe(session.ToString(), "P9", "20"));
			Assert.Equal("Planning", new XmlDocument { InnerXml = service.About() }.GetElementsByTagName("module")[0].InnerText);
		}

		[Fact]
		public void CapturedPlanningSubmissionsAreStored()
		{
			Plant plant = new Plant();
			PlanningDataManager manager = PlanningDataManager.GetPlanningDataManager(plant.Project);
			// Processing the submission creates a set for the point and activity B-7, whose id is
			// then read from SetId.
			PlanningDataSubmission submission = new PlanningDataSubmission("Area.Line1", "B-7", start) { State = "Available" };
			submission.Values["RequiredQuantity"] = new Torleren.Vellelia.General.Server.DataDelivery.DataSubmissionValue("RequiredQuantity", 12);
			manager.ProcessDataSubmission(submission);
			DataRow row = plant.Record(submission.SetId);
			Assert.Equal("B-7", row["ActivityId"]);
			Assert.Equal("12", row["RequiredQuantity"]);

			Torleren.Vellelia.General.Server.DataDelivery.UpdateReportingPointDataSubmission update =
				new Torleren.Vellelia.General.Server.DataDelivery.UpdateReportingPointDataSubmission("Area.Line1", start);
			// The update for the same point and time carries 15 with a comment and a status, and
			// changes the quantity of the set created above.
			update.Values["RequiredQuantity"] = new Torleren.Vellelia.General.Server.DataDelivery.DataSubmissionValue("RequiredQuantity", 15) { Comment = "recounted", Status = 2 };
			manager.ProcessDataSubmission(update);
			Assert.Equal("15", plant.Record(submission.SetId)["RequiredQuantity"]);
			// The comment and status are kept on that set's RequiredQuantity row in the Field
			// table.
			DataRow field = manager.GetData(new FieldDescriptorCollection()).Tables["Field"].Select().Single(r => (int)r["SetId"] == submission.SetId && (string)r["Field"] == "RequiredQuantity");
			Assert.Equal("recounted", field["Comment"]);
			Assert.Equal(2, field["Status"]);
		}
	}
}
