using System.Collections.Generic;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// What the engine tells its caller about one template element: its name, description,
		/// value and the current values of its attributes (for example the file of an input).
		/// </summary>
		public class ElementInfo
		{
			internal ElementInfo(Element anElement)
			{
				Name = anElement.Name;
				FullName = anElement.FullName;
				Definition = anElement.Definition;
				Value = anElement.CurrentValue;
				Attributes = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
				foreach (string attribute in anElement.AttributeNames)
				{
					Attributes[attribute] = anElement[attribute].CurrentValue;
				}
				Description = anElement[ElementAttribute.Desc].CurrentValue;
			}

			public string Name { get; private set; }

			public string FullName { get; private set; }

			/// <summary>The "desc" attribute, empty when there is none.</summary>
			public string Description { get; private set; }

			/// <summary>The element text as written in the template.</summary>
			public string Definition { get; private set; }

			/// <summary>The element's value when the information was taken.</summary>
			public string Value { get; private set; }

			/// <summary>Attribute name to current value.</summary>
			public Dictionary<string, string> Attributes { get; private set; }
		}

		/// <summary>
		/// Information on the template, its input and its outputs, gathered once the template has
		/// validated.
		/// </summary>
		internal class TemplateDetails
		{
			public ElementInfo TemplateInfo { get; set; }

			public ElementInfo InputInfo { get; set; }

			public List<ElementInfo> OutputInfo { get; } = new List<ElementInfo>();
		}

		/// <summary>
		/// Fills a TemplateDetails from the template, its input and output sections.
		/// </summary>
		internal class TemplateVisitor : VisitorBase
		{
			private TemplateDetails mDetails;

			public TemplateVisitor(TemplateDetails aDetails)
			{
				mDetails = aDetails;
			}

			public override void StartVisitTemplate(Template aTemplate)
			{
				mDetails.TemplateInfo = new ElementInfo(aTemplate);
			}

			public override void StartVisitInput(InputSection anInput)
			{
				mDetails.InputInfo = new ElementInfo(anInput);
			}

			public override bool StartVisitOutput(OutputSection anOutput)
			{
				mDetails.OutputInfo.Add(new ElementInfo(anOutput));
				return false;
			}
		}

		/// <summary>
		/// Collects the string elements of an array, in order.
		/// </summary>
		internal class ArrayVisitor : VisitorBase
		{
			private List<StringElement> mResult = new List<StringElement>();

			public IEnumerable<StringElement> Result
			{
				get { return mResult; }
			}

			public override void StartVisitString(StringElement anStr)
			{
				mResult.Add(anStr);
			}
		}

		/// <summary>
		/// Walks a sequence of values, as a data source compares them against its own.
		/// </summary>
		internal interface IIterator<T>
		{
			void Reset();
			bool MoveNext();
			T Current { get; }
		}
	}
}
