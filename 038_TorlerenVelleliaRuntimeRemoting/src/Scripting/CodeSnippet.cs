using System;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// Represents a single code snippet that can be dynamically compiled and executed during run-time.
	/// </summary>
	[Serializable]
	public class CodeSnippet
	{
		#region Fields

		/// <summary>
		/// Specified a read only Comment containing <c>ScriptStartingLineMarker</c>
		/// </summary>
		public static readonly string ScriptStartingLineMarker = "//ScriptStartingLineMarker";

		/// <summary>
		/// itemFullName and propertyName may be null but never empty. source is never null.
		/// </summary>
		private string itemFullName;
		private string propertyName;
		private string source;

		#endregion

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeSnippet"/> class that contains the specified source code.
		/// </summary>
		/// <param name="itemFullName">The full name of the item whose member the snippet belongs to.</param>
		/// <param name="propertyName">The property the snippet belongs to, or <c>null</c> if the snippet contains utility code.</param>
		/// <param name="source">The source code of the snippet.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="source"/> is a <c>null</c> reference.</exception>
		/// <exception cref="Torleren.Common.ArgumentEmptyStringException"><paramref name="itemFullName"/> is <see cref='String.Empty'/>.</exception>
		/// <exception cref="Torleren.Common.ArgumentEmptyStringException"><paramref name="propertyName"/> is <see cref='String.Empty'/>.</exception>
		public CodeSnippet(string itemFullName, string propertyName, string source)
		{
			if (itemFullName != null && itemFullName.Length == 0) 
			{
				throw new ArgumentEmptyStringException("itemFullName");
			}

			if (propertyName != null && propertyName.Length == 0) 
			{
				throw new ArgumentEmptyStringException("propertyName");
			}

			if ((source == null))
			{
				throw new ArgumentNullException("source");
			}

			this.itemFullName = itemFullName;
			this.propertyName = propertyName;
			this.source = source;
		}

		#endregion

		#region Properties

        /// <summary>
        /// Gets the full name of the item whose member the snippet belongs to.
        /// </summary>
        /// <value>The full name of the item whose member the snippet belongs to.</value>
        public string ItemFullName
		{
			get { return itemFullName; }
		}

        /// <summary>
        /// Gets the property name the snippet belongs to, or <c>null</c> if the snippet contains utility code.
        /// </summary>
        /// <value>The property name the snippet belongs to, or <c>null</c> if the snippet contains utility code.</value>
        public string PropertyName
		{
			get { return propertyName; }
		}

        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <value>The source.</value>
        public string Source
		{
			get { return source; }
		}

		#endregion

        /// <summary>
        /// Returns the number of lines in the <see cref="CodeSnippet"/> source code.
        /// </summary>
        /// <returns>
        /// The number of lines in the <see cref="CodeSnippet"/> source code.
        /// </returns>
        public int NumberOfSourceLines()
		{
			// Counts occurrences of Environment.NewLine plus one. An empty source gives 1, and a
			// trailing newline adds an empty last line. Example: "a\r\nb\r\n" with a "\r\n"
			// newline gives 3. A lone "\n" does not split a line when NewLine is "\r\n".
			int lineCount = 1;
			int lastIndex = 0;
			int index = 0;

			// The loop ends when no newline remains (index becomes -1) or lastIndex passes the
			// end.
			while (lastIndex < source.Length && index >= 0)
			{
				index = source.IndexOf(Environment.NewLine, lastIndex);
				
				if (index >= 0)
				{
					lineCount++;
					lastIndex = index + Environment.NewLine.Length;
				}
			}
			
			return lineCount;
		}

        /// <summary>
        /// Returns the line number from which the user code starts. Returns -1 if the starting line marker is not found.
        /// </summary>
        /// <returns>
        /// The line number from which the user code starts.
        /// </returns>
        public int UserCodeStartLineNumber()
		{
			// Returns the 1-based number of the first line containing the marker. Only lines
			// ending in Environment.NewLine are searched, so a marker on an unterminated last line
			// yields -1. Example: "using X;\r\n//ScriptStartingLineMarker\r\nfoo" gives 2.
			int lineCount = 1;
			int lastIndex = 0;
			int index = 0;

			while (lastIndex < source.Length && index >= 0)
			{
				index = source.IndexOf(Environment.NewLine, lastIndex);
				
				if (index >= 0)
				{
					// The search is limited to the current line, so marker text on a later line is
					// not credited to this one.
					if (source.IndexOf(ScriptStartingLineMarker, lastIndex, index - lastIndex) >= 0)
					{
						return lineCount;
					}
					else
					{
						lineCount++;
						lastIndex = index + Environment.NewLine.Length;
					}
				}
			}
			
			return -1;
		}
	}
}
