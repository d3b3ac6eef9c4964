using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SocialExplorer.IO.FastDBF;
using Torleren.PelnoVik.TagGen;

namespace TagGen.Tests
{
	/// <summary>
	/// A data folder of its own per test, with dBASE tables and templates written into it, as the
	/// native tool finds them in a project folder.
	/// </summary>
	internal sealed class Workspace : IDisposable
	{
		private static readonly Encoding theEncoding = Encoding.GetEncoding(1252);

		public Workspace()
		{
			Folder = Path.Combine(Path.GetTempPath(), "taggen-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
		}

		public string Folder { get; }

		public string PathOf(string aName)
		{
			return Path.Combine(Folder, aName);
		}

		public string Write(string aName, string aText)
		{
			File.WriteAllText(PathOf(aName), aText);
			return PathOf(aName);
		}

		/// <summary>Writes a table of character fields: "NAME:10" per field, then rows.</summary>
		public void Table(string aName, string[] aFields, params string[][] aRows)
		{
			DbfFile file = new DbfFile(theEncoding);
			file.Open(PathOf(aName), FileMode.Create);
			foreach (string field in aFields)
			{
				string[] parts = field.Split(':');
				file.Header.AddColumn(new DbfColumn(parts[0], DbfColumn.DbfColumnType.Character, int.Parse(parts[1]), 0));
			}
			foreach (string[] row in aRows)
			{
				DbfRecord record = new DbfRecord(file.Header);
				for (int i = 0; i < row.Length; i++)
				{
					record[i] = row[i];
				}
				file.Write(record);
			}
			file.Close();
		}

		/// <summary>The records of a table, each as its fields joined by '|'.</summary>
		public List<string> Rows(string aName)
		{
			List<string> rows = new List<string>();
			DbfFile file = new DbfFile(theEncoding);
			file.Open(PathOf(aName), FileMode.Open);
			DbfRecord record = new DbfRecord(file.Header);
			while (file.ReadNext(record))
			{
				if (!record.IsDeleted)
				{
					string[] values = new string[file.Header.ColumnCount];
					for (int i = 0; i < values.Length; i++)
					{
						values[i] = record[i];
					}
					rows.Add(string.Join("|", values));
				}
			}
			file.Close();
			return rows;
		}

		/// <summary>
		/// Validates the template and runs it in the given mode with this folder as data path,
		/// logging at Verbose into log.txt; returns false with the log as message on failure.
		/// </summary>
		public bool Run(Engine anEngine, string aTemplate, ProcessMode aMode, out string rLog)
		{
			anEngine.DataPath = Folder;
			anEngine.SetLogInfo(PathOf("log.txt"), LogLevel.Verbose);
			bool result = anEngine.Run(Write("template.xml", aTemplate), aMode);
			anEngine.Dispose();
			rLog = File.ReadAllText(PathOf("log.txt"));
			return result;
		}

		/// <summary>
		/// A template with parameter area=A1, input "in" on equip.dbf and output "vars" on
		/// variable.dbf keyed by tag; the given XML goes into the input and the output.
		/// </summary>
		public static string Template(string anInput, string anOutput, string anOutputAttributes = "", string anInputAttributes = "")
		{
			return string.Format(@"<?xml version=""1.0""?>
<template name=""t"" desc=""Test template"">
  <param name=""p""><string name=""area"" desc=""Plant area"">A1</string></param>
  <input name=""in"" file=""equip.dbf"" {3}>
    <field name=""name""/>
    <field name=""type""/>
    {0}
  </input>
  <output name=""vars"" file=""variable.dbf"" key=""tag"" {2}>
    {1}
  </output>
</template>", anInput, anOutput, anOutputAttributes, anInputAttributes);
		}

		public void Dispose()
		{
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}
}
