namespace Torleren.PelnoVik.TagGen
{
    // Abstract visitor based on GOF(Visitor). A visitor can be used to parse a template.
    // when parsing the template, the engine can be used to compile the template
    // 1) Run the engine to get the output data
    // 2) Parse the template to write out the output alias format (.csv .dat etc)
    internal interface IVisitor
    {
        /// <summary>
        /// Each section type has a Start and End call, so a visitor can emit opening and closing
        /// output around the children.
        /// </summary>
        void StartVisitTemplate  (Template           aTemplate);
        void EndVisitTemplate    (Template           aTemplate);
        void StartVisitParam     (ParamSection       aParameter);
        void EndVisitParam       (ParamSection       aParameter);
        void StartVisitInput     (InputSection       anInput);
        void EndVisitInput       (InputSection       anInput);
        /// <summary>
        /// StartVisitOutput returns a bool, so an implementation can report the result of visiting
        /// an output section to the caller.
        /// </summary>
        bool StartVisitOutput    (OutputSection      anOutput);
        void EndVisitOutput      (OutputSection      anOutput);
        void StartVisitString    (StringElement      anStr);
        void EndVisitString      (StringElement      anStr);
        void StartVisitArray     (ArraySection       anArray);
        void EndVisitArray       (ArraySection       anArray);
        void StartVisitCalculator(CalculatorElement  aCalculator);
        void EndVisitCalculator  (CalculatorElement  aCalculator);
        void StartVisitField     (FieldElement       aField);
        void EndVisitField       (FieldElement       aField);
       	/// <summary>
       	/// StartVisitTable returns a bool in the same way as StartVisitOutput.
       	/// </summary>
       	bool StartVisitTable     (TableSection       aTable);
        void EndVisitTable       (TableSection       aTable);
    }  
    /// <summary>
    /// Implemented by template nodes; Accept calls the visitor's methods for that node.
    /// </summary>
    internal interface IVisitorTarget
    {
        void Accept(IVisitor aVisitor);
    }  
}
