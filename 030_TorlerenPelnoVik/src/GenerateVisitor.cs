using System;
using System.Collections.Generic;
using System.Data;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Visitor class responsible for building the output tables.
		/// </summary>
		internal class GenerateVisitor : VisitorBase
		{
			#region Private attributes

			private DataRow mCurrentInputRow;
			private DataRow mCurrentOutputRow;
			private Dictionary<string, DataInfo> mOutputDataInfos;
			private bool mVisitingInputSection;
			private bool mProducedOutput;
			private bool mIsInputHashRequired;
			private HashData mHashData;

			#endregion Private attributes

			#region Constructors

			public GenerateVisitor(Dictionary<string, DataInfo> anOutputDataInfos)
			{
				mOutputDataInfos = anOutputDataInfos;
				mHashData = new HashData();
			}

			#endregion Constructors

			#region Public properties

			public DataRow InputRow
			{
				set { mCurrentInputRow = value; }
			}

			public bool HasProducedOutput
			{
				get { return mProducedOutput; }
			}

			#endregion Public properties

			#region IVisitor Members

			/// <summary>
			/// Cleared per input row; the engine reads it after each Accept to count productive
			/// rows.
			/// </summary>
			public override void StartVisitTemplate(Template aTemplate)
			{
				mProducedOutput = false;

				// Evaluate any element attributes
				// Note: Nothing else to do for element since it is
				//       handled by the input/output sections
				EvaluateAttributes(aTemplate);
			}

			public override void StartVisitParam(ParamSection aParam)
			{
				// Evaluate any element attributes
				EvaluateAttributes(aParam);
			}

			public override void StartVisitInput(InputSection aInput)
			{
				mVisitingInputSection = true;

				// Evaluate any element attributes before accessing them
				EvaluateAttributes(aInput);

				// Initialize the hashing process
				mIsInputHashRequired = (bool)aInput["hash"].CurrentValue;
				if (mIsInputHashRequired)
				{
					mHashData.Initialize();
				}
			}

			public override void EndVisitInput(InputSection aInput)
			{
				mVisitingInputSection = false;

				if (mIsInputHashRequired)
				{
					// Finalize the hashing process
					aInput.Definition = "";
					aInput.CurrentHash = mHashData.HashValue;
				}
			}

			public override bool StartVisitOutput(OutputSection aOutput)
			{
				// Evaluate any element attributes before accessing them
				EvaluateAttributes(aOutput);

				// Allocate a new row in our output data table
				mCurrentOutputRow = mOutputDataInfos[aOutput.Name].mGeneratedData.NewRow();

				// If the filter attribute is specified check to see if the current input row should be processed, skipping otherwise.
				return (bool)aOutput["filter"].CurrentValue;
			}

			public override void EndVisitOutput(OutputSection aOutput)
			{
				// Check the filter attribute to see if the current input row should be added to the output table
				if ((bool)aOutput["filter"].CurrentValue)
				{
					try
					{
						mOutputDataInfos[aOutput.Name].mGeneratedData.Rows.Add(mCurrentOutputRow);
						mProducedOutput = true;	// if we got here, at least on output row has been added
					}
					catch (ArgumentException anArgException)
					{
						string msg = string.Format("{0} (Output:[{1}], File:[{2}])", anArgException.Message, aOutput.Name, (string)aOutput["file"].CurrentValue);
						// Add throws ArgumentException for constraint problems such as a duplicate
						// key; it is rethrown with the output name and file for the log.
						throw new DataAccessorException(msg, anArgException.InnerException);
					}
				}
			}

			public override bool StartVisitTable(TableSection aTable)
			{
				// Evaluate any element attributes before accessing them
				EvaluateAttributes(aTable);
				// Check the filter attribute to see if the current input row should be processed, skipping otherwise.
				if ((bool)aTable["filter"].CurrentValue)
				{
					BuildTable(aTable);
				}

				// Always return false so that the Accept method doesn't traverse
				// the children of this element (which we should have done via
				// BuildTable)
				return false;
			}

			public override void StartVisitField(FieldElement aField)
			{
				// Column lookups use the lower-case field name, so output columns must use
				// lower-case names.
				string name = aField.Name.ToLowerInvariant();

				// Evaluate any element attributes before accessing them
				EvaluateAttributes(aField);

				// If we are in the input section, need to: update the element value
				// using the input row and add data to the hash element for this row
				// otherwise we're in the output section, so we need to set the
				// output data
				if (mVisitingInputSection)
				{
					string inputValue = string.Empty;
					// A column missing from the input row yields an empty value instead of an
					// error.
					if (mCurrentInputRow.Table.Columns.Contains(name))
					{
						inputValue = mCurrentInputRow[name].ToString().Trim();
					}
					aField.Definition = inputValue;
					aField.Expression = new Literal(inputValue);
				}
				EvaluateElement(aField);

				if (mVisitingInputSection && mIsInputHashRequired)
				{
					// Hash data is added after evaluation, so it uses the evaluated value.
					mHashData.AddData(name, (string)aField.CurrentValue);
				}

				if (!mVisitingInputSection)
				{
					mCurrentOutputRow[name] = (string)aField.CurrentValue;
				}
			}

			public override void StartVisitString(StringElement aString)
			{
				// Evaluate any element attributes before accessing them
				EvaluateAttributes(aString);

				EvaluateElement(aString);
			}

			public override void StartVisitArray(ArraySection aArray)
			{
				// Evaluate any element attributes before accessing them
				EvaluateAttributes(aArray);

				if (String.Empty != aArray.Definition)
				{
					EvaluateElement(aArray);
				}
			}

			public override void StartVisitCalculator(CalculatorElement aCalculator)
			{
				// Evaluate any element attributes before accessing them
				EvaluateAttributes(aCalculator);

				EvaluateElement(aCalculator);
			}

			#endregion IVisitor Members

			private void BuildTable(TableSection aTable)
			{
				// Tables not in use are never read.
				if (aTable.IsInUsed)
				{
					TableInitializer tableInitializer = new TableInitializer();
					aTable.Accept(tableInitializer);

					// Rows from tables inside the input section also feed the input hash when
					// hashing is on.
					TableBuilder tableBuilder = new TableBuilder(mVisitingInputSection && mIsInputHashRequired ? mHashData : null);
					IDataAccessor dataAccessor = aTable.DataInfo.mDataAccessor;
					
					// Scan over the data
					while (dataAccessor.Read())
					{
						tableBuilder.CurrentRow = dataAccessor.GetCurrentRecord();
						aTable.Accept(tableBuilder);
					}
				}
			}
		}
	}
}
