using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Torleren.Common.Globalization;

namespace Torleren.Common.Caching
{
	/// <summary>
	/// This is a simple object cache that uses Isolated Storage to persist its values (via Serialization).
	/// </summary>
	/// <remarks>
	/// This implementation is <b class="Safety">thread safe</b> for multiple threads in the same process
	/// or different processes.
	/// </remarks>
	public abstract class IsolatedStorageCacheService : ICacheService, IDisposable
	{
		/// <summary>
		/// Definition of the method called (if provided) to get the cache flush value to determine if the cache is out of date.
		/// </summary>
		/// <returns>The up-to-date cache flush value (or any other string that will change if the cache is out of date).</returns>
		public delegate string CacheFlushValueMethod();

		#region Constructors

		/// <summary>
		/// Constructs a cache using Isolated Storage to store all keys and values. The cache will automatically
		/// check for out-of-date data on the default schedule. Any value stored in the cache must be serializable, and
		/// is stored in an isolated file. Each cache name is given a hex identifier in a shared index file, and the
		/// cache's files are named:
		/// 
		/// &lt;Hex&gt;.cache
		/// &lt;Hex&gt;.flush
		/// &lt;Hex&gt;.&lt;Index&gt;.value
		/// 
		/// Values for cached methods are stored in the files with the extension 'value'.
		/// The file with the extension 'cache' contains the list of keys and their corresponding
		/// file names. The file with the extension 'flush' contains the cache flush value.
		/// </summary>
		/// <param name="cacheName">Name of this cache.</param>
		/// <param name="cacheFlushValueMethod">Method called (if provided) to get the cache flush value to determine
		/// if the cache is out of date.</param>
		protected IsolatedStorageCacheService(string cacheName, CacheFlushValueMethod cacheFlushValueMethod) :
			this(cacheName, cacheFlushValueMethod, defaultCacheFlushCheckPeriod) {}

		/// <summary>
		/// Constructs a cache using Isolated Storage to store all keys and values (see overloaded constructor for details).
		/// This constructor also overrides the default of 15 minutes for determining whether the cache is out of date
		/// before accessing a value. Pass <see cref="TimeSpan.MaxValue"/> to never check for validity.
		/// </summary>
		/// <param name="cacheName">Name of this cache.</param>
		/// <param name="cacheFlushValueMethod">Method called (if provided) to get the cache flush value to determine
		/// if the cache is out of date.</param>
		/// <param name="cacheFlushCheckPeriod">Time until the next time the cache is tested for validity.</param>
		protected IsolatedStorageCacheService(string cacheName, CacheFlushValueMethod cacheFlushValueMethod, TimeSpan cacheFlushCheckPeriod)
		{
			// The flush method is called once during validation and must return a non-null value.
			validateCacheName(cacheName);
			validateCacheFlushCheckMethod(cacheFlushValueMethod);
			validateCacheFlushCheckPeriod(cacheFlushCheckPeriod);

			this.cacheName = cacheName;
			this.cacheFlushValueMethod = cacheFlushValueMethod;
			this.cacheFlushCheckPeriod = cacheFlushCheckPeriod;
			// MinValue forces the first checkForCacheFlush to query the flush value straight away.
			nextCacheFlushCheckAt = DateTime.MinValue;

			// The stored flush value is loaded before the check, so a changed source discards
			// values left on disk by earlier runs.
			loadCacheFlushValue();
			loadCache();
			checkForCacheFlush();
		}

		#endregion

		#region Static Fields

		/// <summary>
		/// The minimum of one second stops the flush method from being called on every access.
		/// </summary>
		private static readonly TimeSpan defaultCacheFlushCheckPeriod = TimeSpan.FromMinutes(15);
		private static readonly TimeSpan minimumCacheFlushCheckPeriod = TimeSpan.FromSeconds(1);

		#endregion

		#region Instance Fields

		private readonly object cacheLock = new object();

		#endregion

		#region Properties

		/// <summary>
		/// Gets the number of items in the cache.
		/// </summary>
		public int Count
		{
			get
			{
				checkDisposed();
				checkForCacheFlush();

				return cache.Count;
			}
		}

		/// <summary>
		/// These names are derived lazily from the shared index and stay null if the index cannot
		/// be read. Each getter retries until it succeeds.
		/// </summary>
		private string cacheFileName
		{
			get
			{
				if (cacheFileNameValue == null)
				{
					setCacheFileNameAndMaskValues();
				}

				return cacheFileNameValue;
			}
		}

		private string flushFileName
		{
			get
			{
				if (flushFileNameValue == null)
				{
					setCacheFileNameAndMaskValues();
				}

				return flushFileNameValue;
			}
		}

		private string cacheFileMask
		{
			get
			{
				if (cacheFileMaskValue == null)
				{
					setCacheFileNameAndMaskValues();
				}

				return cacheFileMaskValue;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns true if the specified key is already registered. If it is not registered, you must call the <see cref="Register{T}(string, RegisterDelegate{T})"/>
		/// method to initialize the element in the cache.
		/// </summary>
		public bool IsRegistered(string key)
		{
			ArgumentCheck.IsNotNullOrEmpty(key, "key");

			checkDisposed();

			lock (cacheLock)
			{
				// The IsRegistered flag is not serialized, so keys loaded from disk count as
				// unregistered until Register is called in this process.
				return cache.ContainsKey(key) && cache[key].IsRegistered;
			}
		}
		
		/// <summary>
		/// Registers a unique key with a delegate to generate a value if required (see <see cref="ICacheService.Register{T}(string, RegisterDelegate{T})"/>
		/// for full details).
		/// </summary>
		/// <remarks>
		/// WARNING: Be aware that registering a new key or re-registering will take up a small amount of space
		/// on disk and in the isolated file holding all keys and associated file locations.
		/// </remarks>
		public void Register<T>(string key, RegisterDelegate<T> registerDelegate)
		{
			ArgumentCheck.IsNotNullOrEmpty(key, "key");
			ArgumentCheck.IsNotNull(registerDelegate, "registerDelegate");

			checkDisposed();

			// An existing key reuses its value file name, so re-registering keeps the value
			// already on disk.
			string valueFileName = getValueFileName(key);

			lock (cacheLock)
			{
				// An entry of another T is not removed, so the following Add throws for a key
				// registered under a different type.
				if (cache.ContainsKey(key))
				{
					CachedObject cachedObject = cache[key] as CachedObject<T>;
					if (cachedObject != null)
					{
						cache.Remove(key);
					}
				}

					cache.Add(key, new CachedObject<T>(key, registerDelegate, valueFileName, cacheFileMask, valueFileSuffix));
			}
		}

		/// <summary>
		/// Gets the cached value corresponding to the specified key. If the value is not yet initialized, it will
		/// be automatically initialized using the generation delegate registered previously via <see cref="Register{T}(string, RegisterDelegate{T})"/>.
		/// </summary>
		/// <remarks>
		/// You may receive a stale cache value temporarily until the next cache flush check.
		/// </remarks>
		public T GetValue<T>(string key)
		{
			ArgumentCheck.IsNotNull(key, "key");

			checkDisposed();
			checkForCacheFlush();

			CachedObject cachedObject;

			lock (cacheLock)
			{
				if (!cache.TryGetValue(key, out cachedObject))
				{
					ArgumentCheck.IsTrue(false, "key", "{0} is not in the cache", key);
				}
			}

			CachedObject<T> cachedValue = cachedObject as CachedObject<T>;
			ArgumentCheck.IsTrue(cachedValue != null, "key", "the value is not a {0}", typeof(T));

			// GetValue on the cached object runs outside cacheLock, so concurrent first reads may
			// each call the register delegate.
			return cachedValue.GetValue();
		}

		/// <summary>
		/// Sets the cached value corresponding to the specified key to a new value. This is used when initializing a value
		/// is expensive and you already have the new value.
		/// </summary>
		/// <remarks>
		/// You may receive a stale cache value temporarily until the next cache flush check.
		/// </remarks>
		public void SetValue<T>(string key, T value)
		{
			ArgumentCheck.IsNotNull(key, "key");

			checkDisposed();
			checkForCacheFlush();

			CachedObject cachedObject;

			lock (cacheLock)
			{
				if (!cache.TryGetValue(key, out cachedObject))
				{
					ArgumentCheck.IsTrue(false, "key", "{0} is not in the cache", key);
				}
			}

			CachedObject<T> cachedValue = cachedObject as CachedObject<T>;
			ArgumentCheck.IsTrue(cachedValue != null, "key", "the value is not a {0}", typeof(T));

			cachedValue.SetValue(value);
		}

		/// <summary>
		/// Releases this cache but NOT isolated file representing this cache on disk. It is not necessary to call this method.
		/// </summary>
		public void Dispose()
		{
			if (!isDisposed)
			{
				// save the updated cache to disk
				saveCache();

				isDisposed = true;

				lock (cacheLock)
				{
					foreach (CachedObject cachedObject in cache.Values)
					{
						cachedObject.Dispose();
					}

					cache.Clear();
					cache = null;

					cacheMutex.Close();
					cacheMutex = null;
				}
			}

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Destroys this cache by removing all of the isolated files and clearing the cache.
		/// </summary>
		public void Destroy()
		{
			checkDisposed();

			// delete all file (except the index)
			IsolatedStorageHelper.DeleteFiles(string.Format("{0}.*", cacheFileMask));
			// Only the files are deleted. The in-memory objects are cleared without being
			// disposed.
			cache.Clear();

			saveCache();
		}

		#endregion

		// -------------------------------------------------------------------------

		#region Instance Fields

		/// <summary>
		/// The suffix for the cache file;
		/// </summary>
		private const string cacheFileSuffix = "cache";
		private string cacheFileNameValue;
		
		/// <summary>
		/// The suffix for the flush file;
		/// </summary>
		private const string flushFileSuffix = "flush";
		private string flushFileNameValue;

		/// <summary>
		/// The suffix for the cached value files;
		/// </summary>
		private const string valueFileSuffix = "value";
		private string cacheFileMaskValue;

		private readonly string cacheName;

		private string cacheFlushValue;
		private DateTime nextCacheFlushCheckAt;
		private readonly TimeSpan cacheFlushCheckPeriod;
		private readonly CacheFlushValueMethod cacheFlushValueMethod;

		private Dictionary<string, CachedObject> cache;
		private Mutex cacheMutex;

		private bool isDisposed;

		#endregion

		#region Methods

		private void checkDisposed()
		{
			if(isDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		private void checkForCacheFlush()
		{
			// Between checks, reads may return stale values for up to the check period.
			if (DateTime.UtcNow <= nextCacheFlushCheckAt)
			{
				return;
			}

			// The flush method is called outside the lock, so a slow source does not block other
			// cache users.
			string newCacheFlashValue = cacheFlushValueMethod();

			lock (cacheLock)
			{
				if (cacheFlushValue != newCacheFlashValue)
				{
					// All value files for this cache are deleted together. Each object then takes
					// a new file name on its next write.
					IsolatedStorageHelper.DeleteFiles(string.Format("{0}.*.{1}", cacheFileMask, valueFileSuffix));

					foreach (CachedObject cachedObject in cache.Values)
					{
						cachedObject.Flush();
					}

					cacheFlushValue = newCacheFlashValue;
					saveCacheFlushValue();
				}

				// MaxValue disables later checks. It is handled separately because adding MaxValue
				// to the current time would overflow.
				if (cacheFlushCheckPeriod == TimeSpan.MaxValue)
				{
					nextCacheFlushCheckAt = DateTime.MaxValue;
				}
				else
				{
					nextCacheFlushCheckAt = DateTime.UtcNow.Add(cacheFlushCheckPeriod);
				}
			}
		}
		
		private void loadCache()
		{
			lock (cacheLock)
			{
				// A named mutex is system-wide, so processes that use the same cache name
				// serialize their access to the index file.
				cacheMutex = new Mutex(false, string.Format("{0}.{1}", typeof(IsolatedStorageCacheService).FullName, cacheName));

				try
				{
					cacheMutex.WaitOne();
					// A missing, empty or unreadable file gives an empty cache instead of an
					// error.
					cache = IsolatedStorageHelper.LoadFromFile(cacheFileName) as Dictionary<string, CachedObject> ??
							new Dictionary<string, CachedObject>();
				}
				finally
				{
					cacheMutex.ReleaseMutex();
				}
			}
		}

		private void saveCache()
		{
			lock (cacheLock)
			{
				try
				{
					cacheMutex.WaitOne();
					IsolatedStorageHelper.SaveToFile(cacheFileName, cache);
				}
				finally
				{
					cacheMutex.ReleaseMutex();
				}
			}
		}

		private void loadCacheFlushValue()
		{
			cacheFlushValue = IsolatedStorageHelper.LoadFromFile(flushFileName) as string;
		}

		private void saveCacheFlushValue()
		{
			IsolatedStorageHelper.SaveToFile(flushFileName, cacheFlushValue);
		}

		private string getValueFileName(string key)
		{
			if (cacheFileMask == null)
			{
				return null;
			}

			CachedObject cachedObject;
			if (!cache.TryGetValue(key, out cachedObject))
			{
				return null;
			}

			return cachedObject.FileName;
		}

		private static void validateCacheName(string testCacheName)
		{
			ArgumentCheck.IsNotNullOrEmpty(testCacheName, "cacheName");
		}

		private static void validateCacheFlushCheckMethod(CacheFlushValueMethod cacheFlushValueMethod)
		{
			ArgumentCheck.IsNotNull(cacheFlushValueMethod, "cacheFlushValueMethod");

			// The flush method is called once here only to reject a method that returns null.
			string value = cacheFlushValueMethod();
			ArgumentCheck.IsNotNull(value, "cacheFlushValueMethod result");
		}

		private static void validateCacheFlushCheckPeriod(IComparable cacheFlushCheckPeriod)
		{
			ArgumentCheck.GreaterOrEqual(
				cacheFlushCheckPeriod,
				minimumCacheFlushCheckPeriod,
				"cacheFlushCheckPeriod");
		}

		private void setCacheFileNameAndMaskValues()
		{
			string indexedFileName = getCacheFileNameFromIndex();
			if (indexedFileName == null)
			{
				return;
			}

			cacheFileNameValue = indexedFileName;
			// For example, "0003.cache" becomes the flush name "0003.flush" and the mask "0003".
			flushFileNameValue = cacheFileNameValue.Replace(cacheFileSuffix, flushFileSuffix);
			cacheFileMaskValue = cacheFileNameValue.Remove(cacheFileNameValue.IndexOf(cacheFileSuffix) - 1);
		}

		private string getCacheFileNameFromIndex()
		{
			Mutex indexMutex;
			string indexedFileName = null;
			Dictionary<string, string> index;

			try
			{
				// One index is shared by every cache for the user. The mutex serializes edits to
				// it across processes.
				indexMutex = new Mutex(false, string.Format("{0}.CacheIndex", typeof(IsolatedStorageCacheService).FullName));
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex);
				return indexedFileName;
			}

			try
			{
				indexMutex.WaitOne();

				using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForDomain())
				{
					using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("cache.index", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
					{
						BinaryFormatter formatter = new BinaryFormatter();

						try
						{
							index = (Dictionary<string, string>)formatter.Deserialize(stream);
						}
						catch (Exception ex)
						{
							Trace.WriteLine(ex);

							try
							{
								// An unreadable index makes the existing file names meaningless,
								// so every file in the store is removed and numbering restarts.
								foreach (string file in storeFile.GetFileNames("*"))
								{
									if (file != "cache.index")
									{
										storeFile.DeleteFile(file);
									}
								}
							}
							catch (Exception deleteException)
							{
								Trace.WriteLine(deleteException);
							}

							index = new Dictionary<string, string>();
						}

						if (!index.ContainsKey(cacheName))
						{
							// The new id is the current count in four hex digits. The fifth cache
							// gets "0004.cache".
							index.Add(cacheName, string.Format("{0:X4}.{1}", index.Count, cacheFileSuffix));
						}

						// Rewriting from the start without truncating relies on the index only
						// ever growing, so no old bytes remain at the end.
						stream.Seek(0, SeekOrigin.Begin);
						formatter.Serialize(stream, index);
						stream.Flush();
						stream.Close();
					}

					storeFile.Close();
				}

				// On any failure this stays null, and the file-name getters try again on their
				// next use.
				indexedFileName = index[cacheName];
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex);
			}
			finally
			{
				indexMutex.ReleaseMutex();
				indexMutex.Close();
			}

			return indexedFileName;
		}

		#endregion

		#region CachedObject

		[Serializable]
		private abstract class CachedObject : IDisposable
		{
			#region Instance Fields

			protected string fileName;

			/// <summary>
			/// Runtime state is not serialized. Only the file name and the key data persist across
			/// runs.
			/// </summary>
			[NonSerialized]
			private bool isDisposed;
			[NonSerialized]
			private bool isRegistered;

			#endregion

			#region Properties

			public string FileName
			{
				get { return fileName; }
			}

			protected bool IsDisposed
			{
				get { return isDisposed; }
			}

			public bool IsRegistered
			{
				get { return isRegistered; }
				protected set { isRegistered = value; }
			}

			#endregion

			#region Methods

			public void Dispose()
			{
				if (!isDisposed)
				{
					isDisposed = true;

					DisposeValue();
				}
				GC.SuppressFinalize(this);
			}

			public abstract void Flush();

			protected void CheckDisposed()
			{
				if (isDisposed)
				{
					throw new ObjectDisposedException(ToString());
				}
			}

			protected abstract void DisposeValue();
			#endregion
		}

		[Serializable]
		private class CachedObject<T> : CachedObject
		{
			// this class must be serializable so that it can be used by FileIsolatedStorage.

			#region Readonly Fields

			private readonly string key;
			private readonly string fileNamePrefix;
			private readonly string fileNameSuffix;

			#endregion

			#region Instance Fields

			[NonSerialized]
			private T cachedValue;
			[NonSerialized]
			private bool isValueInCache;

			[NonSerialized]
			private RegisterDelegate<T> registerDelegate;

			#endregion

			#region Constructor

			public CachedObject(
				string key,
				RegisterDelegate<T> registerDelegate,
				string fileNameOnDisk,
				string fileNamePrefix,
				string fileNameSuffix)
			{
				this.fileNamePrefix = fileNamePrefix;
				this.fileNameSuffix = fileNameSuffix;
				
				resetFileNameToUse(fileNameOnDisk);

				this.key = key;
				this.registerDelegate = registerDelegate;

				IsRegistered = true;
				cachedValue = default(T);
			}

			#endregion

			#region Methods

			public T GetValue()
			{
				CheckDisposed();

				if (!isValueInCache)
				{
					object loadedValue = loadValue();
					
					if (loadedValue == null)
					{
						// A missing or empty value file, or one that cannot be read, means the
						// value is regenerated and written back.
						cachedValue = registerDelegate();
						saveValue(cachedValue);
					}
					else
					{
						try
						{
							cachedValue = (T)loadedValue;
						}
						catch (InvalidCastException)
						{
							cachedValue = registerDelegate();
							saveValue(cachedValue);
						}
					}

					isValueInCache = true;
				}

				return cachedValue;
			}

			public void SetValue(T value)
			{
				CheckDisposed();

				cachedValue = value;
				saveValue(cachedValue);

				isValueInCache = true;
			}

			public override void Flush()
			{
				CheckDisposed();

				// Passing null allocates a new file, since the old value files were deleted by the
				// flush check.
				resetFileNameToUse(null);
				cachedValue = default(T);
				isValueInCache = false;
			}

			public override string ToString()
			{
				if (IsDisposed)
				{
					return string.Format(DisplayFormatInfo.InvariantDisplayFormat, "Cached[{0}] (Disposed)", key);
				}
				return string.Format(DisplayFormatInfo.InvariantDisplayFormat, "Cached[{0}] = [{1}]", key, cachedValue);
			}

			protected override void DisposeValue()
			{
				IDisposable disposeValue = cachedValue as IDisposable;
				if (disposeValue != null)
				{
					disposeValue.Dispose();
				}

				registerDelegate = null;
				cachedValue = default(T);
			}

			private void resetFileNameToUse(string fileNameOnDisk)
			{
				if (fileNameOnDisk != null)
				{
					this.fileName = fileNameOnDisk;
				}
				else
				{
					// for a new file name increment the index
					int index = IsolatedStorageHelper.GetFileCount(fileNamePrefix + ".*." + fileNameSuffix);
					fileName = string.Format("{0}.{1:X4}.{2}", fileNamePrefix, index, fileNameSuffix);
					// Saving null creates an empty file, which reserves the name so the next count
					// includes it.
					IsolatedStorageHelper.SaveToFile(fileName, null);
				}
			}

			private object loadValue()
			{
				if (fileName != null)
				{
					return IsolatedStorageHelper.LoadFromFile(fileName);
				}
				return null;
			}

			private void saveValue(T value)
			{
				// An object created without a file name keeps its value only in memory.
				if (fileName == null)
				{
					return;
				}

				IsolatedStorageHelper.SaveToFile(fileName, value);
			}

			#endregion
		}
		#endregion

		#region IsolatedStorageHelper

		/// <summary>
		/// Helper class for accessing file storage.
		/// </summary>
		private static class IsolatedStorageHelper
		{
			/// <summary>
			/// Gets the number of files in all directories that match the specific search pattern.
			/// </summary>
			/// <param name="searchPattern">search pattern</param>
			/// <returns>The number of files contained in all directories that match the specific search pattern.</returns>
			public static int GetFileCount(string searchPattern)
			{
				int count = 0;

				try
				{
					using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForDomain())
					{
						count =	storeFile.GetFileNames(searchPattern).Length;
						storeFile.Close();
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
				}

				return count;
			}

			/// <summary>
			/// Delete files in all directories that match the specific search pattern.
			/// </summary>
			/// <param name="searchPattern">search pattern</param>
			public static void DeleteFiles(string searchPattern)
			{
				try
				{
					using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForDomain())
					{
						string[] files = storeFile.GetFileNames(searchPattern);

						foreach(string file in files)
						{
							storeFile.DeleteFile(file);
						}

						storeFile.Close();
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex);
				}
			}


			/// <summary>
			/// Loads an object from the specified file. If the file does not exist, returns a null.
			/// </summary>
			public static object LoadFromFile(string fileName)
			{
				object value = null;
				try
				{
					using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForDomain())
					{
						using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
						{
							// An empty file, such as a reserved name, loads as null, which callers
							// treat as "not cached".
							if (stream.Length > 0)
							{
								BinaryFormatter formatter = new BinaryFormatter();
								value = formatter.Deserialize(stream);
							}
						}
						storeFile.Close();
					}
				}
				catch(Exception ex)
				{
					//file does not exits
					Trace.WriteLine(ex);
				}
			
				return value;
			}

			/// <summary>
			/// Saves an object to the specified file. If the file exists it is overwritten.
			/// </summary>
			public static void SaveToFile(string fileName, object targetObject)
			{
				try
				{
					using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForDomain())
					{
						using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, storeFile))
						{
							// A null object truncates the file to zero length instead of
							// serializing anything.
							if (targetObject != null)
							{
								BinaryFormatter formatter = new BinaryFormatter();
								formatter.Serialize(stream, targetObject);
								stream.Flush();
							}
							stream.Close();
							storeFile.Close();
						}
					}
				}
				catch(Exception ex)
				{
					Trace.WriteLine(ex);
				}
			}
		}
		#endregion
	}
}
