/*
 * Tests the knowledge module of the Vellelia server. It covers the standard configuration and its
 * fields, reporting point fields that follow the standard ones, the library and diary, sample
 * capture and user edits held by the KnowledgeDataManager, data submissions, pivoted reads, and
 * the view descriptors offered to clients. Each test builds a fresh project with a reporting point
 * through newPoint. It reads stored data back through read and fieldValue, which look rows up in
 * the "Sample" and "Field" tables by set id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.DataDelivery;
using Torleren.Vellelia.General.Server.Exceptions;
using Torleren.Vellelia.General.Server.ViewDescriptors;
using Torleren.Vellelia.Knowledge.Server;
using Torleren.Vellelia.Knowledge.Server.DataDelivery;
using Torleren.Vellelia.Knowledge.Server.Helper;
using Xunit;
using KnowledgeViews = Torleren.Vellelia.Knowledge.Server.ViewDescriptorProvider;

namespace Torleren.Vellelia.Servers.Tests
{
	public class KnowledgeTests
	{
		/// <summary>
		/// The time is fixed and in UTC, so exact comparisons with SampleDateTime and offsets such
		/// as AddHours(1) stay stable.
		/// </summary>
		static readonly DateTime sampleTime = new DateTime(2024, 3, 1, 8, 30, 0, DateTimeKind.Utc);

		/// <summary>
		/// Creates a project, runs the knowledge module's OnInstall on it, and adds the folder
		/// "Area" with the point "Line1". The point's full name, "Area.Line1", is the ObjectId and
		/// location the tests expect.
		/// </summary>
		static KnowledgeReportingPoint newPoint(out Project project)
		{
			project = new Project("Plant", new DisplayLanguageInfo(CultureInfo.InvariantCulture));
			new Knowledge.Server.ReferenceInitializer().OnInstall(project);
			ApplicationsFolder area = project.AddNew<ApplicationsFolder>("Area", ChangeContext.User);
			return area.AddNew<KnowledgeReportingPoint>("Line1");
		}

		/// <summary>
		/// Fetches the project's KnowledgeDataManager and reads with an empty field descriptor
		/// collection.
		/// </summary>
		static DataSet read(Project project)
		{
			KnowledgeDataManager manager = (KnowledgeDataManager)DataRepository.GetDataRepository(project).GetService(typeof(KnowledgeDataManager));
			return manager.GetData(new FieldDescriptorCollection());
		}

		/// <summary>
		/// Single requires exactly one Field row for the set and field name. It throws when there
		/// are none or several. The column comes back as an invariant-culture string, or as null
		/// when it holds DBNull.
		/// </summary>
		static string fieldValue(DataSet data, int setId, string field, string column = "DataValue")
		{
			DataRow row = data.Tables["Field"].Select().Single(r => (int)r["SetId"] == setId && (string)r["Field"] == field);
			return row[column] == DBNull.Value ? null : Convert.ToString(row[column], CultureInfo.InvariantCulture);
		}

		[Fact]
		public void ConfigurationHoldsTheStandardFieldsOnce()
		{
			Project project;
			newPoint(out project);
			KnowledgeConfiguration configuration = KnowledgeConfiguration.GetStandardItem(project);
			Assert.Equal("System Configuration.Knowledge", configuration.FullName);
			// Repeated lookups return the same configuration instance rather than a new one.
			Assert.Same(configuration, KnowledgeConfiguration.GetStandardItem(project));
			string[] names = configuration.GetStandardFieldsFolder().Items.Cast<Item>().Select(i => i.Name).ToArray();
			// The standard fields must appear exactly once each and in this order.
			Assert.Equal(new[] { "Location", "CreatedBy", "Manual", "ConfirmedBy", "ConfirmedDateTime", "IsConfirmed", "SampleDateTime",
				"Duration", "ObjectId", "EquipmentId", "Memo", "Topic", "Sketch", "Priority" }, names);
			Assert.IsType<KnowledgeFieldDefinition>(configuration.GetStandardFieldsFolder().Items["Memo"]);

			// A second configuration under another name is refused.
			Assert.Null(SystemConfiguration.GetSystemConfiguration(project).AddNew<KnowledgeConfiguration>("Other", ChangeContext.User));
			Assert.Single(SystemConfiguration.GetSystemConfiguration(project).Items);
		}

		[Fact]
		public void ReportingPointFieldsFollowTheStandardOnes()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			FieldDefinition standardPriority = (FieldDefinition)project.AllItems["System Configuration.Knowledge.Standard Fields.Priority"];
			FieldDefinition priority = (FieldDefinition)point.FieldsFolder.Items["Priority"];
			// The point's Priority field refers back to the standard definition through
			// Definition, which is why it inherits the allowed values "High", "Normal" and "Low".
			Assert.Same(standardPriority, priority.Definition);
			Assert.Equal(new[] { "High", "Normal", "Low" }, priority.AllowedValues.Cast<string>().ToArray());
			Assert.Equal(TableType.Equipment, ((FieldDefinition)point.FieldsFolder.Items["EquipmentId"]).TableType);

			// A local setting wins over the standard one.
			priority.Filterable = false;
			Assert.False(priority.Filterable);
			Assert.True(standardPriority.Filterable);
		}

		[Fact]
		public void ReportingPointHasOneLibraryWithADiaryAndValidates()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			Library library = (Library)point.Items["Library"];
			Assert.IsType<Diary>(library.Items["Diary"]);
			// Calling AddDiary when a diary already exists still leaves exactly one.
			library.AddDiary();
			Assert.Single(library.GetItemsByType(typeof(Diary)));
			point.AddCaptureCondition();
			Assert.Single(point.Items["Conditions"].Items);
			Assert.True(point.Validate());

			// A second library makes Validate fail and adds an invalid diagnostic message to the
			// project.
			point.AddNew<Library>("Library2");
			Assert.False(point.Validate());
			Assert.Contains(project.Diagnostics, m => !m.IsValid && m.Message == "A knowledge reporting point must hold exactly one Library folder.");
		}

		[Fact]
		public void LibraryAddsDocuments()
		{
			Project project;
			Library library = (Library)newPoint(out project).Items["Library"];
			library.AddDocument();
			library.AddDocument();
			// The second document gets the suffix "1", and the diary stays first.
			Assert.Equal(new[] { "Diary", "Knowledge Document", "Knowledge Document1" }, library.Items.Cast<Item>().Select(i => i.Name).ToArray());
			Assert.False(library.CanDelete);
		}

		[Fact]
		public void CaptureStoresTheSampleAndItsFields()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			((FieldDefinition)project.AllItems["System Configuration.Knowledge.Standard Fields.Memo"]).StringType = StringType.Html;
			int setId = point.Capture(sampleTime, TimeSpan.FromSeconds(90.6), new Hashtable { { "Topic", "Pump" }, { "Memo", "<p>Seal <b>leaks</b></p>" } });

			DataSet data = read(project);
			DataRow sample = data.Tables["Sample"].Rows.Find(setId);
			Assert.Equal("Area.Line1", sample["ObjectId"]);
			Assert.Equal(sampleTime, sample["SampleDateTime"]);
			// The 90.6 second duration is stored as the integer 91.
			Assert.Equal(91, sample["Duration"]);
			// Capture marks the sample as not manual. A user insert below is marked manual.
			Assert.Equal(false, sample["Manual"]);
			Assert.Equal("Pump", fieldValue(data, setId, "Topic"));
			Assert.Null(fieldValue(data, setId, "Topic", "RawValue"));
			Assert.Equal("Seal leaks", fieldValue(data, setId, "Memo"));
			Assert.Equal("<p>Seal <b>leaks</b></p>", fieldValue(data, setId, "Memo", "RawValue"));
		}

		[Fact]
		public void UserRecordsAreInsertedAndEdited()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			// Set id -1 marks a new record, and the creator "anna" is stored as CreatedBy.
			EditedDataDescriptorCollection insert = new EditedDataDescriptorCollection(-1, "anna", sampleTime);
			insert.Add(new EditedDataDescriptor(-1, -1, "Location", "Area.Line1", TableType.Sample, true));
			insert.Add(new EditedDataDescriptor(-1, -1, "SampleDateTime", sampleTime, TableType.Sample, true));
			insert.Add(new EditedDataDescriptor(-1, -1, "Topic", "Valve", TableType.Field, true));
			// A descriptor's Comment is stored in the Comment column of its Field row.
			insert.Add(new EditedDataDescriptor(-1, -1, "Priority", "High", TableType.Field, true) { Comment = "urgent" });
			int setId = point.InsertSampleData(insert);

			DataSet data = read(project);
			DataRow sample = data.Tables["Sample"].Rows.Find(setId);
			Assert.Equal("anna", sample["CreatedBy"]);
			Assert.Equal(true, sample["Manual"]);
			Assert.Equal("urgent", fieldValue(data, setId, "Priority", "Comment"));

			// The edit names the existing set. Its TableType decides where each value goes:
			// Duration goes to the Sample row and the others to Field rows.
			EditedDataDescriptorCollection edit = new EditedDataDescriptorCollection(setId, "bob", sampleTime) { Comment = "fix" };
			edit.Add(new EditedDataDescriptor(setId, -1, "Topic", "Gate valve", TableType.Field, false));
			edit.Add(new EditedDataDescriptor(setId, -1, "Memo", "new note", TableType.Field, true));
			edit.Add(new EditedDataDescriptor(setId, -1, "Duration", 30, TableType.Sample, false));
			point.UpdateSampleData(edit);

			data = read(project);
			Assert.Equal("Gate valve", fieldValue(data, setId, "Topic"));
			Assert.Equal("new note", fieldValue(data, setId, "Memo"));
			Assert.Equal(30, data.Tables["Sample"].Rows.Find(setId)["Duration"]);
			// The edited Topic field is expected to carry an AuditLogHandle afterwards.
			Assert.NotNull(fieldValue(data, setId, "Topic", "AuditLogHandle"));
		}

		[Fact]
		public void DataManagerUpdatesOrCreatesBySampleTime()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			int setId = point.Capture(sampleTime, TimeSpan.Zero, new Hashtable { { "Topic", "Pump" } });
			KnowledgeDataManager manager = (KnowledgeDataManager)DataRepository.GetDataRepository(project).GetService(typeof(KnowledgeDataManager));

			// This submission has the same time as the captured sample, so it updates that sample.
			// The one an hour later matches no sample and creates one with Duration 0.
			UpdateReportingPointDataSubmission update = new UpdateReportingPointDataSubmission("Area.Line1", sampleTime);
			update.Values["Topic"] = new DataSubmissionValue("Topic", "Motor");
			update.Values["Priority"] = new DataSubmissionValue("Priority", "Low");
			manager.ProcessDataSubmission(update);
			UpdateReportingPointDataSubmission later = new UpdateReportingPointDataSubmission("Area.Line1", sampleTime.AddHours(1));
			later.Values["Topic"] = new DataSubmissionValue("Topic", "Belt");
			manager.ProcessDataSubmission(later);
			// A KnowledgeDataSubmission carries its own duration, and 5 seconds is stored as 5.
			manager.ProcessDataSubmission(new KnowledgeDataSubmission("Area.Line1", sampleTime.AddHours(2), "tag", 1000, false, new Hashtable { { "Topic", "Fan" } }, TimeSpan.FromSeconds(5)));

			DataSet data = read(project);
			Assert.Equal("Motor", fieldValue(data, setId, "Topic"));
			Assert.Equal("Low", fieldValue(data, setId, "Priority"));
			DataRow created = data.Tables["Sample"].Select().Single(r => (DateTime)r["SampleDateTime"] == sampleTime.AddHours(1));
			Assert.Equal("Belt", fieldValue(data, (int)created["SetId"], "Topic"));
			Assert.Equal(0, created["Duration"]);
			DataRow named = data.Tables["Sample"].Select().Single(r => (DateTime)r["SampleDateTime"] == sampleTime.AddHours(2));
			Assert.Equal("Fan", fieldValue(data, (int)named["SetId"], "Topic"));
			Assert.Equal(5, named["Duration"]);

			// A plain ReportingPointDataSubmission is rejected with
			// DataDeliveryInvalidSubmissionException.
			Assert.Throws<DataDeliveryInvalidSubmissionException>(() => manager.ProcessDataSubmission(new ReportingPointDataSubmission("Area.Line1")));
		}

		[Fact]
		public void AFailedInsertLeavesNoSample()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			EditedDataDescriptorCollection insert = new EditedDataDescriptorCollection(-1, "anna", sampleTime);
			insert.Add(new EditedDataDescriptor(-1, -1, "Location", "Area.Line1", TableType.Sample, true));
			insert.Add(new EditedDataDescriptor(-1, -1, "SampleDateTime", sampleTime, TableType.Sample, true));
			// An EquipmentId value with TableType.Equipment makes the insert throw. The empty
			// Sample table afterwards shows that the Location and SampleDateTime values were not
			// kept either.
			insert.Add(new EditedDataDescriptor(-1, -1, "EquipmentId", "E1", TableType.Equipment, true));
			Assert.Throws<NotSupportedException>(() => point.InsertSampleData(insert));
			Assert.Equal(0, read(project).Tables["Sample"].Rows.Count);
		}

		[Fact]
		public void ReadingPivotsIdAndTargetFields()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			// "Level.Target" is captured as its own key, but it is read back folded into the
			// TargetValue column of the "Level" row.
			int setId = point.Capture(sampleTime, TimeSpan.Zero, new Hashtable { { "Batch", "B7" }, { "Level", "3" }, { "Level.Target", "5" } });
			KnowledgeDataManager manager = (KnowledgeDataManager)DataRepository.GetDataRepository(project).GetService(typeof(KnowledgeDataManager));
			FieldDescriptorCollection descriptors = new FieldDescriptorCollection();
			// A descriptor with FieldType "ID" turns Batch into a column, filled with "B7" on
			// every Field row of the set.
			descriptors.Add(new FieldDescriptor("Batch", typeof(string)) { FieldType = "ID" });

			DataTable fields = manager.GetData(descriptors).Tables["Field"];
			Assert.DoesNotContain(fields.Select(), r => (string)r["Field"] == "Level.Target");
			DataRow level = fields.Select().Single(r => (string)r["Field"] == "Level");
			Assert.Equal("5", level["TargetValue"]);
			Assert.Equal("B7", level["Batch"]);
			Assert.True(fields.Select().All(r => (int)r["SetId"] == setId));
		}

		[Fact]
		public void ViewsOfferTheDiaryAndRunningDocuments()
		{
			Project project;
			KnowledgeReportingPoint point = newPoint(out project);
			Library library = (Library)point.Items["Library"];
			library.AddDocument();
			((Knowledge.Server.Document)library.Items["Knowledge Document"]).URL = "http://intranet/sop.html";
			ApplicationsFolder area = (ApplicationsFolder)point.Parent;
			KnowledgeViews provider = new KnowledgeViews(ModuleDescriptor.GetModuleDescriptor(typeof(KnowledgeReportingPoint)));

			List<ViewDescriptor> views = new List<ViewDescriptor>();
			provider.FillViewDescriptors(new ViewDescriptorProviderContext(area, ViewDescriptorProviderMode.Live), views);
			// While the project is not running, Live mode offers no views.
			Assert.Empty(views);

			project.IsRunning = true;
			// Once the project runs, the diary view comes first, followed by one document view
			// carrying the document's URL.
			provider.FillViewDescriptors(new ViewDescriptorProviderContext(area, ViewDescriptorProviderMode.Live), views);
			Assert.Equal(2, views.Count);
			ReportingPointViewDescriptor diary = (ReportingPointViewDescriptor)views[0];
			Assert.Equal("Knowledge.DiaryView", diary.Name);
			Assert.Equal("Torleren.Vellelia.Knowledge.Client.DiaryView", diary.ViewType);
			Assert.Equal("Area.Line1", diary.ReportingPointName);
			DocumentViewDescriptor document = (DocumentViewDescriptor)views[1];
			Assert.Equal("Area.Line1.Library.Knowledge Document", document.Name);
			Assert.Equal("http://intranet/sop.html", document.Url);
			Assert.Equal("Torleren.Vellelia.Knowledge.Client.DocumentView", document.ViewType);

			// Authorization now denies the Diary. In DefinitionData mode only the document view is
			// left.
			project.Authorization = (item, right) => !(item is Diary);
			views.Clear();
			provider.FillViewDescriptors(new ViewDescriptorProviderContext(area, ViewDescriptorProviderMode.DefinitionData), views);
			Assert.IsType<DocumentViewDescriptor>(views.Single());
		}
	}
}
