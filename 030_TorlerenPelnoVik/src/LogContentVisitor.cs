/*
 * Writes one text line to the supplied TextWriter for each template element it visits. Each line
 * holds the element's type name and every attribute as name = 'value'. Strings, arrays,
 * calculators and fields also get the element's value after a colon. Output and table visits
 * return true, so their children are visited as well.
 */
using System.IO;
using System.Text;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Visitor class to log the values of elements
		/// </summary>
		internal class LogContentVisitor : VisitorBase
		{
			#region Private attributes

			private TextWriter mWriter;

			#endregion Private attributes

			#region Constructors

			public LogContentVisitor(TextWriter aWriter)
			{
				mWriter = aWriter;
			}

			#endregion Constructors

			#region IVisitor Members

			public override void StartVisitParam(ParamSection aParameter)
			{
				mWriter.WriteLine(getElementAttributes(aParameter));
			}

			public override void StartVisitInput(InputSection anInput)
			{
				mWriter.WriteLine(getElementAttributes(anInput));
			}

			public override bool StartVisitOutput(OutputSection anOutput)
			{
				mWriter.WriteLine(getElementAttributes(anOutput));

				return true;
			}

			public override bool StartVisitTable(TableSection aTable)
			{
				mWriter.WriteLine(getElementAttributes(aTable));

				return true;
			}

			public override void StartVisitString(StringElement anStr)
			{
				mWriter.WriteLine("{0, -40} : {1}", getElementAttributes(anStr), (string)anStr.CurrentValue);
			}

			public override void StartVisitArray(ArraySection anArray)
			{
				// Arrays print their Definition text instead of their CurrentValue.
				mWriter.WriteLine("{0, -40} : {1}", getElementAttributes(anArray), anArray.Definition);
			}

			public override void StartVisitCalculator(CalculatorElement aCalculator)
			{
				mWriter.WriteLine("{0, -40} : {1}", getElementAttributes(aCalculator), (string)aCalculator.CurrentValue);
			}

			public override void StartVisitField(FieldElement aField)
			{
				mWriter.WriteLine("{0, -40} : {1}", getElementAttributes(aField), (string)aField.CurrentValue);
			}

			#endregion IVisitor Members

			#region Private methods

			private string getElementAttributes(Element anElement)
			{
				StringBuilder builder = new StringBuilder();

				// The type name is padded to 10 characters, and callers pad this whole text to 40
				// before the value. Longer text is never cut, only shorter text padded.
				builder.AppendFormat("{0,-10} [", anElement.GetType().Name);
				foreach (string name in anElement.AttributeNames)
				{
					builder.AppendFormat(" {0} = '{1}'", name, (string)anElement[name].CurrentValue);
				}
				builder.Append(" ]");

				return builder.ToString();
			}

			#endregion Private methods
		}
	}
}
