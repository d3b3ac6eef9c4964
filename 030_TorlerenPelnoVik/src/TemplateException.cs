using System;
using System.Text;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// A template definition that cannot be interpreted. The interpreter sets the definition and
		/// the token it stopped at; the visitors add the element and the attribute.
		/// </summary>
		internal class TemplateException : Exception
		{
			public TemplateException(string aMessage) : base(aMessage) { }

			public TemplateException(string aMessage, Exception anInner) : base(aMessage, anInner) { }

			public string Definition { get; set; }

			public string Token { get; set; }

			public string ElementName { get; set; }

			public string AttributeName { get; set; }

			/// <summary>
			/// For example: Error interpreting attribute 'filter' of element 't.out': Undefined
			/// variable reference. '{nothing}=x' around 'nothing'
			/// </summary>
			public override string ToString()
			{
				StringBuilder text = new StringBuilder();
				if (!string.IsNullOrEmpty(AttributeName))
				{
					text.AppendFormat(Localised.ErrorInterpretingAttribute, AttributeName, ElementName);
				}
				else if (!string.IsNullOrEmpty(ElementName))
				{
					text.AppendFormat(Localised.ErrorInterpretingElement, ElementName);
				}
				text.Append(Message);
				if (null != Definition)
				{
					text.AppendFormat(" '{0}'", Definition);
				}
				if (!string.IsNullOrEmpty(Token))
				{
					text.AppendFormat(Localised.ErrorAround, Token);
				}
				return text.ToString();
			}
		}

		/// <summary>
		/// A data source that cannot be opened, read or written.
		/// </summary>
		internal class DataAccessorException : Exception
		{
			public DataAccessorException(string aMessage) : base(aMessage) { }

			public DataAccessorException(string aMessage, Exception anInner) : base(aMessage, anInner) { }
		}
	}
}
