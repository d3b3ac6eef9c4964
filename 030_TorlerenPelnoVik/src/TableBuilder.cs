using System.Data;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Prepares a table for a new scan: the table is closed while its arrays are emptied and
		/// evaluated once, so that Select expressions restart their counters, then opened again
		/// on its first record.
		/// </summary>
		internal class TableInitializer : VisitorBase
		{
			public override bool StartVisitTable(TableSection aTable)
			{
				EvaluateAttributes(aTable);
				if (aTable.IsOpen)
				{
					aTable.DataInfo.mDataAccessor.Close();
				}
				return true;
			}

			public override void EndVisitTable(TableSection aTable)
			{
				aTable.DataInfo.mDataAccessor.Open();
			}

			public override void StartVisitArray(ArraySection anArray)
			{
				if (string.Empty != anArray.Definition)
				{
					anArray.RemoveElements();
					EvaluateElement(anArray);
				}
			}
		}

		/// <summary>
		/// Visits a table once per record: its fields take the values of the record, then its
		/// strings, calculators and arrays are evaluated (a Select array gathers the record when
		/// it passes the filter). Field values also feed the hash when one is given.
		/// </summary>
		internal class TableBuilder : VisitorBase
		{
			private HashData mHashData;

			public TableBuilder(HashData aHashData)
			{
				mHashData = aHashData;
			}

			public DataRow CurrentRow { get; set; }

			public override void StartVisitField(FieldElement aField)
			{
				string name = aField.Name.ToLowerInvariant();
				EvaluateAttributes(aField);
				string value = CurrentRow.Table.Columns.Contains(name) ? CurrentRow[name].ToString().Trim() : string.Empty;
				aField.Definition = value;
				aField.Expression = new Literal(value);
				EvaluateElement(aField);
				if (null != mHashData)
				{
					mHashData.AddData(name, value);
				}
			}

			public override void StartVisitString(StringElement anStr)
			{
				EvaluateAttributes(anStr);
				EvaluateElement(anStr);
			}

			public override void StartVisitCalculator(CalculatorElement aCalculator)
			{
				EvaluateAttributes(aCalculator);
				EvaluateElement(aCalculator);
			}

			public override void StartVisitArray(ArraySection anArray)
			{
				EvaluateAttributes(anArray);
				if (string.Empty != anArray.Definition)
				{
					EvaluateElement(anArray);
				}
			}
		}
	}
}
