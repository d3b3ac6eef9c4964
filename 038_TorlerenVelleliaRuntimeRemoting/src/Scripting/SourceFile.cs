using System;
using System.Text;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// The collection of <see cref="CodeSnippet"/> objects required to
	/// represent references source file.
	/// </summary>
	[Serializable()]
	public class SourceFile
	{
		string fileName;
		CodeSnippetCollection codeSnippets;

		public SourceFile(string fileName)
		{
			ArgumentCheck.IsNotNullOrEmpty(fileName, "fileName");

			this.fileName = fileName;

			codeSnippets = new CodeSnippetCollection();
		}

		/// <summary>
		/// Gets the name of the source file.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// The collection of <see cref="CodeSnippet"/> objects contained
		/// in the source file.
		/// </summary>
		public CodeSnippetCollection CodeSnippets
		{
			get { return codeSnippets; }
		}

		/// <summary>
		/// Gets the source code contained across all the <see cref="CodeSnippet"/> objects.
		/// </summary>
		public string GetSource()
		{
			StringBuilder source = new StringBuilder();
			// Each snippet is followed by a newline, so the text always ends with one, and an
			// empty collection yields an empty string.
			for (int i=0; i < codeSnippets.Count; i++)
			{
				source.Append(codeSnippets[i].Source);
				source.Append(Environment.NewLine);
			}

			return source.ToString();
		}

		/// <summary>
		/// Finds the <see cref="CodeSnippet"/> object that represents the
		/// line number within the source file.
		/// </summary>
		/// <param name="lineNumber">Line number within the source file.</param>
		public CodeSnippet FindCodeSnippet(int lineNumber, out int relativeLineNumber)
		{
			ArgumentCheck.GreaterOrEqual(lineNumber, 1, "lineNumber");

			// Snippets occupy consecutive line ranges in order. For example, snippets of 3 and 4
			// lines cover lines 1-3 and 4-7, so line 5 maps to the second snippet at relative line
			// 2.
			int globalLineNumber = 0;
			int codeSnippetGlobalLineNumber;
			for (int i=0; i < codeSnippets.Count; i++)
			{
				codeSnippetGlobalLineNumber = globalLineNumber + codeSnippets[i].NumberOfSourceLines();

				// The lower bound is exclusive and the upper inclusive, so a snippet with zero
				// source lines never matches and is skipped.
				if ((lineNumber > globalLineNumber) && (lineNumber <= codeSnippetGlobalLineNumber))
				{
					relativeLineNumber = lineNumber - globalLineNumber;
					return codeSnippets[i];
				}

				globalLineNumber = codeSnippetGlobalLineNumber;
			}

			// This is also reached when the collection is empty, because no line can fall inside
			// any snippet.
			throw new ArgumentOutOfRangeException("lineNumber", lineNumber, "The line number was more than the total number of lines.");
		}
	}
}
