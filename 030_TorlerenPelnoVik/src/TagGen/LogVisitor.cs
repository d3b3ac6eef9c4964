/*
 * Serialises a visited template tree as indented XML to the given TextWriter. Each StartVisit
 * method opens an element named after the node's template tag, and the matching EndVisit closes
 * it, so the nesting in the output follows the order in which the containers' Accept methods call
 * these pairs. Attribute values and element text are written from the unexpanded definitions, not
 * from evaluated values. EndVisitTemplate flushes and closes the XmlWriter, so one instance serves
 * a single traversal of one template.
 */
using System.Xml;
using System.IO;

namespace Torleren.PelnoVik.TagGen
{
	internal class LogVisitor : VisitorBase
	{
		public LogVisitor(TextWriter writer)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// CloseOutput is left at its default of false, so closing this XmlWriter at the end of
			// the template leaves the caller's TextWriter open.
			mXmlStream = XmlWriter.Create(writer, settings);
		}

		public override void StartVisitTemplate(Template aTemplate)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(aTemplate, TemplateParser.TEMPLATE);
			}
		}

		public override void EndVisitTemplate(Template aTemplate)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
				// The newline goes after the root closing tag, and Flush pushes the buffered XML
				// to the TextWriter before Close.
				mXmlStream.WriteWhitespace("\n");
				mXmlStream.Flush();
				mXmlStream.Close();
			}
		}

		public override void StartVisitParam(ParamSection aParam)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(aParam, TemplateParser.PARAM);
			}
		}

		public override void EndVisitParam(ParamSection aParam)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		public override void StartVisitInput(InputSection anInput)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(anInput, TemplateParser.INPUT);
			}
		}

		public override void EndVisitInput(InputSection aInput)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		public override bool StartVisitOutput(OutputSection anOutput)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(anOutput, TemplateParser.OUTPUT);
			}
			// Returning true makes OutputSection.Accept visit every child, so the log always
			// contains the section's full contents.
			return true;
		}

		public override void EndVisitOutput(OutputSection aOutput)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		public override bool StartVisitTable(TableSection aTable)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(aTable, TemplateParser.TABLE);
			}
			// As with outputs, returning true makes TableSection.Accept always descend into the
			// table's children.
			return true;
		}

		public override void EndVisitTable(TableSection aTablet)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		public override void StartVisitField(FieldElement aField)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(aField, TemplateParser.FIELD);
			}
		}

		public override void EndVisitField(FieldElement aField)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		public override void StartVisitString(StringElement aString)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(aString, TemplateParser.STRING);
			}
		}

		public override void EndVisitString(StringElement aString)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		public override void StartVisitArray(ArraySection anArray)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(anArray, TemplateParser.ARRAY);
			}
		}

		public override void EndVisitArray(ArraySection aArray)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		public override void StartVisitCalculator(CalculatorElement aCalculator)
		{
			if (mXmlStream != null)
			{
				PrintXMLStart(aCalculator, TemplateParser.CALCULATOR);
			}
		}

		public override void EndVisitCalculator(CalculatorElement aCalculator)
		{
			if (mXmlStream != null)
			{
				PrintXMLEnd();
			}
		}

		private void PrintXMLStart(Element anElement, string anElementName)
		{
			mXmlStream.WriteStartElement(anElementName);
			// serialise all attributes with their unexpanded "definition" as the value, 
			// because I didn't want to screw up TAO
			foreach (string attribute in anElement.AttributeNames)
			{
				mXmlStream.WriteAttributeString(attribute, anElement[attribute].Definition);
			}
			// Only these four element kinds carry text content. Writing the value after the
			// attributes ends the start tag, so no attribute can be added after it.
			if (anElementName == TemplateParser.FIELD || anElementName == TemplateParser.STRING || anElementName == TemplateParser.ARRAY ||  anElementName == TemplateParser.CALCULATOR) 
			{ 
				mXmlStream.WriteValue(anElement.Definition); 
			} 
		}

		private void PrintXMLEnd()
		{
			mXmlStream.WriteEndElement();
		}

		private XmlWriter mXmlStream;
		private string mIndentStr = string.Empty;
	}
}
