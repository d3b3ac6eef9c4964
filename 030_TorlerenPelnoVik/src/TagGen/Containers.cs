using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using Torleren.PelnoVik.TagGen.Resources;
using System;

namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	/// The template is used as the top level container in TAO, the parser adds all the
	///	subsequent elements through this interface
	///	</summary>
	internal class Template : Element, IParentElement
	{
		public Template()
			: base(null)
		{
		}

		public string GetFullName()
		{
			return Name;
		}

		/// <summary>
		/// Only one param and one input section are kept, so a later one replaces an earlier one;
		/// output sections accumulate in order.
		/// </summary>
		public void AddElement(Element anElement)
		{
			if (  anElement is ParamSection)
			{
				mParameters = anElement as ParamSection;
			}
			else if ( anElement is InputSection)
			{
				mInput = anElement as InputSection;
			}
			else if ( anElement is OutputSection)
			{	// we can have multiple outputs ?
				mOutputs.Add(anElement as OutputSection);
			}
			else
			{
				string exceptionStr = string.Format("Cannot add a(n) {0} to a template!", anElement.GetType());
				throw new ArgumentException(exceptionStr, "anElement");
			}
		}

		// not used to capacity ?
		public bool IsTypeOf(Type aType)
		{
			return GetType() == aType;
		}

		// visitor talking to this ?
		public override void Accept(IVisitor aVisitor)
		{
			// Visit order is params, input, then outputs. Lookups only see earlier elements, so
			// outputs may refer to inputs, but not the other way round.
			aVisitor.StartVisitTemplate(this);
			// subordinate elements - params - params OPTIONAL
			if (mParameters != null)
			{
				mParameters.Accept(aVisitor);
			}
			// subordinate elements - inputs - required
			mInput.Accept(aVisitor);
			// subordinate elements - outputs - we can have output sections ?
			foreach (OutputSection output in mOutputs)
			{
				output.Accept(aVisitor);
			}

			aVisitor.EndVisitTemplate(this);
		}

		private ParamSection mParameters = null;
		private InputSection mInput = null;
		private List<OutputSection> mOutputs = new List<OutputSection>();
	}

	/// <summary>
	///	The basis for ScriptableElements, all section must be have a parent
	///	</summary>
	internal abstract class Section : Element, IParentElement
	{
		protected Section(IParentElement aParent)
			: base(aParent)
		{
		}

		public void AddElement(Element anElement)
		{
			mElements.Add(anElement);
		}

		/// <summary>
		/// Joins ancestor names with dots and skips empty names at the root; for example, a
		/// template named "" with section "in" and field "x" gives "in.x".
		/// </summary>
		public string GetFullName()
		{
			// parentless elements BAD
			string thisName = string.Empty;
			if (mParent != null)
			{
				thisName = mParent.GetFullName();
				if (string.Empty != thisName) // put this here so if we have a blank name and blank parent we dont append a '.'
				{
					thisName += ".";
				}
			}
			return thisName + this.Name;
		}

		/// <summary>
		/// Allows the checking of container types in the hierarchy to determine if 
		/// any sub-elements should have a particular behaviour.
		/// </summary>
		public bool IsTypeOf(Type aType)
		{
			if (GetType() == aType)
			{
				return true;
			}
			if (mParent != null)
			{
				return mParent.IsTypeOf(aType);
			}
			else return false;
		}

		protected List<Element> mElements = new List<Element>();
	}

	/// <summary>
	///	ParamSection = "Param", holds the param elements
	///	</summary>
	internal class ParamSection : Section
	{
		public ParamSection(IParentElement aParent)
			: base(aParent)
		{
		}

		public override void Accept(IVisitor aVisitor)
		{
			aVisitor.StartVisitParam(this);
			// subordinate elements
			foreach (Element element in mElements)
			{
				element.Accept(aVisitor);
			}

			aVisitor.EndVisitParam(this);
		}
	}

	/// <summary>
	///	InputSection = "Input", holds the input elements
	///	</summary>
	internal class InputSection : Section
	{
		public InputSection(IParentElement aParent)
			: base(aParent)
		{
		}

		public override void Accept(IVisitor aVisitor)
		{
			aVisitor.StartVisitInput(this);
			// subordinate elements
			foreach (Element element in mElements)
			{
				element.Accept(aVisitor);
			}

			aVisitor.EndVisitInput(this);
		}
	}

	/// <summary>
	///	OutputSection = "Output", holds the output elements
	///	</summary>
	internal class OutputSection : Section
	{
		public OutputSection(IParentElement aParent)
			: base(aParent)
		{
		}

		public override void Accept(IVisitor aVisitor)
		{
			bool result = aVisitor.StartVisitOutput(this);
			// subordinate elements
			if (result) // only visit subordinates if we want !!
			{
				foreach (Element element in mElements)
				{
					element.Accept(aVisitor);
				}
			}

			aVisitor.EndVisitOutput(this);
		}
	}

	/// <summary>
	/// ArraySection = "Array", holds all array elements
	///	used to hold arrays from DBs or lists
	///	</summary>
	internal class ArraySection : Section
	{
		public ArraySection(IParentElement aParent)
			: base(aParent)
		{
		}

		/// <summary>
		/// Called after an array is evaluated, so its template children are dropped from any later
		/// traversal.
		/// </summary>
		public void RemoveElements()
		{
			mElements.Clear();
		}

		/// <summary>
		/// Returns the first child whose name matches, ignoring case in the current culture; if
		/// none matches, returns Content.Empty rather than null.
		/// </summary>
		public IContent LookupByKey(string aKey)
		{
			IContent foundContent = Content.Empty;
			foreach (Element element in mElements)
			{
				if (element.Name.Equals(aKey, StringComparison.CurrentCultureIgnoreCase))
				{
					foundContent = element;
					break;
				}
			}
			return foundContent;
		}

		/// <summary>
		/// Each child's name is treated as a pattern, and the first one that matches wins; a name
		/// that cannot be converted throws instead of being skipped.
		/// </summary>
		public IContent LookupByKeyPattern(string aKey)
		{
			IContent foundContent = Content.Empty;
			foreach (Element element in mElements)
			{
				// key is not a list-only template, may be of the form DBF_PATTERN() or TAG:PATTERN
				string pattern;
				if (!Tokenizer.TransformPatternToRegularExpression(element.Name, out pattern))
				{
					throw (new InformationException(string.Format(Localised.ErrorTransformPattern,
										element.Name)));
				}
				// Is the second token the string we are looking for
				Regex keyPattern = new Regex(pattern);
				if (keyPattern.IsMatch(aKey))
				{
					foundContent = element;
					break;
				}
			}
			return foundContent;
		}


		public override void Accept(IVisitor aVisitor)
		{
			aVisitor.StartVisitArray(this);
			// subordinate elements
			foreach (Element element in mElements)
			{
				element.Accept(aVisitor);
			}

			aVisitor.EndVisitArray(this);
		}
	}

	/// <summary>
	///	TableSection = "Table", holds all field elements
	///	</summary>
	internal class TableSection : Section
	{
		public TableSection(IParentElement aParent)
			: base(aParent)
		{
		}

		public DataInfo DataInfo { get; set; }

		// stops more than one incarnation ?
		public bool IsInUsed { get; set; }

		public bool IsOpen
		{
			get
			{
				// Counts as closed when there is no DataInfo, no accessor, or the accessor reports
				// that it is not open.
				bool? isOpen = DataInfo?.mDataAccessor?.IsOpen();
				return isOpen.GetValueOrDefault();
			}
		}

		// finds one of its child fields by name
		public IContent GetFieldContentByName(string aName)
		{
			return mElements.OfType<FieldElement>()
			.FirstOrDefault(fe => fe.Name.Equals(aName, StringComparison.CurrentCultureIgnoreCase));
		}

		public override void Accept(IVisitor aVisitor)
		{
			bool result = aVisitor.StartVisitTable(this);
			// subordinate elements
			if (result) // only visit subordinates if we want !!
			{
				foreach (Element element in mElements)
				{
					element.Accept(aVisitor);
				}
			}
			aVisitor.EndVisitTable(this);
		}
	}
}
