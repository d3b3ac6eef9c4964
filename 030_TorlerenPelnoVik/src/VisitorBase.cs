namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Visitor with nothing to do on any element; sections are always entered. Derived visitors
		/// override what they need and evaluate elements through the helpers below.
		/// </summary>
		internal abstract class VisitorBase : IVisitor
		{
			public virtual void StartVisitTemplate(Template aTemplate) { }
			public virtual void EndVisitTemplate(Template aTemplate) { }
			public virtual void StartVisitParam(ParamSection aParameter) { }
			public virtual void EndVisitParam(ParamSection aParameter) { }
			public virtual void StartVisitInput(InputSection anInput) { }
			public virtual void EndVisitInput(InputSection anInput) { }
			public virtual bool StartVisitOutput(OutputSection anOutput) { return true; }
			public virtual void EndVisitOutput(OutputSection anOutput) { }
			public virtual void StartVisitString(StringElement anStr) { }
			public virtual void EndVisitString(StringElement anStr) { }
			public virtual void StartVisitArray(ArraySection anArray) { }
			public virtual void EndVisitArray(ArraySection anArray) { }
			public virtual void StartVisitCalculator(CalculatorElement aCalculator) { }
			public virtual void EndVisitCalculator(CalculatorElement aCalculator) { }
			public virtual void StartVisitField(FieldElement aField) { }
			public virtual void EndVisitField(FieldElement aField) { }
			public virtual bool StartVisitTable(TableSection aTable) { return true; }
			public virtual void EndVisitTable(TableSection aTable) { }

			/// <summary>
			/// Computes the current value of every attribute of the element from the expression
			/// the validation gave it; an input error names the element and attribute.
			/// </summary>
			protected void EvaluateAttributes(Element anElement)
			{
				foreach (string name in anElement.AttributeNames)
				{
					try
					{
						anElement[name].Evaluate();
					}
					catch (InformationException e)
					{
						if (string.IsNullOrEmpty(e.InformationContext))
						{
							e.InformationContext = string.Format("{0} [{1}]", anElement.FullName, name);
						}
						throw;
					}
				}
			}

			/// <summary>
			/// Computes the current value of the element itself; an input error names the element.
			/// </summary>
			protected void EvaluateElement(Element anElement)
			{
				try
				{
					anElement.Evaluate();
				}
				catch (InformationException e)
				{
					if (string.IsNullOrEmpty(e.InformationContext))
					{
						e.InformationContext = anElement.FullName;
					}
					throw;
				}
			}
		}
	}
}
