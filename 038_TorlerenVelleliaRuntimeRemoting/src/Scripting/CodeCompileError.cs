using System;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// A <see cref="CodeCompileError"/> object indicating a
	/// code generation or validation error that occurred in the most recent
	/// code generation.
	/// </summary>
	[Serializable()]
	public class CodeCompileError
	{
		readonly string itemFullName;
		readonly string propertyName;
		readonly int startLine;
		readonly int startColumn;
		readonly int endLine;
		readonly int endColumn;
		readonly string errorText;
		readonly string errorNumber;
		readonly bool isWarning;

		/// <summary>
		/// The item and property names may be null but not empty. Error text is required, and line
		/// and column values must not be negative; zero is accepted.
		/// </summary>
		public CodeCompileError(string itemFullName, string propertyName, int startLine, int startColumn, int endLine, int endColumn, string errorText, string errorNumber, bool isWarning)
		{
			if (itemFullName != null && itemFullName.Length == 0)
				throw new ArgumentEmptyStringException("itemFullName");

			if (propertyName != null && propertyName.Length == 0)
				throw new ArgumentEmptyStringException("propertyName");

			if (startLine < 0)
				throw new ArgumentOutOfRangeException("startLine");

			if (startColumn < 0)
				throw new ArgumentOutOfRangeException("startColumn");

			if (endLine < 0)
				throw new ArgumentOutOfRangeException("endLine");

			if (endColumn < 0)
				throw new ArgumentOutOfRangeException("endColumn");

			if (errorText == null)
				throw new ArgumentNullException("errorText");

			if (errorText.Length == 0)
				throw new ArgumentEmptyStringException("errorText");

			// error number can be null
			if (errorNumber != null
				&& errorNumber.Length == 0)
				throw new ArgumentEmptyStringException("errorNumber");

			// All fields are readonly, so an instance cannot change after construction.
			this.itemFullName = itemFullName;
			this.propertyName = propertyName;
			this.startLine = startLine;
			this.startColumn = startColumn;
			this.endLine = endLine;
			this.endColumn = endColumn;
			this.errorText = errorText;
			this.errorNumber = errorNumber;
			this.isWarning = isWarning;
		}

		/// <summary>
		/// Gets the full name of the item that contains the compilation errors.
		/// </summary>
		public string ItemFullName
		{
			get { return itemFullName; }
		}

		/// <summary>
		/// Gets the name of the property that contains the compilation errors.
		/// </summary>
		public string PropertyName
		{
			get { return propertyName; }
		}

		/// <summary>
		/// The starting line number in the source code where an error occurred.
		/// </summary>
		public int StartLine
		{
			get { return startLine; }
		}

		/// <summary>
		/// The starting column number in the source code where an error occurred.
		/// </summary>
		public int StartColumn
		{
			get { return startColumn; }
		}

		/// <summary>
		/// The ending line number in the source code where an error occurred.
		/// </summary>
		public int EndLine
		{
			get { return endLine; }
		}

		/// <summary>
		/// The ending column number in the source code where an error occurred.
		/// </summary>
		public int EndColumn
		{
			get { return endColumn; }
		}

		/// <summary>
		/// The text description of the error condition.
		/// </summary>
		public string ErrorText
		{
			get { return errorText; }
		}

		/// <summary>
		/// A unique alphanumeric identifier for this code error.
		/// </summary>
		public string ErrorNumber
		{
			get { return errorNumber; }
		}

		/// <summary>
		/// Specifies whether it is a warning or an error.
		/// </summary>
		/// <remarks>
		/// If this value is false then it is an error and it may have occurred in various areas including the generation
		/// phase (i.e. creation of source code), or the validation phase (i.e. compilation of the generated source code).
		/// </remarks>
		public bool IsWarning
		{
			get { return isWarning; }
		}
	}
}
