using System;

namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// The results of compiled source code.
	/// </summary>
	[Serializable]
	public sealed class CodeCompileResults
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeCompileResults"/> class.
		/// </summary>
		/// <param name="result">The result of the compilation.</param>
		/// <param name="assemblyFullFileName">The full file name of the assembly containing the compiled code.</param>
		/// <param name="errors">A collections of any compile errors or warnings.</param>
		public CodeCompileResults(CodeCompileResult result, string assemblyFullFileName, CodeCompileErrorCollection errors)
		{
			// Nothing is validated. errors and assemblyFullFileName are stored as given and may be
			// null. The object is read-only after construction.
			this.result = result;
			this.assemblyFullFileName = assemblyFullFileName;
			this.errors = errors;		
		}

		#endregion

		#region Fields

		/// <summary>
		/// The type is Serializable, so across a remoting call the fields travel as a copy rather
		/// than a reference.
		/// </summary>
		private CodeCompileResult result;
		private string assemblyFullFileName;
		private CodeCompileErrorCollection errors;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the result of the compilation.
		/// </summary>
		/// <value>The result of the compilation.</value>
		public CodeCompileResult Result
		{
			get { return result; }
		}

		/// <summary>
		/// Gets the full file name of the assembly containing the compiled code.
		/// </summary>
		/// <value>The full file name of the assembly containing the compiled code.</value>
		public string AssemblyFullFileName
		{
			get { return assemblyFullFileName; }
		}

		/// <summary>
		/// Gets the collections of any compile errors or warnings.
		/// </summary>
		/// <value>The collections of any compile errors or warnings.</value>
		public CodeCompileErrorCollection Errors
		{
			get { return errors; }
		}

		#endregion
	}
}
