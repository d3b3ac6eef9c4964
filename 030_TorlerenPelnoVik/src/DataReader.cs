/*
 * A template visitor that turns each section into the data it reads or writes. Start methods
 * evaluate the section's attributes and collect its fields into mFields, and End methods build the
 * section's DataInfo with a DbfDataAccessor over those fields. The input's DataInfo goes into
 * mInputDataInfo, and table DataInfos are appended there and also hung on the section. Output
 * DataInfos are stored in mOutputDataInfo by section name, with a generated table whose columns
 * carry the load, key, pattern and link properties that later steps read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Reads the tables that the template names (input, tables, outputs) from the data path
		/// and prepares the generated table of each output: one text column per output field,
		/// the key fields (the output's "key" attribute, comma separated) as primary key.
		/// </summary>
		internal class DataReader : VisitorBase
		{
			private InputDataInfo mInputDataInfo;
			private OutputDataInfo mOutputDataInfo;
			private string mDataPath;
			private List<FieldElement> mFields;
			/// <summary>
			/// Holds the field list of the enclosing section while a table collects its own, so
			/// fields visited after a nested table still land in the outer list.
			/// </summary>
			private Stack<List<FieldElement>> mOuterFields = new Stack<List<FieldElement>>();

			public DataReader(InputDataInfo anInputDataInfo, OutputDataInfo anOutputDataInfo, string aDataPath)
			{
				mInputDataInfo = anInputDataInfo;
				mOutputDataInfo = anOutputDataInfo;
				mDataPath = aDataPath;
			}

			public override void StartVisitParam(ParamSection aParameter)
			{
				EvaluateAttributes(aParameter);
			}

			public override void StartVisitString(StringElement anStr)
			{
				EvaluateAttributes(anStr);
			}

			public override void StartVisitInput(InputSection anInput)
			{
				EvaluateAttributes(anInput);
				// StartVisitField adds each field visited until EndVisitInput to this list.
				mFields = new List<FieldElement>();
			}

			public override void EndVisitInput(InputSection anInput)
			{
				mInputDataInfo.mInputDataInfo = new DataInfo();
				// No key columns are passed, so this accessor's KeyOf gives an empty key for every
				// record.
				mInputDataInfo.mInputDataInfo.mDataAccessor = createAccessor(anInput, mFields.Select(f => f.Name), new string[0]);
			}

			public override bool StartVisitTable(TableSection aTable)
			{
				EvaluateAttributes(aTable);
				mOuterFields.Push(mFields);
				mFields = new List<FieldElement>();
				return true;
			}

			public override void EndVisitTable(TableSection aTable)
			{
				aTable.DataInfo = new DataInfo();
				aTable.DataInfo.mDataAccessor = createAccessor(aTable, mFields.Select(f => f.Name), new string[0]);
				mInputDataInfo.mTableDataInfos.Add(aTable.DataInfo);
				// Restores the enclosing list pushed in StartVisitTable; every StartVisitTable
				// must be paired with this pop.
				mFields = mOuterFields.Pop();
			}

			public override bool StartVisitOutput(OutputSection anOutput)
			{
				EvaluateAttributes(anOutput);
				mFields = new List<FieldElement>();
				return true;
			}

			public override void EndVisitOutput(OutputSection anOutput)
			{
				// The key attribute is split on commas, with empty entries dropped and each name
				// trimmed and lower-cased to match the lower-cased column names; for example "
				// Tag, Area ,," gives ["tag", "area"].
				string[] keys = ((string)anOutput[ElementAttribute.Key].CurrentValue)
					.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim().ToLowerInvariant()).ToArray();
				if (0 == keys.Length)
				{
					throw new InformationException(string.Format(Localised.NoKeyDefinedInSection, anOutput.FullName));
				}

				DataTable generated = new DataTable(anOutput.Name);
				List<string> loaded = new List<string>();
				foreach (FieldElement field in mFields)
				{
					string name = field.Name.ToLowerInvariant();
					DataColumn column = generated.Columns.Add(name, typeof(string));
					// Only loaded fields and key fields are passed to the accessor, so only these
					// can become its relevant fields and be compared or written.
					bool load = field[ElementAttribute.Load].CurrentValue;
					column.ExtendedProperties[ColumnProperty.LoadFlag] = load;
					column.ExtendedProperties[ColumnProperty.KeyFlag] = keys.Contains(name);
					field.EvaluatePattern();
					column.ExtendedProperties[ColumnProperty.ValuePattern] = (string)field.CurrentPattern;
					// A field holding a data hash links the record to the input data it was
					// generated from; unlinking blanks it.
					if (0 <= field.Definition.IndexOf("DataHash(", StringComparison.OrdinalIgnoreCase))
					{
						column.ExtendedProperties[ColumnProperty.Value] = string.Empty;
					}
					if (load || keys.Contains(name))
					{
						loaded.Add(name);
					}
				}

				// This check runs before the primary key is set, since Columns[k] is null for a
				// key that names no output field.
				string unknownKey = keys.FirstOrDefault(k => !generated.Columns.Contains(k));
				if (null != unknownKey)
				{
					throw new InformationException(string.Format(Localised.ErrorUnknownKeyFields, unknownKey, anOutput.FullName));
				}
				generated.PrimaryKey = keys.Select(k => generated.Columns[k]).ToArray();

				DataInfo info = new DataInfo();
				info.mGeneratedData = generated;
				info.mKeyColumns = keys;
				info.mDataAccessor = createAccessor(anOutput, loaded, keys);
				// The accessor keeps only the names its table has, so a loaded field missing from
				// the table shows up here.
				string missing = loaded.FirstOrDefault(f => !info.mDataAccessor.RelevantFields.Contains(f));
				if (null != missing)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorGeneratedColumns, missing, anOutput.FullName, info.mDataAccessor.DataSource));
				}
				// The records of the template are those whose key matches the pattern of the key
				// fields, where parameters stand as their values and anything else as a wildcard.
				info.mGroupKey = string.Join("\t", keys.Select(k => (string)generated.Columns[k].ExtendedProperties[ColumnProperty.ValuePattern]));
				// Dictionary.Add throws if two outputs have the same name.
				mOutputDataInfo.mOutputDataInfos.Add(anOutput.Name, info);
			}

			public override void StartVisitField(FieldElement aField)
			{
				EvaluateAttributes(aField);
				mFields.Add(aField);
			}

			private IDataAccessor createAccessor(Element aSection, IEnumerable<string> aFieldNames, IEnumerable<string> aKeyColumns)
			{
				string file = aSection[ElementAttribute.File].CurrentValue;
				if (string.IsNullOrEmpty(file))
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDANoDataSource, aSection.FullName));
				}
				// With no data path, the file attribute is used as the path unchanged.
				string path = string.IsNullOrEmpty(mDataPath) ? file : Path.Combine(mDataPath, file);
				return new DbfDataAccessor(path, aFieldNames, aKeyColumns);
			}
		}
	}
}
