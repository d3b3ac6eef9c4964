using System;
using System.Collections;

namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// A collection of <see cref="CodeSnippet"/> objects.
	/// </summary>
	[Serializable]
	public class CodeSnippetCollection : CollectionBase
	{
		#region Methods

		/// <summary>
		/// Adds a code snippet to the collection.
		/// </summary>
		/// <param name="itemFullName">The full name of the <see cref="IServerItem"/> whose member the snippet belongs to.</param>
		/// <param name="propertyName">The property name the snippet belongs to, or <c>null</c> if the snippet contains utility code.</param>
		/// <param name="source">The source code of the snippet.</param>
		/// <returns>The created <see cref="CodeSnippet"/>.</returns>
		public CodeSnippet Add(string itemFullName, string propertyName, string source)
		{
			// Argument checks happen in the CodeSnippet constructor, before anything is added.
			CodeSnippet result  = 	new CodeSnippet(itemFullName, propertyName, source);
			List.Add(result);
			
			return result;
		}

		/// <summary>
		/// Adds a code snippet to the collection.
		/// </summary>
		/// <param name="codeSnippet">The <see cref="CodeSnippet"/> to add.</param>
		/// <remarks>
		///	<note type="caution">
		///		The code snippet can't be null.
		///	</note> 
		/// </remarks>
		public void Add(CodeSnippet codeSnippet)
		{
			List.Add(codeSnippet);
		}

		/// <summary>
		/// Inserts a code snippet into the collection at the specified index.
		/// </summary>
		/// <param name="index">The index at which to insert the code snippet.</param>
		/// <param name="codeSnippet">The <see cref="CodeSnippet"/> to insert.</param>
		public void Insert(int index, CodeSnippet codeSnippet)
		{
			List.Insert(index, codeSnippet);
		}

		/// <summary>
		/// Removes a code snippet from the collection.
		/// </summary>
		/// <param name="codeSnippet">The <see cref="CodeSnippet"/> to remove.</param>
		/// <exception cref="System.ArgumentNullException">codeSnippet is a <c>null</c> reference.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="codeSnippet"/> has not been added to the collection.</exception>
		public void Remove(CodeSnippet codeSnippet)
		{
            // If the instance is not stored, the first snippet with the same item and property
            // name is removed instead. That may be a different object from the one passed.
            if (codeSnippet == null)
            {
                throw new ArgumentNullException("codeSnippet");
            }

            // the snippet itself first: utility snippets of one item share the same key
            CodeSnippet toRemove = List.Contains(codeSnippet) ? codeSnippet : null;
            foreach (CodeSnippet c in this)
            {
                // String == compares values, and null equals null. Snippets with a null
                // PropertyName therefore match on ItemFullName alone.
                if (toRemove == null && c.ItemFullName == codeSnippet.ItemFullName &&
                    c.PropertyName == codeSnippet.PropertyName)
                {
                    toRemove = c;
                    break;
                }
            }

            if (toRemove == null)
            {
                throw new ArgumentException("CodeSnippet was not found in collection.", "codeSnippet");
            }

            List.Remove(toRemove);
		}

		#endregion

		#region Indexers

		/// <summary>
		/// Gets the <see cref="CodeSnippet"/> at the specified index.
		/// </summary>
		/// <value>The <see cref="CodeSnippet"/> at the specified <paramref name="index"/>.</value>
		public CodeSnippet this[int index] 
		{
			get { return (CodeSnippet)List[index]; }
		}

		/// <summary>
		/// Gets the <see cref="CodeSnippet"/> that belongs to the specified <see cref="IServerItem"/> and member.
		/// </summary>
		/// <param name="itemFullName">The full name of the item to whose member the snippet belongs.</param>
		/// <param name="propertyName">The property the snippet belongs to.</param>
		/// <value>The <see cref="CodeSnippet"/> for the specified item and member, or <c>null</c> if none exist.</value>
		/// <exception cref="System.ArgumentNullException">itemFullName is a <c>null</c> reference.</exception>
		/// <exception cref="System.ArgumentNullException">propertyName is a <c>null</c> reference.</exception>
		public CodeSnippet this[string itemFullName, string propertyName]
		{
			// A null propertyName is rejected, so snippets without a property cannot be found
			// through this indexer. The first match wins.
			get 
			{
                if (itemFullName == null)
                {
                    throw new ArgumentNullException("itemFullName");
                }

                if (propertyName == null)
                {
                    throw new ArgumentNullException("propertyName");
                }

                foreach (CodeSnippet c in this)
                {
                    if (c.ItemFullName == itemFullName && 
                        c.PropertyName == propertyName)
                    {
                        return c;
                    }
                }

                return null;
			}
		}

		#endregion
	}
}
