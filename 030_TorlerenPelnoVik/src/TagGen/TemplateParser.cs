using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Torleren.PelnoVik.TagGen
{
	/// <summary>
	///	This class does the validation and population of the template classes from the templates
	///	</summary>
	internal class TemplateParser
	{
		public const string PARAM		= "param";
		public const string INPUT		= "input";
		public const string OUTPUT		= "output";
		public const string TEMPLATE	= "template";
		public const string FIELD		= "field";
		public const string ARRAY		= "array";	
		public const string STRING		= "string";
		public const string CALCULATOR	= "calculator";
		public const string TABLE		= "table";

		// is the template XML valid as per the XSD
		public bool Validity
		{
			get => validity;
		}

		// returns a description why validation failed
		public string ValidationErrorMessage
		{
			get => validationErrorMessage;
		}
		string validationErrorMessage = string.Empty;

		public string TemplatePath
		{
			get => templatePath;
			set => templatePath = value;
		}
		string templatePath = string.Empty;

		public string SchemaPath
		{
			get => schemaPath;
		}
		string schemaPath = string.Empty;

		/// <summary>
		/// Checks that both files exist up front, so problems show up at construction rather than
		/// during parsing.
		/// </summary>
		public TemplateParser(string anXMLPath, string anXSDPath)
		{
			if (anXMLPath == null)
			{
				string errorString = string.Format(Resources.Localised.ErrorNullArgument, "anXMLPath");
				throw new ArgumentNullException(string.Format("Template Parser: {0}", errorString));
			}

			if (anXSDPath == null)
			{
				string errorString = string.Format(Resources.Localised.ErrorNullArgument, "anXSDPath");
				throw new ArgumentNullException(string.Format("Template Parser: {0}", errorString));
			}

			if (!File.Exists(anXMLPath))
			{
				string errorString = string.Format(Resources.Localised.ErrorFileNotFound, anXMLPath);
				throw new FileNotFoundException(string.Format("Template Parser: {0}", errorString));
			}

			if (!File.Exists(anXSDPath))
			{
				string errorString = string.Format(Resources.Localised.ErrorFileNotFound, anXSDPath);
				throw new FileNotFoundException(string.Format("Template Parser: {0}", errorString));
			}

			templatePath = anXMLPath;
			schemaPath = anXSDPath;
			validity = true;
		}

		/// <summary>
		/// validate and populate the template objects
		/// </summary>
		/// <param name="objectModel"></param>
		/// <returns></returns>
		public bool PopulateObject(out Template objectModel)
		{
			Section        parentElement = null;
			Element        anElement = null;
			int            tableElementIndentLevel = 0;

			// Resetting validity lets the same parser be run again; a schema error from a previous
			// run does not carry over.
			validity = true;
			templateObject = new Template();

			try
			{
				setupXMLTemplate();

				// read attributes from first element(ONLY the template tag) - good spot?
				reader.MoveToContent();
				// The root element's attributes belong to the template itself; MoveToContent skips
				// the XML declaration and any leading whitespace.
				handleAttributes(templateObject);

				// reader abstract file
				while (reader.Read() && validity)
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == PARAM)
							{
								parentElement = handleParams();
								anElement = parentElement;
							}
							else if (reader.Name == INPUT)
							{
								parentElement = handleInputs();
								anElement = parentElement;
							}
							else if (reader.Name == OUTPUT)
							{
								parentElement = handleOutputs();
								anElement = parentElement;
							}
							else
							{
								// only test the state if we are parsing past an element we recognise, we built a broken template
								// if we have an xml tag with leading whitespace in it, something must be done
								if (parentElement != null)
								{
									// contained elements must be testing from here
									if (reader.Name == STRING)
									{
										anElement = handleStrings(parentElement);
									}
									else if (reader.Name == FIELD)
									{
										anElement = handleFields(parentElement);
									}
									else if (reader.Name == ARRAY)
									{
										anElement = handleArrays(parentElement);
									}
									else if (reader.Name == CALCULATOR)
									{
										anElement = handleCalculators(parentElement);
									}
									else if (reader.Name == TABLE)
									{
										// Remembers the table's depth so that the matching end tag
										// or whitespace can pop back to the enclosing section.
										tableElementIndentLevel = reader.Depth;
										parentElement = handleTables(parentElement);
										anElement = parentElement;
									}
									else
									{
										// An unknown element directly under the root ends the
										// current section, so any text that follows is not
										// attached to it.
										if (reader.Depth == 1)
										{
											parentElement = null;
										}
										anElement = null;
									}
								}
							}
							break;
						case XmlNodeType.Whitespace:
						case XmlNodeType.EndElement:
							// reader.Depth == tableElementIndentLevel ... test added to first if below under streamline validator, ran after test code was added
							if (reader.Depth == tableElementIndentLevel && parentElement is TableSection)
							{
								parentElement = parentElement.Parent as Section;
								anElement = null;
								tableElementIndentLevel = 0;
							}
							break;
						case XmlNodeType.Text:
							// reader is textual
							if (reader.HasValue && anElement != null)
							{
								// Text replaces the definition of the most recently opened
								// element; if the text arrives in several nodes, only the last one
								// is kept.
								anElement.Definition = reader.Value;
							}
							break;
					}   //  end switch
				}   // end while

				// destroy the object once done with it!
				if (reader != null)
				{
					reader.Close();
					reader = null;
				}
			}
			catch (Exception)
			{
				// destroy the object once done with it!
				if (reader != null)
				{
					reader.Close();
					reader = null;
				}
				throw;
			}
			// Any validation error gives a null model, even though the tree may have been partly
			// built.
			objectModel = validity ? templateObject : null;
			return validity;
		}

		/// inits the dom reader
		void setupXMLTemplate()
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			XmlSchemaSet schemas = new XmlSchemaSet();
			// A null target namespace takes the namespace declared in the schema file.
			schemas.Add(null, schemaPath);
			settings.IgnoreWhitespace = false;
			settings.ValidationType = ValidationType.Schema;
			settings.Schemas = schemas;
			settings.ValidationEventHandler += new ValidationEventHandler(ValidationErrorHandler);
			// With no resolver and DTDs ignored, the template cannot pull in external entities or
			// documents.
			settings.XmlResolver = null;
			settings.DtdProcessing = DtdProcessing.Ignore; //SECURITY-VULNERABILITY-2016-09-28

			// attach the setting to the reader
			reader = XmlReader.Create(templatePath, settings);
		}

		Section handleParams()
		{
			ParamSection objParams = new ParamSection(templateObject);
			handleAttributes(objParams);
			return objParams;
		}

		Section handleInputs()
		{
			InputSection objInput = new InputSection(templateObject);
			handleAttributes(objInput);
			return objInput;
		}

		Section handleOutputs()
		{
			OutputSection objOutput = new OutputSection(templateObject);
			handleAttributes(objOutput);
			return objOutput;
		}

		Element handleStrings(Section parentElement)
		{
			StringElement section = new StringElement(parentElement);
			handleAttributes(section);
			return section;
		}

		Element handleFields(Section parentElement)
		{
			FieldElement section = new FieldElement(parentElement);
			handleAttributes(section);
			return section;
		}

		Element handleArrays(Section parentElement)
		{
			ArraySection section = new ArraySection(parentElement);
			handleAttributes(section);
			return section;
		}

		Element handleCalculators(Section parentElement)
		{
			CalculatorElement section = new CalculatorElement(parentElement);
			handleAttributes(section);
			return section;
		}

		Section handleTables(Section parentElement)
		{
			TableSection section = new TableSection(parentElement);
			handleAttributes(section);
			return section;
		}

		void handleAttributes(Element anElement)
		{
			if (reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
				{
					anElement.AddAttribute(reader.Name, reader.Value);
				}
				// Moves back to the element node so that the main loop continues from the element,
				// not from its last attribute.
				reader.MoveToElement();
			}
		}

		// we cant throw an exception, .NET prevents this - we have to do this
		// special action to fault the validation process
		public void ValidationErrorHandler(object sender, ValidationEventArgs args)
		{
			validity = false;
			validationErrorMessage = args.Message;
		}

		bool validity;
		Template templateObject;
		XmlReader reader;
	}
}
