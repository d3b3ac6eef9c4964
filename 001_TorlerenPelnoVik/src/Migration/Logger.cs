/*
 * Writes the migration's tab-separated log through one static instance. Open creates that instance
 * only when logging is enabled in settings, writes a header row into an empty file and logs a
 * startup record. Log calls made before Open or after Close are ignored, and Close releases the
 * file. Each line carries the current project, table, function and a record text, usually built
 * with the nested CSV helper.
 */
using System;
using System.IO;
using System.Resources;

using Torleren.PelnoVik.Dbf;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Migration
{
	class Logger : IDisposable
	{
		private const string FILE_NAME = "Torleren.PelnoVik.Migration";
		private const string FILE_EXT = ".log";
		public const string SEPARATOR = "\t";

		#region Fields

		/// <summary>
		/// A TextWriter for writing to.
		/// </summary>
		private StreamWriter _stream;

		/// <summary>
		/// Single shared instance; null means logging is disabled or not opened, and every static
		/// member checks it.
		/// </summary>
		private static Logger theLogger;
		private string _currentProject;
		private string _filePath;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Setting it while no logger is open has no effect, so the project must be set after Open
		/// for lines to carry it.
		/// </summary>
		public static string CurrentProject
		{
			set { if (null != theLogger) theLogger._currentProject = value; }
			get { return (null != theLogger ? theLogger._currentProject : ""); }
		}

		#endregion Properties

		public static void Open(bool append)
		{
			if (!Enabled)
				return;

			theLogger = new Logger(append);

			CSV startupRecord = new CSV();
			startupRecord.Add(Resources.LogLabelTime, DateTime.Now.ToString());

			// The startup line is written with an empty table name and no project, since the
			// project is still unset right after construction.
			Log("", Resources.LogFunctionStartup, startupRecord);
		}

		public static void Close()
		{
			if (null != theLogger)
			{
				theLogger.Dispose();
				theLogger = null;
			}
		}

		public static void Log(String table, String function, object record)
		{
			if (null != theLogger)
				theLogger._stream.WriteLine(theLogger._currentProject + SEPARATOR + table + SEPARATOR + function + SEPARATOR + record.ToString());
		}

		public static void Log(String table, String function)
		{
			if (null != theLogger)
				theLogger._stream.WriteLine(theLogger._currentProject + SEPARATOR + table + SEPARATOR + function);
		}

		private Logger(bool append)
		{
			#region Setup logging file

			_filePath = TorlerenIni.UserPath + FILE_NAME + FILE_EXT;

			if (!append)
			{
				int fileNumber = 1;
				// When not appending, the first free name is used. If the base log and the variant
				// numbered 1 both exist, the loop settles on Torleren.PelnoVik.Migration2.log.
				while (File.Exists(_filePath))
				{
					_filePath = TorlerenIni.UserPath + FILE_NAME + fileNumber.ToString() + FILE_EXT;
					++fileNumber;
				}
			}

			_stream = new StreamWriter(_filePath, true);          

			// The header goes in only when the file is empty, so appending to an earlier non-empty
			// log does not repeat it.
			if (_stream.BaseStream.Length == 0)
			{
				_stream.WriteLine(Resources.LogColumnProject + SEPARATOR + Resources.LogColumnTable + SEPARATOR + Resources.LogColumnFunction + SEPARATOR + Resources.LogColumnRecord + SEPARATOR + Resources.LogColumnComment);
			}

			#endregion Setup logging file
		}

		public void Dispose()
		{
			if (null != _stream)
				_stream.Close();
			_stream = null;
		}

		public static bool Enabled
		{
			get { return Settings.Default.LoggingEnabled; }
		}

		public static string FilePath
		{
			get { return (null != theLogger ? theLogger._filePath : ""); }
		}

		public class CSV
		{
			public string Text = "";

			public CSV() { }

			public CSV(String name, String value) { Add(name, value); }

			/// <summary>
			/// A separator is added only before the second and later pairs. Add("A","1") then
			/// Add("B","2") gives A, colon, space, 1, comma, space, B, colon, space, 2, with the
			/// colon and comma taken from resources.
			/// </summary>
			public void Add(String name, String value)
			{
				if (0 < Text.Length)
					Text += Resources.LogComma + " ";
				Text += name + Resources.LogColon + " " + value;
			}

			public override string ToString()
			{
				return Text;
			}
		}
	}
}
