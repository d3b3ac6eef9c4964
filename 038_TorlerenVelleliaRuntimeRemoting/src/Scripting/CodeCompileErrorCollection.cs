using System;
using System.Collections;

namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// A collection of <see cref="CodeCompileError"/> objects.
	/// </summary>
	[Serializable]
    public sealed class CodeCompileErrorCollection : CollectionBase
	{
		/// <summary>
		/// Gets the <see cref="CodeCompileError"/> at the specified index in the collection.
		/// </summary>
		/// <param name="index">The index of the <see cref="CodeCompileError"/> to get.</param>
		/// <value>The <see cref="CodeCompileError"/> at the specified <paramref name="index"/>.</value>
		public CodeCompileError this[int index] { get { return ((CodeCompileError)List[index]); } }

		/// <summary>
		/// Gets a value indicating whether the collection contains any true errors.
		/// </summary>
		/// <value><c>true</c> if they are errors, 
		/// <c>false</c> otherwise (eg only contains warnings).</value>
		public bool ContainsErrors 
		{ 
			// True as soon as one entry is not a warning. An empty collection, or one holding only
			// warnings, gives false.
			get 
			{ 
                foreach (CodeCompileError codeCompileError in this)
                {
                    if (!codeCompileError.IsWarning)
                    {
                        return true;
                    }
                }
				
                return false; 
			}
		}

		/// <summary>
		/// Adds a <see cref="CodeCompileError"/> to the collection.
		/// </summary>
		/// <param name="codeCompileError">The <see cref="CodeCompileError"/> to add to the collection.</param>
		public void Add(CodeCompileError codeCompileError)
		{
			// Keeps null entries out through this method, so ContainsErrors can read IsWarning on
			// every entry it enumerates.
			if (codeCompileError == null)
			{
				throw new ArgumentNullException("codeCompileError");
			}

			List.Add(codeCompileError);
		}

		/// <summary>
		/// Adds an array of <see cref="CodeCompileError"/> objects to the collection.
		/// </summary>
		/// <param name="codeCompileErrors">The array of <see cref="CodeCompileError"/> objects to add to the collection.</param>
		public void AddRange(CodeCompileErrorCollection codeCompileErrors)
		{
			if (codeCompileErrors == null)
			{
				throw new ArgumentNullException("codeCompileErrors");
			}

			// Passing this same collection throws, because adding to it changes the list while it
			// is being enumerated.
			foreach (CodeCompileError codeCompileError in codeCompileErrors)
			{
				this.Add(codeCompileError);
			}
		}
		/// <summary>
		/// Removes the specified <see cref="CodeCompileError"/> from the collection.
		/// </summary>
		/// <param name="codeCompileError">The <see cref="CodeCompileError"/> to remove.</param>
		public void Remove(CodeCompileError codeCompileError)
		{
			if (codeCompileError == null)
			{
				throw new ArgumentNullException("codeCompileError");
			}

			List.Remove(codeCompileError);
		}
	}
}
