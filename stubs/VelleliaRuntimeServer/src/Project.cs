// Stand-in for the project that the Vellelia runtime server serves (see RuntimeServer.cs).
// Its data are three tables: Item (ID, ParentID, Name), Property (ItemID, Name, Value, Source:
// the property of the same item whose history feeds it) and Permission (ItemID, Operation).
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;

using Microsoft.CSharp;
using Torleren.Common.UpgradeServices;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Remoting;
using Torleren.Vellelia.Runtime.Remoting.Scripting;

namespace VelleliaRuntimeServer
{
	public sealed partial class Project : MarshalByRefObject, IServerProject
	{
		readonly object sync = new object();
		readonly string projectFile;
		readonly Hashtable properties = new Hashtable();
		readonly Security security;
		ProjectDataSet data;

		public Project(string projectFile)
		{
			this.projectFile = projectFile;
			data = createData();
			if (projectFile != null && File.Exists(projectFile))
				data.ReadXml(projectFile, XmlReadMode.IgnoreSchema);
			data.AcceptChanges();
			properties["State"] = "Stopped";
			security = new Security(this);
		}

		static ProjectDataSet createData()
		{
			ProjectDataSet data = new ProjectDataSet();
			DataTable item = data.Tables.Add("Item");
			item.PrimaryKey = new[] { item.Columns.Add("ID", typeof(Guid)) };
			item.Columns.Add("ParentID", typeof(Guid));
			item.Columns.Add("Name", typeof(string));
			DataTable property = data.Tables.Add("Property");
			property.PrimaryKey = new[] { property.Columns.Add("ItemID", typeof(Guid)), property.Columns.Add("Name", typeof(string)) };
			property.Columns.Add("Value", typeof(string));
			property.Columns.Add("Source", typeof(string));
			DataTable permission = data.Tables.Add("Permission");
			permission.PrimaryKey = new[] { permission.Columns.Add("ItemID", typeof(Guid)), permission.Columns.Add("Operation", typeof(string)) };
			return data;
		}

		internal DataRow[] Select(string table, string filter)
		{
			lock (sync)
				return data.Tables[table].Select(filter);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Start(RunContext runContext)
		{
			lock (sync)
			{
				properties["State"] = "Running";
				properties["RunContext"] = runContext;
			}
			Trace(System.Diagnostics.TraceLevel.Info, "Project started ({0}).", runContext);
			foreach (DataRow item in data.Tables["Item"].Select())
				Start((Guid)item["ID"]);
		}

		public void Stop(RunContext runContext)
		{
			foreach (DataRow item in data.Tables["Item"].Select())
				Stop((Guid)item["ID"]);
			lock (sync)
				properties["State"] = "Stopped";
			Trace(System.Diagnostics.TraceLevel.Info, "Project stopped ({0}).", runContext);
		}

		/// <summary>
		/// Compiles the source files with the C# compiler and reports each error at the item,
		/// property and line of the snippet that holds it.
		/// </summary>
		public CodeCompileResults ValidateScript(SourceFileCollection sourceFiles, string codeReferences)
		{
			string directory = Path.Combine(Path.GetTempPath(), "VelleliaScripts", Guid.NewGuid().ToString("N"));
			CompilerParameters parameters = new CompilerParameters();
			parameters.OutputAssembly = Path.Combine(directory, "Script.dll");
			foreach (string reference in (codeReferences ?? "").Split(';'))
			{
				if (reference.Trim().Length > 0)
					parameters.ReferencedAssemblies.Add(reference.Trim());
			}

			CompilerResults results;
			using (CSharpCodeProvider provider = new CSharpCodeProvider())
				results = provider.CompileAssemblyFromFile(parameters, sourceFiles.PersistSourceFiles(directory));

			CodeCompileErrorCollection errors = new CodeCompileErrorCollection();
			foreach (CompilerError error in results.Errors)
			{
				SourceFile file = error.FileName.Length > 0 ? sourceFiles[Path.GetFileName(error.FileName)] : null;
				int line = Math.Max(error.Line, 0);
				CodeSnippet snippet = null;
				if (file != null && line > 0)
					snippet = file.FindCodeSnippet(line, out line);
				errors.Add(new CodeCompileError(snippet == null ? null : snippet.ItemFullName, snippet == null ? null : snippet.PropertyName,
					line, Math.Max(error.Column, 0), line, Math.Max(error.Column, 0), error.ErrorText,
					error.ErrorNumber.Length > 0 ? error.ErrorNumber : null, error.IsWarning));
			}

			bool failed = errors.ContainsErrors;
			if (failed)
				Trace(System.Diagnostics.TraceLevel.Warning, "Script validation failed with {0} errors.", errors.Count);
			return new CodeCompileResults(failed ? CodeCompileResult.Failure : CodeCompileResult.Success,
				failed ? null : parameters.OutputAssembly, errors);
		}

		public object GetProperty(string propertyName)
		{
			lock (sync)
				return properties[propertyName];
		}

		public void SetProperty(string propertyName, object value)
		{
			lock (sync)
				properties[propertyName] = value;
		}

		public void Backup(Stream backupStream)
		{
			writeData(backupStream, XmlWriteMode.WriteSchema, Encoding.UTF8);
		}

		public UpgradeResults Restore(Stream restoreStream, bool preservePersistedRuntimeProperties, StringDictionary userSpecifiedUpgradeParameters)
		{
			return readData(restoreStream, preservePersistedRuntimeProperties);
		}

		public void Export(Stream exportStream, Encoding encoding)
		{
			writeData(exportStream, XmlWriteMode.IgnoreSchema, encoding);
		}

		public UpgradeResults Import(Stream importStream, bool preservePersistedRuntimeProperties, StringDictionary userSpecifiedUpgradeParameters)
		{
			return readData(importStream, preservePersistedRuntimeProperties);
		}

		public ISecurity GetSecurity()
		{
			return security;
		}

		/// <summary>
		/// Writes the project data in one piece, so that a stream of the client is called once.
		/// </summary>
		void writeData(Stream stream, XmlWriteMode mode, Encoding encoding)
		{
			MemoryStream buffer = new MemoryStream();
			using (StreamWriter writer = new StreamWriter(buffer, encoding))
			{
				lock (sync)
					data.WriteXml(writer, mode);
			}
			byte[] bytes = buffer.ToArray();
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Replaces the project data with the data read from the stream; without
		/// preservePersistedRuntimeProperties the property values are cleared.
		/// </summary>
		UpgradeResults readData(Stream stream, bool preservePersistedRuntimeProperties)
		{
			// Mono's remoting does not bring back what a client's stream reads into a buffer, so
			// the stream is taken whole when it is a MemoryStream, else byte by byte.
			MemoryStream memory = stream as MemoryStream;
			MemoryStream buffer;
			if (memory != null)
				buffer = new MemoryStream(memory.ToArray());
			else
			{
				buffer = new MemoryStream();
				for (int b = stream.ReadByte(); b >= 0; b = stream.ReadByte())
					buffer.WriteByte((byte)b);
				buffer.Position = 0;
			}

			ProjectDataSet read = createData();
			try
			{
				read.ReadXml(buffer, XmlReadMode.IgnoreSchema);
			}
			catch (System.Xml.XmlException e)
			{
				UpgradeMessageCollection messages = new UpgradeMessageCollection();
				messages.Add(UpgradeMessageLevel.Error, "The project data could not be read: " + e.Message);
				return UpgradeResults.GetFailedResults(messages);
			}
			if (!preservePersistedRuntimeProperties)
			{
				foreach (DataRow row in read.Tables["Property"].Rows)
					row["Value"] = DBNull.Value;
			}
			read.AcceptChanges();
			lock (sync)
				data = read;
			Trace(System.Diagnostics.TraceLevel.Info, "Project data replaced: {0} items.", read.Tables["Item"].Rows.Count);
			return UpgradeResults.GetNotRequiredResults();
		}
	}
}
