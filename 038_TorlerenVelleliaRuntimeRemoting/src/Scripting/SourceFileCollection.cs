using System;
using System.Collections;
using System.IO;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting.Scripting
{
	/// <summary>
	/// A collection of <see cref="SourceFile"/> objects.
	/// </summary>
	[Serializable]
	public sealed class SourceFileCollection : System.Collections.ICollection
	{
		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="SourceFileCollection"/> class.
		/// </summary>
		public SourceFileCollection()
		{
		}

		#endregion

		#region Fields

		/// <summary>
		/// Insertion order is kept. PersistSourceFiles relies on it to return paths in the same
		/// order as the files.
		/// </summary>
		private ArrayList sourceFiles = new ArrayList();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the <see cref="SourceFile"/> at the specified index in the collection.
		/// </summary>
		/// <param name="index">The index of the <see cref="SourceFile"/> to get.</param>
		/// <value>The <see cref="SourceFile"/> at the specified <paramref name="index"/>.</value>
		public SourceFile this[int index] { get { return (SourceFile) sourceFiles[index]; } }

		/// <summary>
		/// Gets the <see cref="SourceFile"/> with the specified name.
		/// </summary>
		/// <param name="fileName">The name of the <see cref="SourceFile"/> to get.</param>
		/// <value>The <see cref="SourceFile"/> with the specified <paramref name="fileName"/>.
		/// null if the file cannot be found.</value>
		public SourceFile this[string fileName]
		{
			// A linear, case-sensitive search on FileName. The first entry with that name wins,
			// and a miss returns null rather than throwing.
			get
			{
				ArgumentCheck.IsNotNullOrEmpty(fileName, "fileName");
				
				for (int i=0; i < sourceFiles.Count; i++)
				{
					if (((SourceFile) sourceFiles[i]).FileName == fileName)
					{
						return (SourceFile) sourceFiles[i];
					}
				}
				return null;
			}
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// Gets a value indicating whether the <see cref="System.Collections.ICollection"></see> is synchronized (thread-safe).
		/// </summary>
		/// <value>true if the <see cref="System.Collections.ICollection"></see> is synchronized; otherwise, false.</value>
		public bool IsSynchronized 
		{
			get 
			{ 
				return false; 
			}
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="System.Collections.ICollection"></see>.
		/// </summary>
		/// <returns>The number of elements contained in the <see cref="System.Collections.ICollection"></see>.</returns>
		/// <filterpriority>1</filterpriority>
		public int Count
		{
			get { return sourceFiles.Count; }
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="System.Collections.ICollection"></see>.
		/// </summary>
		/// <returns>An object that can be used to synchronize access to the 
		/// <see cref="System.Collections.ICollection"></see>.</returns>
		public object SyncRoot 
		{
			get 
			{ 
				// The collection object itself is returned, so callers locking SyncRoot lock this
				// instance.
				return this; 
			}
		}

		/// <summary>
		/// Copies the elements of the <see cref="System.Collections.ICollection"></see> to an <see cref="Array"></see>, 
		/// starting at a particular <see cref="Array"></see> index.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="Array"></see> that is the destination of the elements copied 
		/// from <see cref="System.Collections.ICollection"></see>. 
		/// The <see cref="Array"></see> must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in <paramref name="array"></paramref> at which copying begins.</param>
		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			sourceFiles.CopyTo(array, index);
		}

		/// <summary>
		/// Returns an enumerator that can iterate through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"></see> that can be used to iterate through the collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// This is ArrayList's enumerator, so adding a file during enumeration makes the next
			// MoveNext throw.
			return sourceFiles.GetEnumerator();
		}


		#endregion

		#region Methods

		/// <summary>
		/// Adds the specified source file to the collection
		/// </summary>
		/// <param name="sourceFile">The <see cref="SourceFile"/> to add.</param>
		public void Add(SourceFile sourceFile)
		{
			ArgumentCheck.IsNotNull(sourceFile, "sourceFile");

			// Duplicates are detected with ArrayList.Contains, which uses Equals. The name indexer
			// returns only the first of any entries sharing a FileName.
			if (sourceFiles.Contains(sourceFile))
			{
				throw new InvalidOperationException("The SourceFile already exists in the collection.");
			}

			sourceFiles.Add(sourceFile);
		}

		/// <summary>
		/// Copies the elements of the collection to the specified <see cref="SourceFile"/> array, 
		/// starting at a particular index.
		/// </summary>
		/// <param name="sourceFiles">The one-dimensional array of <see cref="SourceFile"/> objects 
		/// that is the destination of the elements copied from the <see cref="SourceFileCollection"/>. 
		/// The array must have zero-based indexing.</param>
		/// <param name="index">The zero-based index in the array at which copying begins.</param>
		public void CopyTo(SourceFile [] sourceFiles, int index)
		{
			((ICollection) this).CopyTo(sourceFiles, index); 
		}

		/// <summary>
		/// Persists the source files to the specified directory.
		/// </summary>
		/// <param name="path">The path to the directory to persist the source files.</param>
		/// <returns>An array containing the full paths of each file persisted to disk.</returns>
		public string[] PersistSourceFiles(string path)
		{
			// CreateDirectory does nothing if the directory exists, and FileMode.Create overwrites
			// existing files. The returned array is parallel to the collection: aFiles[f] is the
			// path written for this[f]. If a write throws, files already written stay on disk and
			// no array is returned.
			ArgumentCheck.IsNotNullOrEmpty(path, "path");

			// create directory if it doesn't already exist
			Directory.CreateDirectory(path);

			string[] aFiles = new string[this.Count]; 
			for (int f=0; f < this.Count; f++)
			{
				// construct full name of source file
				string fullName = System.IO.Path.Combine(path, this[f].FileName);

				// get source file for compilation handler from server object
				using (FileStream file = new FileStream(fullName, FileMode.Create))
				{
					// StreamWriter over a stream writes UTF-8 without a byte order mark.
					using (StreamWriter writer = new StreamWriter(file))
					{
						writer.Write(this[f].GetSource());
					}
				}

				aFiles[f] = fullName;
			}

			return aFiles;
		}

		#endregion
	}
}
