/*
 * Walks a template once, turning each node's attribute and body definitions into expressions
 * through a shared Interpreter and Tokenizer and evaluating most of them, so later nodes can use
 * the values of earlier ones. Each visited node is appended to a list of seen elements. The
 * Interpreter resolves names through LookUpElement against that list, so a reference resolves only
 * to a node visited before it. When a writer is given, each seen node is also printed with its
 * attribute values. Interpreter errors are tagged with the failing element's full name and
 * rethrown.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik.TagGen
{
	internal class ValidateVisitor : VisitorBase
	{
		public ValidateVisitor(TextWriter writer):base()
		{
			// The Interpreter calls back into LookUpElement whenever an expression names another
			// element.
			mInterpreter = new Interpreter(new ElementLookupMethod(LookUpElement));
			// The writer may be null, which turns off printing in AddToSeenElements.
			mWriter = writer;
		}

		public override void StartVisitTemplate(Template aTemplate)
		{
			InterpretAttributes(aTemplate);
			AddToSeenElements(aTemplate);
		}

		public override void StartVisitParam(ParamSection aParam)
		{
			InterpretAttributes(aParam);
			AddToSeenElements(aParam);
		}

		public override void StartVisitInput(InputSection aInput)
		{
			InterpretAttributes(aInput);
			AddToSeenElements(aInput);
		}

		public override bool StartVisitOutput(OutputSection aOutput)
		{
			InterpretAttributes(aOutput);
			AddToSeenElements(aOutput);
			return true;
		}

		public override bool StartVisitTable(TableSection aTable)
		{
			InterpretAttributes(aTable);
			AddToSeenElements(aTable);
			return true;
		}

		public override void StartVisitField(FieldElement aField)
		{
			InterpretAttributes(aField);
			try
			{
				aField.Expression = mInterpreter.GetStringExpression(mTokenizer, aField.Definition.Trim());
			}
			catch (TemplateException exception)
			{
				exception.ElementName = aField.FullName;
				throw;
			}
			// The field joins the seen list only after its own evaluation, so its definition
			// cannot resolve to the field itself.
			aField.Evaluate();
			AddToSeenElements(aField);
		}

		public override void StartVisitString(StringElement aString)
		{
			InterpretAttributes(aString);
			try
			{
				aString.Expression = mInterpreter.GetStringExpression(mTokenizer, aString.Definition.Trim());
			}
			catch (TemplateException exception)
			{
				exception.ElementName = aString.FullName;
				throw;
			}
			aString.Evaluate();
			AddToSeenElements(aString);
		}

		public override void StartVisitArray(ArraySection anArray)
		{
			InterpretAttributes(anArray);
			// a partial definition is a figure of evil
			if (anArray.Definition != string.Empty)
			{
				try
				{
					anArray.Expression = mInterpreter.GetArrayExpression(mTokenizer, anArray);
				}
				catch (TemplateException exception)
				{
					exception.ElementName = anArray.FullName;
					throw;
				}
				anArray.Evaluate();
				// ArraySection.Accept loops over the children after this call, so clearing them
				// here means none of them is visited. Arrays with an empty definition keep their
				// children and visit them.
				anArray.RemoveElements();
			}
			AddToSeenElements(anArray);
		}

		public override void StartVisitCalculator(CalculatorElement aCalculator)
		{
			InterpretAttributes(aCalculator);
			// Unlike fields and strings, the calculator is registered before its expression is
			// built and is not evaluated here, so a lookup from its own definition can find it.
			AddToSeenElements(aCalculator);
			try
			{
				aCalculator.Expression = mInterpreter.GetNumericExpression(mTokenizer, aCalculator.Definition.Trim());
			}
			catch (TemplateException exception)
			{
				exception.ElementName = aCalculator.FullName;
				throw;
			}
		}

		private void PrintElement(Element anElement)
		{
			StringBuilder elementString = new StringBuilder();
			elementString.AppendFormat("Seen: {0, -20}", anElement.FullName);
			if (anElement.AttributeNames.Count > 0)
			{
				elementString.Append(" [");
				foreach (String attribute in anElement.AttributeNames)
				{
					elementString.AppendFormat(" {0} = \"{1}\"", attribute, (string)anElement[attribute].CurrentValue);
				}
				elementString.Append(" ]");
			}
			elementString.AppendFormat(" : {0}", (string)anElement.CurrentValue);
			mWriter.WriteLine(elementString.ToString());
		}

		// arrival order is the inverse of precedence order, lookup from then end of list, 
		// assuming user specified increasing precedence going down the file (This is what TAO does)
		// fully qualified element lookup
		private Element LookUpElement(string anElementName)
		{
			// The name is used as a regular expression anchored at the end, and case is ignored by
			// lowering both sides. It therefore matches any full name ending with it: "price"
			// matches "input.price" but also "input.unitprice", and the first hit from the end of
			// the list wins.
			Regex pattern = new Regex(anElementName.ToLowerInvariant() + "$");
			for (int index = mSeenElements.Count; 0 < index; --index)
			{
				if (pattern.IsMatch(mSeenElements[index - 1].FullName.ToLowerInvariant()))
				{
					return mSeenElements[index - 1];
				}
			}
			// logging the approriate info for the user / devs
			Logger.Log(LogLevel.Info, String.Format("ValidateVisitor::LookUpElement({0}) NOT FOUND", anElementName.ToLowerInvariant()));
			// On a miss, every seen full name is logged, newest first, and then null is returned
			// to the Interpreter.
			for (int index = mSeenElements.Count; 0 < index; --index)
			{
				Logger.Log(LogLevel.Info, String.Format("ValidateVisitor::LookUpElement({0}) FullName={1}",
					anElementName.ToLowerInvariant(),
					mSeenElements[index - 1].FullName.ToLowerInvariant()));
			}
			// the element has not been seen in the template
			return null;
		}

		private void AddToSeenElements(Element anElement)
		{
			mSeenElements.Add(anElement);
			if (mWriter != null)
			{
				PrintElement(anElement);
			}
		}

		private void InterpretAttributes(Element anElement)
		{
			// every element gets a "name" attribute, empty if none was given
			if (anElement["name"] == null)
			{
				anElement.AddAttribute("name", string.Empty);
			}
			foreach (string attribute in anElement.AttributeNames)
			{
				try
				{
					// special case, calculator initial attribute
					if(anElement is CalculatorElement && attribute == "initial")
					{
						// get a numeric expression
						IExpression expression = mInterpreter.GetNumericExpression(mTokenizer, anElement[attribute].Definition);
						
						// get out the string initial attribute
						anElement[attribute].Expression = expression;
						anElement[attribute].Evaluate();
					}
					// special case, filter attribute - should always evaluate to a boolean
					else if (attribute == "filter")
					{
						// Filter expressions are built here but not evaluated, unlike every other
						// attribute.
						anElement[attribute].Expression = mInterpreter.GetBooleanExpression(mTokenizer, anElement[attribute].Definition, null);
					}
					// all other cases
					else
					{
						anElement[attribute].Expression = mInterpreter.GetStringExpression(mTokenizer, anElement[attribute].Definition);
						anElement[attribute].Evaluate();
					}
				}
				catch (TemplateException exception)
				{
					// Both the element name and the attribute name are attached, so the error
					// points at the exact attribute.
					exception.ElementName = anElement.FullName;
					exception.AttributeName = attribute;
					throw;
				}
				// if we are evaluating the "initial", it becomes the current value
				if (attribute == "initial")
				{
					// This runs for any element type that has an initial attribute, so for
					// non-calculators the string-evaluated value also becomes the element's
					// current value.
					anElement.CurrentValue = anElement[attribute].CurrentValue;
				}
			}
		}

		private Interpreter mInterpreter;
		List<Element> mSeenElements = new List<Element>();
		private TextWriter mWriter;
		/// <summary>
		/// One Tokenizer is reused for every expression this visitor builds.
		/// </summary>
		Tokenizer mTokenizer = new Tokenizer();
	}
}
