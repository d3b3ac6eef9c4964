using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Xml.XPath;
using Torleren.Common.Globalization;
using Torleren.Common.Queuing;
using Torleren.Common.Caching;
using Torleren.Common.VelleliaGraph;
using Torleren.Common.ConfigurationFileManagement;
namespace Torleren.Common.Queuing
{
	/// <summary>
	/// Defines a queue that persists to disk.
	/// </summary>
	public sealed class PersistentQueue : IQueue, IEnumerable, IDisposable, IPersistentQueueTest
	{
		/// <summary>
		/// Guards the in-memory queue and the enabled, held and disposed flags; the process
		/// callback in Process runs outside this lock so a slow handler does not block Enqueue or
		/// Count.
		/// </summary>
		object syncRoot = new object();
		IFormatter formatter;
		Queue simple;

		string simpleFilePath;
		string tailFilePath;
		string headFilePath;

		ProcessQueueEntry processMethod;

		string name;
		bool disposed;
		bool enabled = true;

		/// <summary>
		/// Gets the number of items in the queue.
		/// </summary>
		public int Count
		{
			get
			{
				lock (this.syncRoot)
				{
					return simple.Count;
				}
			}
		}

		/// <summary>
		/// Gets the name of this queue.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		bool allowProcessing = true;

		/// <summary>
		/// Gets or sets whether processing is allow for the queue (i.e. dequeue/process queued items is allowed).
		/// </summary>
		public bool AllowProcessing
		{
			get { return (allowProcessing); }
			set  { lock (this.syncRoot) { allowProcessing = value; } }
		}

		/// <summary>
		/// Gets or sets whether the queue is enabled (i.e. items can still be enqueued and dequeued). When set to false the queue
		/// will process entries as they are enqueued like a normal queue.
		/// </summary>
		/// <exception cref="InvalidOperationException">You cannot disable a queue whilst it has 'AllowProcessing' set to false.</exception>
		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (enabled != value)
				{
					lock (this.syncRoot)
					{
						if (!value)
						{
							if (!allowProcessing)
								throw new InvalidOperationException("Cannot disable queue whilst processing is disabled");

							// Drains every queued entry through the process callback before
							// disabling, because once disabled Enqueue hands items straight to the
							// callback and nothing queued would be processed again. A
							// ProcessingException that does not ask for dequeue stops the drain
							// and leaves the queue enabled.
							while (this.simple.Count > 0)
							{
								try
								{
									// Peek before dequeue, so an entry whose processing throws
									// stays at the front of the queue.
									this.processMethod(this.peek());
									this.dequeue();
								}
								catch (ProcessingException pe)
								{
									if (pe.Dequeue)
									{
										this.dequeue();
									}
									else
										throw;
								}
							}
						}

						enabled = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets whether this queue is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { lock (this.syncRoot) { return disposed; } }
		}

		/// <summary>
		/// Picks the load strategy from how many matching files sit in the folder: none gives an
		/// empty queue, one a saved whole queue, two a head and tail pair, more a head, tail and
		/// numbered chunks.
		/// </summary>
		private PersistentQueue(string folderPath, string name, ProcessQueueEntry processMethod)
		{
			this.processMethod = processMethod;
			this.name = name;
			this.formatter = new PersistentQueueFormatter();

			// build full paths
			this.simpleFilePath = Path.Combine(folderPath, name + ".xml");
			// ChangeExtension replaces only ".xml", so a queue named "jobs" uses "jobs.xml",
			// "jobs.tail.xml" and "jobs.head.xml".
			this.tailFilePath = Path.ChangeExtension(this.simpleFilePath, ".tail.xml");
			this.headFilePath = Path.ChangeExtension(this.simpleFilePath, ".head.xml");

			// search for existing files
			string[] filePaths = queueFiles(folderPath, name);

			// The whole-queue file alongside split or chunk files is an inconsistent state, so
			// everything is treated as corrupt.
			if (File.Exists(simpleFilePath) && filePaths.Length > 1)
			{
				// we have and original and other files, this is bad and not
				// expected so cleanup
				this.corruptionCleanup();
			}
			else switch (filePaths.Length)
			{
				case 0:
					// no files, create with new queue
					this.simple = new Queue();
					break;
				case 1:
					// a single original file
					this.loadSimple(filePaths);
					break;
				case 2:
					// two files should only be the original and transaction file(s)
					this.loadSplit(filePaths);
					break;
				default:
					// many files, more than two files containing chunked queue
					this.loadChunked(filePaths);
					break;
			}
		}

		/// <summary>
		/// Opens a previously existing persistent queue from disk.
		/// </summary>
		/// <param name="folderPath">The folder containing the queue data.</param>
		/// <param name="name">The name of the queue.</param>
		/// <param name="processMethod">A method to call when processing items.</param>
		/// <returns>A persistent queue reflecting the current contents of the queue file.</returns>
		public static PersistentQueue Open(string folderPath, string name, ProcessQueueEntry processMethod)
		{
			ArgumentCheck.IsNotNullOrEmpty(folderPath, "folderPath");
			ArgumentCheck.IsNotNullOrEmpty(name, "name");
			// Queue names must be unique within QueueManager; Dispose deregisters the name so it
			// can be opened again.
			ArgumentCheck.IsTrue(QueueManager.FindQueue(name) == null, "name", "The queue cannot be registered ,as a queue with the name '{0}' already exists.", new object[] { QueueManager.FindQueue(name) });
			ArgumentCheck.IsTrue(Directory.Exists(folderPath), "folderPath", "Folder path '{0}' does not exist", folderPath);
			ArgumentCheck.IsNotNull(processMethod, "processMethod");

			PersistentQueue q = new PersistentQueue(folderPath, name, processMethod);
			QueueManager.Register(q);
			return q;
		}

		/// <summary>
		/// Processes the first entry in this queue.
		/// </summary>
		/// <exception cref="InvalidOperationException">The queue is disabled, held or empty.</exception>
		public void Process()
		{
			object entry = null;

			lock (this.syncRoot)
			{
				this.checkDisposed();

				if (!this.enabled)
					throw new InvalidOperationException("The queue is disabled");

				if (!this.allowProcessing)
					throw new InvalidOperationException("The queue is held");

				if (this.simple.Count == 0)
					throw new InvalidOperationException("The queue is empty");

				if (this.simple.Count > 0)
					entry = this.peek();
			}

			try
			{
				// The callback runs without the lock; the dequeue afterwards takes the lock again
				// and checks that the entry is still at the front, because Clear or another caller
				// may have changed the queue meanwhile.
				if (null != entry)
				{
					this.processMethod(entry);

					lock (this.syncRoot)
					{
						if (this.simple.Count > 0 && object.ReferenceEquals(this.peek(), entry))
							this.dequeue();
					}
				}
			}
			catch (ProcessingException pe)
			{
				// if we get a processing exception we check if we need to dispose of the 'failed' item
				if (pe.Dequeue)
				{
					lock (this.syncRoot)
					{
						if (this.simple.Count > 0 && object.ReferenceEquals(this.peek(), entry))
							this.dequeue();
					}
				}
				// rethrow exception
				throw;
			}
			catch(Exception ex)
			{
				// Any other failure is wrapped with the entry and dequeue set to false, so the
				// entry stays queued for a later attempt.
				throw new ProcessingException(entry, false, Convert.ToString(ex, DisplayFormatInfo.InvariantDisplayFormat), ex);
			}
		}

		private static string[] queueFiles(string folderPath, string name)
		{
			ArrayList matches = new ArrayList();
			foreach (string path in Directory.GetFiles(folderPath, name + "*.xml"))
			{
				string fileName = Path.GetFileName(path);
				if (fileName.Length < name.Length + 4 || !fileName.StartsWith(name, StringComparison.OrdinalIgnoreCase) || !fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
					continue;
				string middle = fileName.Substring(name.Length, fileName.Length - name.Length - 4);
				bool isNumber = middle.Length > 1 && middle[0] == '.';
				for (int i = 1; i < middle.Length; i++)
					isNumber &= middle[i] >= '0' && middle[i] <= '9';
				if (middle.Length == 0 || string.Compare(middle, ".head", true) == 0 || string.Compare(middle, ".tail", true) == 0 || isNumber)
					matches.Add(path);
			}
			return (string[])matches.ToArray(typeof(string));
		}

		private void checkDisposed()
		{
			if (this.disposed)
				throw new ObjectDisposedException("The Persistent Queue has been flushed to disk and is disposed.");
		}

		private void enqueue(object obj)
		{
			this.simple.Enqueue(obj);
		}

		private object dequeue()
		{
			return this.simple.Dequeue();
		}

		private object peek()
		{
			return this.simple.Peek();
		}

		#region Loading static queue files

		private void loadSimple(string[] filepaths)
		{
			if (!File.Exists(simpleFilePath))
				this.corruptionCleanup();

			try
			{
				this.simple = loadQueueChunk(this.simpleFilePath);

				// if successful we finish by cleaning up extra files
				cleanup(this.simpleFilePath);
			}
			catch (OutOfMemoryException)
			{
				// rethrow out of mem
				throw;
			}
			catch
			{
				// Any load failure except out-of-memory renames and removes the files, then
				// throws, so a damaged file never loads partially.
				this.corruptionCleanup();
			}
		}

		private void loadSplit(string[] filepaths)
		{
			if (!File.Exists(this.tailFilePath))
				this.corruptionCleanup();

			if (!File.Exists(this.headFilePath))
				this.corruptionCleanup();

			try
			{
				// load two files
				Queue tail = loadQueueChunk(this.tailFilePath);
				Queue head = loadQueueChunk(this.headFilePath);

				// re-build one queue
				Queue reformed = new Queue(tail.Count + head.Count);

				// insert head first (order), then tail
				move(head, reformed);
				move(tail, reformed);

				this.simple = reformed;

				// clean up unneeded files
				cleanup(this.headFilePath, this.tailFilePath);
			}
			catch (OutOfMemoryException)
			{
				// rethrow out of mem
				throw;
			}
			catch
			{
				this.corruptionCleanup();
			}
		}

		private void loadChunked(string[] filepaths)
		{
			if (!File.Exists(this.tailFilePath))
				this.corruptionCleanup();

			if (!File.Exists(this.headFilePath))
				this.corruptionCleanup();

			try
			{
				// iteration values available
				long minIteration = 0;
				long maxIteration = 0;

				// new queue that contains *all* entires
				Queue simpleQueue = new Queue();

				foreach (string path in filepaths)
				{
					// Chunk files look like "name.3.xml", so the last dot segment of the name
					// without extension is the sequence number, or "head" or "tail".
					string[] pathSplit = Path.GetFileNameWithoutExtension(path).Split('.');
					string chunkPortion = pathSplit[pathSplit.Length - 1];

					if ((string.Compare(chunkPortion, "tail", true)) != 0 &&
						(string.Compare(chunkPortion, "head", true)) != 0)
					{
						// get the sequence numer
						long seqNumber = long.Parse(chunkPortion, DisplayFormatInfo.InvariantDisplayFormat);
						// Zero means unset here, so sequence numbers start at one, as rechunk
						// writes them.
						minIteration = (minIteration == 0 || seqNumber < minIteration) ? seqNumber : minIteration;
						maxIteration = (maxIteration == 0 || seqNumber > maxIteration) ? seqNumber : maxIteration;
					}
				}

				// check to make sure we have the chunked files we are expecting, and merge them in sequence order
				for (long c = minIteration; c <= maxIteration; c++)
				{
					string chunkName = Path.ChangeExtension(this.simpleFilePath, string.Format(DisplayFormatInfo.InvariantDisplayFormat, ".{0}.xml", c));

					if (!File.Exists(chunkName))
						throw new NotSupportedException();

					// merge queue
					move(loadQueueChunk(chunkName), simpleQueue);
				}

				// the contents of the chunk files between are valid

				// load tail and head
				Queue tail = loadQueueChunk(this.tailFilePath);
				Queue head = loadQueueChunk(this.headFilePath);

				// re-build one queue
				Queue reformed = new Queue();

				// insert head chunk first, then chunks, then tail
				move(head, reformed);
				move(simpleQueue, reformed);
				move(tail, reformed);

				// and finally assign to our simple
				this.simple = reformed;

				// clean up unneeded files
				cleanup(new string[] { this.headFilePath, this.tailFilePath });
				// and the loaded chunks
				cleanup(filepaths);
			}
			catch (OutOfMemoryException)
			{
				// rethrow out of mem
				throw;
			}
			catch
			{
				this.corruptionCleanup();
			}
		}

		private Queue loadQueueChunk(string filePath)
		{
			using (Stream fs = File.OpenRead(filePath))
			{
				return (Queue)this.formatter.Deserialize(fs);
			}
		}

		private static void cleanup(params string[] fileNames)
		{
			foreach (string fileName in fileNames)
			{
				try
				{
					if (File.Exists(fileName))
						File.Delete(fileName);
				}
				catch (Exception ex)
				{
					// A failed delete is only logged; the queue is already loaded in memory.
					Diagnostics.Write(new ExceptionDiagnosticMessage(ex, "Peristent queue could not clean up file '{1}'.", fileName));
				}
			}
		}

		/// <summary>
		/// Always throws after resetting the queue, so the constructor and Open fail after it runs.
		/// </summary>
		private void corruptionCleanup()
		{
			string guid = Guid.NewGuid().ToString("D", DisplayFormatInfo.InvariantDisplayFormat);

			string[] files = queueFiles(Path.GetDirectoryName(this.simpleFilePath), this.name);

			foreach (string file in files)
			{
				// rename existing files to avoid corruption happening again on next start up
				File.Move(file, Path.ChangeExtension(file, guid));
			}

			// delete any files old or new
			files = queueFiles(Path.GetDirectoryName(this.simpleFilePath), this.name);

			foreach (string file in files)
			{
				File.Delete(file);
			}

			// create new queue
			this.simple = new Queue();

			// The message carries the GUID so the renamed files can be found.
			throw new NotSupportedException(string.Format(DisplayFormatInfo.InvariantDisplayFormat, "Corruption detected in persistent queue files. Corrupt files renamed to '{0}'.", guid));
		}

		#endregion

		static void move(Queue source, Queue target)
		{
			while (source.Count > 0)
			{
				target.Enqueue(source.Dequeue());
			}
		}

		private void flush()
		{
			if (this.disposed)
				return;

			// only write the simple queue if we actually have items
			if (this.simple.Count > 0)
			{
				// Create truncates any existing file, so no old trailing bytes remain.
				using (Stream fs = File.Create(this.simpleFilePath))
				{
					this.formatter.Serialize(fs, this.simple);
				}

				this.simple.Clear();
			}
		}

		/// <summary>
		/// Enqueues the specified object.
		/// </summary>
		/// <param name="obj">The object to queue.</param>
		/// <exception cref="ArgumentException"><paramref name="obj"/> is a disposable object, or <paramref name="obj"/> is not a serializable object.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="obj"/> is null.</exception>
		public void Enqueue(object obj)
		{
			ArgumentCheck.IsNotNull(obj, "obj");
			// The queue is written with a formatter, so items must be serializable; disposable
			// items are refused because they would be stored and reloaded without their resources.
			ArgumentCheck.IsTrue(obj.GetType().IsSerializable, "obj", "Items added to the persistent queue must be serializable");
			ArgumentCheck.IsFalse(obj is IDisposable, "obj", "Items added to the persistent queue must not be 'disposable'");

			// Enabled is read outside the lock, and when disabled the item is processed at once on
			// the caller's thread without being stored.
			if (this.enabled)
			{
				lock (this.syncRoot)
				{
					this.checkDisposed();
					this.enqueue(obj);
				}
			}
			else
			{
				// enqueue as immediatly process - maintains logic for existing calls that may be expecting items to be actually processed
				this.processMethod(obj);
			}
		}

		/// <summary>
		/// Dequeues an item at the front of the queue. If processing of the queue is not allowed (held), the item is not
		/// actually removed from the queue.
		/// </summary>
		/// <returns>The item at the front of the queue.</returns>
		/// <exception cref="InvalidOperationException">The queue is disabled, held or empty.</exception>
		public object Dequeue()
		{
			lock (this.syncRoot)
			{
				this.checkDisposed();

				if (!this.enabled)
					throw new InvalidOperationException("The queue is disabled");

				if (!this.allowProcessing)
					throw new InvalidOperationException("The queue is held");

				if (this.simple.Count == 0)
					throw new InvalidOperationException("The queue is empty");

				return this.dequeue();
			}
		}

		/// <summary>
		/// Returns the item at the front of the queue.
		/// </summary>
		/// <returns>The item at the front of the queue.</returns>
		/// <exception cref="InvalidOperationException">The queue is disabled or empty.</exception>
		public object Peek()
		{
			lock (this.syncRoot)
			{
				this.checkDisposed();

				if (!this.enabled)
					throw new InvalidOperationException("The queue is disabled");

				if (this.simple.Count == 0)
					throw new InvalidOperationException("The queue is empty");

				return this.peek();
			}
		}

		/// <summary>
		/// Attempts to return the item at the front of the queue without actually dequeuing it in-case of error.
		/// </summary>
		/// <param name="queueItem">The item if successful or null if not.</param>
		/// <returns>False if the queue is empty or an error occurred in attempting peek. Otherwise the item is returned.</returns>
		public bool TryPeek(out object queueItem)
		{
			lock (this.syncRoot)
			{
				queueItem = null;
				bool retVal = false;

				if (this.simple.Count > 0)
				{
					try
					{
						queueItem = this.simple.Peek();
						retVal = true;
					}
					catch
					{
					}
				}

				return retVal;
			}
		}

		/// <summary>
		/// Clears all entries from the persistent queue.
		/// </summary>
		public void Clear()
		{
			lock (this.syncRoot)
			{
				this.checkDisposed();

				this.simple.Clear();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Enumerates the live queue without the lock, so changes made during enumeration make
			// the enumerator throw.
			return this.simple.GetEnumerator();
		}

		/// <summary>
		/// Flushes the queue to disk and disposes of resources.
		/// </summary>
		public void Dispose()
		{
			lock (this.syncRoot)
			{
				// Flushing to disk happens once; a later Dispose does nothing, and other members
				// then throw ObjectDisposedException.
				if (!this.IsDisposed)
				{
					QueueManager.Deregister(this.name);
					this.flush();
					this.disposed = true;
				}
			}
		}

		void IPersistentQueueTest.PersistWithSplit(int numberOfEntries)
		{
			this.rechunk(numberOfEntries);
		}

		void IPersistentQueueTest.PersistWithChunked(int numberOfEntries)
		{
			this.rechunk(numberOfEntries);
		}

		/// <summary>
		/// Splits the queue into a head file of chunkSize entries, numbered chunk files from 1 and
		/// a tail file with the rest. For example, 10 entries with a size of 3 give a head of 3,
		/// chunks 1 and 2 of 3 each, and a tail of 1. The whole-queue file is removed afterwards,
		/// and simple becomes null, leaving the instance unusable.
		/// </summary>
		private void rechunk(int chunkSize)
		{
			long iteration = 0;

			// head first
			Queue next = new Queue(chunkSize);
			// Needs at least chunkSize entries, or Dequeue throws on the empty queue.
			for (int c = 0; c < chunkSize; c++)
			{
				next.Enqueue(this.simple.Dequeue());
			}

			// save
			this.saveQueueChunk(this.headFilePath, next);

			// if chunked
			if (this.simple.Count > chunkSize)
			{
				while (this.simple.Count > chunkSize)
				{
					next = new Queue();
					for (int c = 0; c < chunkSize; c++)
					{
						next.Enqueue(this.simple.Dequeue());
					}

					// save chunk
					this.saveQueueChunk(Path.ChangeExtension(this.simpleFilePath, string.Format(DisplayFormatInfo.InvariantDisplayFormat, ".{0}.xml", ++iteration)), next);
				}
			}

			// remaining is simple
			Queue remaining = this.simple;
			this.simple = null;

			// and save to tail
			this.saveQueueChunk(this.tailFilePath, remaining);

			// remove simple file
			File.Delete(this.simpleFilePath);
		}

		private void saveQueueChunk(string filePath, Queue queue)
		{
			using (Stream fs = File.Create(filePath))
			{
				this.formatter.Serialize(fs, queue);
			}
		}
	}
}
