using System;
using System.Collections.Generic;


namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	/// Compares a Template containing Params, Inputs, Outputs and Arrays with a Template
	/// slated to be compiled. If the Elements are identical the slated Template is not compiled.
	/// </summary>
	internal class CompareVisitor : VisitorBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public CompareVisitor()
		{
		}

		#region Properties 

		/// <summary>
		/// Whether a difference was found.
		/// </summary>
		public bool FoundDifference
		{
			get
			{
				return mFoundDifferenceInTemplate; 
			}
		}

		#endregion // Properties 


		#region Protected methods 

		/// <summary>
		/// Before visiting the sections of a Template.
		/// </summary>
		/// <param name="aTemplate"></param>
		public override void StartVisitTemplate(Template aTemplate)
		{
			// The first template visited is the reference and records its elements; every later
			// template is compared against them. Because the count is never reset, one instance
			// compares only against the first template it saw.
			if (1 == ++mVisitingCount)
			{
				mSeenElements.Clear();
				mFoundDifferenceInTemplate = false;
			}
		}

		/// <summary>
		/// After visiting the sections of a Template.
		/// </summary>
		/// <param name="aTemplate"></param>
		public override void EndVisitTemplate(Template aTemplate)
		{
			// Elements that remain unmatched exist only in the reference template, so any leftover
			// marks a difference; on the first visit nothing is compared.
			if (1 < mVisitingCount)
			{
				mFoundDifferenceInTemplate = mFoundDifferenceInTemplate 
					|| 0 != mSeenElements.Count;
			}
		}

		/// <summary>
		/// Visiting a ParamSection.
		/// </summary>
		/// <param name="aParam"></param>
		public override void StartVisitParam(ParamSection aParam)
		{
			MatchElement(aParam);
		}

		/// <summary>
		/// Visiting an InputSection.
		/// </summary>
		/// <param name="aInput"></param>
		public override void StartVisitInput(InputSection aInput)
		{
			MatchElement(aInput);
		}

		/// <summary>
		/// Visiting an OutputSection.
		/// </summary>
		/// <param name="aOutput"></param>
		/// <returns>True.</returns>
		public override bool StartVisitOutput(OutputSection aOutput)
		{
			MatchElement(aOutput);
			return true;
		}

		/// <summary>
		/// Visiting a TableSection.
		/// </summary>
		/// <param name="aTable"></param>
		/// <returns>True.</returns>
		public override bool StartVisitTable(TableSection aTable)
		{
			MatchElement(aTable);
			return true;
		}

		/// <summary>
		/// Visiting a Field.
		/// </summary>
		/// <param name="aField"></param>
		public override void StartVisitField(FieldElement aField)
		{
			MatchElement(aField);
		}

		/// <summary>
		/// Visiting a simple StringElement.
		/// </summary>
		/// <param name="aString"></param>
		public override void StartVisitString(StringElement aString)
		{
			MatchElement(aString);
		}

		/// <summary>
		/// Visiting an ArraySection.
		/// </summary>
		/// <param name="anArray"></param>
		public override void StartVisitArray(ArraySection anArray)
		{
			MatchElement(anArray);
		}

		/// <summary>
		/// Visiting a CalculatorElement.
		/// </summary>
		/// <param name="aCalculator"></param>
		public override void StartVisitCalculator(CalculatorElement aCalculator)
		{
			MatchElement(aCalculator);
		}

		#endregion // Protected methods 

		//
		// Internals 
		//

		int mVisitingCount = 0;
		bool mFoundDifferenceInTemplate = false;
		/// <summary>
		/// Full names are matched ignoring case, so elements that differ only in name casing are
		/// treated as the same element.
		/// </summary>
		Dictionary<string, Element> mSeenElements = new Dictionary<string, Element>(StringComparer.OrdinalIgnoreCase);

		void AddToSeenElements(Element anElement)
		{
			// Dictionary.Add throws if two elements in the reference template have the same full
			// name ignoring case.
			mSeenElements.Add(anElement.FullName, anElement);
		}

		Element FindAndRemoveFromSeenElements(Element anElement)
		{
			Element e;

			// Matched entries are removed so that leftovers at the end of the visit show which
			// elements vanished.
			if (mSeenElements.TryGetValue(anElement.FullName, out e))
			{
				mSeenElements.Remove(e.FullName);
				return e;
			}

			return null;
		}

		void MatchElement(Element anElement)
		{
			if (1 == mVisitingCount)
			{
				AddToSeenElements(anElement);
			}
			else
			{
				Element e = FindAndRemoveFromSeenElements(anElement);
				// An element missing from the reference yields null here, which counts as a
				// difference through Equals.
				mFoundDifferenceInTemplate = mFoundDifferenceInTemplate || !anElement.Equals(e);
			}
		}
	}
}
