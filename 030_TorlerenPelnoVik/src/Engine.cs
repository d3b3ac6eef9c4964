/*
 * Drives tag generation for outside callers. ValidateTemplate parses a template against the
 * taggen.xsd schema and keeps the parsed template and its details. After that, parameters can be
 * listed and set, the template saved, and Run executed. Run reads the data sources, feeds every
 * input record through a GenerateVisitor when the mode is Add, Merge or MergeXor, and then applies
 * the mode to each output table through DataMerger. Logging goes through the static Logger, and
 * progress goes to an optional native callback.
 */
#region Using Directives

using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Schema;
using System.Diagnostics;
using Torleren.PelnoVik.TagGen.Resources;

#endregion

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		// Interface class
		public class Engine : IEngine, IDisposable
		{
			#region Private attributes & constants

			/// <summary>
			/// File name of the XML schema used to validate templates, looked for beside the
			/// application or this assembly.
			/// </summary>
			private const string SCHEMA = "taggen.xsd";
			private string mSchemaPath;
			private Template mTemplate;
			private TemplateDetails mTemplateInfo;
			private string mDataPath;
			/// <summary>
			/// Filled only by a MergeXor run and keyed by output section name; ValidateTemplate and
			/// Run reset it to null.
			/// </summary>
			private Dictionary<string, DataTable> mOutputData;
			private ProgressCallBackWrapper mProgressCallBack;

			#endregion Private attributes & constants

			#region Constructors

			public Engine()
			{
				// Path.GetDirectoryName strips the base directory's trailing separator, so the
				// application folder is searched first. If the schema is not found there, the path
				// beside this assembly is used whether or not it exists.
				string path = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), SCHEMA);
				if (!File.Exists(path))
				{
					path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SCHEMA);
				}
				mSchemaPath = path;

				// Logger is reached through static members, so this reset touches state that every
				// Engine shares.
				Logger.Reset();
			}

			/// <summary>
			/// The finalizer passes false, which closes nothing; only an explicit Dispose closes
			/// the Logger.
			/// </summary>
			~Engine()
			{
				Dispose(false);
			}

			#endregion Constructors

			#region Public Properties

			// Implementing IEngine
			public string DataPath
			{
				get { return mDataPath; }
				set { mDataPath = value; }
			}

			public string LastErrorMessage
			{
				get { return Logger.LastErrorMessage; }
			}

			#endregion Public Properties

			#region Public methods

			// Implementing IEngine
			public bool ValidateTemplate(string aTemplate)
			{
				Stopwatch watch = new Stopwatch();
				// Earlier results are cleared first, so a failed validation leaves no stale
				// template for later calls.
				mTemplate = null;
				mTemplateInfo = null;
				mOutputData = null;
				Logger.LastErrorMessage = null;

				Logger.Log(LogLevel.Summary, String.Format(Localised.ReadingTemplate, aTemplate), EmptyLine.Before);
				watch.Start();

				// Parse and validate the template
				try
				{
					TemplateParser tp = new TemplateParser(aTemplate, mSchemaPath);
					if (tp.PopulateObject(out mTemplate))
					{
						// ValidateVisitor checks the parsed tree. TemplateVisitor then collects
						// the details returned later by GetTemplateInfo, GetInputInfo and
						// GetOutputInfo.
						ValidateVisitor validateVisitor = new ValidateVisitor(null);
						mTemplate.Accept(validateVisitor);

						mTemplateInfo = new TemplateDetails();
						TemplateVisitor templateVisitor = new TemplateVisitor(mTemplateInfo);
						mTemplate.Accept(templateVisitor);
					}
					else
					{
						// A schema or parse failure is logged with the parser's message; no
						// exception is raised.
						Logger.Error(tp.ValidationErrorMessage);
						return false;
					}
				}
				catch (Exception e)
				{
					logException(e);
					// Any exception discards the partial state, so Run, SetParameter and
					// SaveTemplate then refuse to work.
					mTemplate = null;
					mTemplateInfo = null;
					mOutputData = null;
					return false;
				}

				watch.Stop();
				// Elapsed time is logged in seconds, e.g. 1.25 for 1250 ms.
				Logger.Log(LogLevel.Summary, String.Format(Localised.TemplateValidated, watch.Elapsed.TotalSeconds));
				return true;
			}

			// Implementing IEngine
			public ElementInfo GetTemplateInfo()
			{
				// These three getters return null until a template has validated successfully.
				return (null != mTemplateInfo) ? mTemplateInfo.TemplateInfo : null;
			}

			// Implementing IEngine
			public ElementInfo GetInputInfo()
			{
				return (null != mTemplateInfo) ? mTemplateInfo.InputInfo : null;
			}

			// Implementing IEngine
			public List<ElementInfo> GetOutputInfo()
			{
				return (null != mTemplateInfo) ? mTemplateInfo.OutputInfo : null;
			}

			// Implementing IEngine
			public List<ElementInfo> GetParameterInfo()
			{
				List<ElementInfo> result = null;
				if (null != mTemplate)
				{
					// Each call builds a fresh parameterless ParamVisitor, so the list shows any
					// values set since validation.
					ParamVisitor pv = new ParamVisitor();
					mTemplate.Accept(pv);
					result = pv.ParameterList;
				}

				return result;
			}

			// Implementing IEngine
			public bool SetParameter(string aName, string aValue)
			{
				if (null == mTemplate)
				{
					Logger.Error(string.Format(Localised.ErrorSettingParameter, aName, aValue, Localised.ErrorTemplateNotInitialised));
					return false;
				}

				Logger.LastErrorMessage = null;

				bool result = false;
				try
				{
					// The name/value visitor assigns the value as a literal to each parameter
					// whose name matches, ignoring case. ParameterSetResult stays false when none
					// matched.
					ParamVisitor pv = new ParamVisitor(aName, aValue);
					mTemplate.Accept(pv);

					if (pv.ParameterSetResult)
					{
						Logger.Log(LogLevel.Verbose, string.Format(Localised.ParameterSet, aName, aValue));
						result = true;
					}
					else
					{
						Logger.Error(string.Format(Localised.ErrorSettingParameter, aName, aValue, Localised.ErrorParameterNotFound));
					}
				}
				catch (Exception e)
				{
					// Failures are only logged; the method returns false instead of rethrowing.
					Logger.Error(string.Format(Localised.ErrorSettingParameter, aName, aValue, e.Message));
				}

				return result;
			}

			// Implementing IEngine
			public bool SetLogInfo(string aLogFile, LogLevel aLogLevel)
			{
				Logger.LastErrorMessage = null;
				Logger.Initialize(aLogFile, aLogLevel);
				return true;
			}

			// Implementing IEngine
			public LogLevel SetLogLevel(LogLevel aLogLevel)
			{
				// The previous level is returned so that a caller can restore it afterwards.
				LogLevel oldLogLevel = Logger.LogLevel;
				Logger.LogLevel = aLogLevel;
				return oldLogLevel;
			}

			// Implementing IEngine
			public void Log(LogLevel logLevel, string message)
			{
				Logger.Log(logLevel, message);
			}

			// Implementing IEngine
			public bool SaveTemplate(string aTemplate)
			{
				if (null == mTemplate)
				{
					Logger.Error(string.Format(Localised.ErrorSavingTemplate, Localised.ErrorTemplateNotInitialised));
					return false;
				}

				Logger.LastErrorMessage = null;

				try
				{
					// FileMode.Create overwrites an existing file, and LogVisitor then writes the
					// template through this writer.
					StreamWriter sw = new StreamWriter(new FileStream(aTemplate, FileMode.Create));

					LogVisitor lv = new LogVisitor(sw);
					mTemplate.Accept(lv);
					sw.Flush();
					sw.Close();
					return true;
				}
				catch (Exception e)
				{
					Logger.Error(string.Format(Localised.ErrorSavingTemplate, e.Message));
				}

				return false;
			}

			// Implementing IEngine
			public bool SetProgressCallBack(IntPtr aCallback, IntPtr aCookie)
			{
				// The native callback and its cookie are wrapped once and reused for every later
				// progress report, including those made by DataMerger.
				mProgressCallBack = new ProgressCallBackWrapper(aCallback, aCookie);
				return true;
			}

			// Implementing IEngine
			public bool Run(ProcessMode aMode)
			{
				// Run needs a template from an earlier successful ValidateTemplate.
				if (null == mTemplate)
				{
					Logger.Error(String.Format(Localised.StartingTagGen, Localised.ErrorTemplateNotInitialised));
					return false;
				}

				bool result = false;
				mOutputData = null;
				Logger.LastErrorMessage = null;

				Logger.Log(LogLevel.Summary, Localised.StartingTagGen, EmptyLine.Before);

				try
				{
					// Exceptions from reading, generating or merging end up here: they are logged
					// and the run counts as failed.
					result = execute(aMode);
				}
				catch (Exception e)
				{
					logException(e);
				}

				if (result)
				{
					Logger.Log(LogLevel.Summary, Localised.TagGenOver, EmptyLine.Before);
				}
				else
				{
					Logger.Error(Localised.TagGenFailure);
				}

				return result;
			}

			// Implementing IEngine
			public bool Run(string aTemplateFilename, ProcessMode aMode)
			{
				Logger.LastErrorMessage = null;
				Logger.Log(LogLevel.Summary, Localised.StartingTagGen, EmptyLine.Before);

				// Validation replaces any earlier template, so parameters set before this call do
				// not carry over.
				if (!ValidateTemplate(aTemplateFilename))
				{
					Logger.Error(Localised.TagGenFailure);
					return false;
				}

				return Run(aMode);
			}

			// Implementing IEngine
			public bool MatchTemplates(string aTemplate1, string aTemplate2)
			{
				try
				{
					// parseTemplate returns null on failure. Calling Accept on that null then
					// throws, and the catch turns this into false.
					Template t1 = parseTemplate(aTemplate1);
					Template t2 = parseTemplate(aTemplate2);

					// One CompareVisitor walks both templates in turn; they match when it records
					// no difference.
					CompareVisitor cv = new CompareVisitor();

					t1.Accept(cv);
					t2.Accept(cv);

					return !cv.FoundDifference;
				}
				catch (Exception)
				{
				}

				return false;
			}

			// Implementing IEngine
			public DataTable GetOutputData(string sectionName)
			{
				// This is set only after a MergeXor run. An unknown section name throws
				// KeyNotFoundException.
				return (null != mOutputData) ? mOutputData[sectionName] : null;
			}

			#endregion Public methods

			#region Private methods

			/// <summary>
			/// Parses and validates like ValidateTemplate, but keeps nothing in the Engine and
			/// returns null on failure without logging.
			/// </summary>
			private Template parseTemplate(string aTemplate)
			{
				Template result = null;

				try
				{
					TemplateParser tp = new TemplateParser(aTemplate, mSchemaPath);
					Template t = null;
					if (tp.PopulateObject(out t))
					{
						ValidateVisitor validateVisitor = new ValidateVisitor(null);
						t.Accept(validateVisitor);
						result = t;
					}
				}
				catch (Exception)
				{
				}

				return result;
			}

			private void readDataInfos(Template template, out InputDataInfo inputDataInfo, out OutputDataInfo outputDataInfo)
			{
				Stopwatch watch = new Stopwatch();

				Logger.Log(LogLevel.Verbose, Localised.ReadingDataBases, EmptyLine.Before);
				watch.Start();

				// Read the input and output data
				inputDataInfo = new InputDataInfo();
				outputDataInfo = new OutputDataInfo();
				// The DataReader visitor fills both info objects from the template, given
				// DataPath.
				DataReader dataReader = new DataReader(inputDataInfo, outputDataInfo, DataPath);
				template.Accept(dataReader);

				watch.Stop();
				Logger.Log(LogLevel.Summary, String.Format(Localised.DataBasesRead, watch.Elapsed.TotalSeconds));
			}

			private void generateTags(Template template, InputDataInfo inputDataInfo, Dictionary<string, DataInfo> outputDataInfos)
			{
				Stopwatch watch = new Stopwatch();

				Logger.Log(LogLevel.Verbose, Localised.GeneratingTags, EmptyLine.Before);
				watch.Start();

				// Open the input and output databases
				inputDataInfo.Open();
				IDataAccessor inputData = inputDataInfo.mInputDataInfo.mDataAccessor;
				string progressText = Localised.GeneratingTags;
				updateProgress(0, inputData.NrRecords, progressText);

				// Walk the items
				int itemCount = 0;
				int inputRecordCounter = 0;
				Logger.Log(LogLevel.Extended, String.Format(Localised.GenerationBase, inputData.DataSource), EmptyLine.Before);
				DataRowFormatter inputRecFormatter = new DataRowFormatter(inputData.RelevantFields);
				Logger.Log(LogLevel.Extended, inputRecFormatter.GetHeaderString(false));
				// A single GenerateVisitor is reused for all records; only its input row changes
				// between passes.
				GenerateVisitor generateVisitor = new GenerateVisitor(outputDataInfos);

				while (inputData.Read())
				{
					generateVisitor.InputRow = inputData.GetCurrentRecord();
					try
					{
						template.Accept(generateVisitor);
					}
					catch (Exception e)
					{
						// The failing record is attached to the exception under "InputRow", and
						// the input is closed before rethrowing, so handlers can tell which record
						// broke.
						e.Data["InputRow"] = inputRecFormatter.GetDataRowString(String.Empty, inputData.GetCurrentRecord());
						inputData.Close();
						throw;
					}

					// Only records that added at least one output row are logged and counted. For
					// example, 10 records read with 7 producing rows gives statistics of 10 and 7.
					if (generateVisitor.HasProducedOutput)
					{
						Logger.Log(LogLevel.Extended, inputRecFormatter.GetDataRowString(String.Empty, inputData.GetCurrentRecord()));
						inputRecordCounter++;
					}

					updateProgress(++itemCount, inputData.NrRecords, progressText);
				}

				inputDataInfo.Close();

				watch.Stop();
				// A blank line comes before the summary only at Verbose level.
				EmptyLine el = (LogLevel.Verbose == Logger.LogLevel) ? EmptyLine.Before : EmptyLine.None;
				Logger.Log(LogLevel.Summary, String.Format(Localised.TagsGenerated, watch.Elapsed.TotalSeconds), el);
				Logger.Log(LogLevel.Summary, String.Format(Localised.InputStatistics, itemCount, inputRecordCounter), EmptyLine.None);
			}

			private void logException(Exception anException)
			{
				// The project's own exception types are logged with their full ToString text,
				// other exceptions with their message only.
				if (anException is DataAccessorException || anException is TemplateException || anException is InformationException)
				{
					Logger.Error(anException.ToString());
				}
				else
				{
					Logger.Error(anException.Message);
				}
			}

			private bool updateData(Dictionary<string, DataInfo> outputDataInfos, ProcessMode processMode)
			{
				bool success = true;
				Stopwatch watch = new Stopwatch();

				Logger.Log(LogLevel.Verbose, Localised.UpdatingDataTables, EmptyLine.Before);
				Logger.Log(LogLevel.Verbose, string.Format(Localised.UpdateMode, processMode.ToString()));

				// A blank line comes before each summary unless the level is Summary.
				EmptyLine el = (LogLevel.Summary != Logger.LogLevel) ? EmptyLine.Before : EmptyLine.None;
				watch.Start();

				string progressText = Localised.UpdatingDataTables;
				updateProgress(0, outputDataInfos.Count, progressText);
				int itemCount = 0;

				// DataMerger is used through static members, so the callback is set there before
				// any merge runs.
				DataMerger.ProgressCallBack = mProgressCallBack;

				foreach (KeyValuePair<string, DataInfo> pair in outputDataInfos)
				{
					DataInfo di = pair.Value;
					UpdateStatistics totalUpdateStat = new UpdateStatistics();
					DataRowFormatter outputRecFormatter = new DataRowFormatter(di.mDataAccessor.RelevantFields);
					Logger.Log(LogLevel.Verbose, String.Format(Localised.OutputModification, di.mDataAccessor.DataSource), EmptyLine.Before);
					Logger.Log(LogLevel.Verbose, outputRecFormatter.GetHeaderString(true));

					try
					{
						switch (processMode)
						{
							case ProcessMode.Delete:

								DataMerger.Delete(di, totalUpdateStat, outputRecFormatter);
								break;

							case ProcessMode.Unlink:

								DataMerger.Unlink(di, totalUpdateStat, outputRecFormatter);
								break;

							case ProcessMode.Add:

								DataMerger.Add(di, totalUpdateStat, outputRecFormatter);
								break;

							case ProcessMode.Merge:

								DataMerger.Merge(di, totalUpdateStat, outputRecFormatter);
								break;

							case ProcessMode.MergeXor:

								// Clone copies the generated table's columns but none of its rows.
								// MergeXor fills this copy, which is stored for GetOutputData
								// under the section name.
								DataTable mergeXorData = di.mGeneratedData.Clone();
								DataMerger.MergeXor(di, ref mergeXorData, totalUpdateStat, outputRecFormatter);

								if (null == mOutputData)
								{
									mOutputData = new Dictionary<string, DataTable>();
								}

								mOutputData.Add(pair.Key, mergeXorData);
								break;
						}
						;
					}
					catch (Exception e)
					{
						// The first failing section stops the update: the remaining sections are
						// skipped and false is returned.
						logException(e);
						return false;
					}

					Logger.Log(LogLevel.Summary, String.Format(Localised.UpdateStatistics, pair.Key, totalUpdateStat.mNrInserts,
					                                         totalUpdateStat.mNrUpdates, totalUpdateStat.mNrDeletes), el);

					updateProgress(++itemCount, outputDataInfos.Count, progressText);
				}

				watch.Stop();
				Logger.Log(LogLevel.Summary, String.Format(Localised.DataTablesUpdated, watch.Elapsed.TotalSeconds), el);
				return success;
			}

			/// <summary>
			/// Without a registered callback nothing is reported and 0 is returned; the callers
			/// here ignore the result.
			/// </summary>
			private int updateProgress(int aPos, int aTotal, string aText)
			{
				if (null != mProgressCallBack)
				{
					return mProgressCallBack.SetProgress(aPos, aTotal, aText);
				}

				return 0;
			}

			private bool execute(ProcessMode aMode)
			{
				InputDataInfo inputDataInfo;
				OutputDataInfo outputDataInfo;

				// Read the input and output data
				readDataInfos(mTemplate, out inputDataInfo, out outputDataInfo);

				// Generate the tags
				if ((ProcessMode.Add == aMode) || (ProcessMode.Merge == aMode) || (ProcessMode.MergeXor == aMode))
				{
					// Delete and Unlink skip generation and go straight to updating with the data
					// just read.
					generateTags(mTemplate, inputDataInfo, outputDataInfo.mOutputDataInfos);
				}

				// Update the data
				bool result = updateData(outputDataInfo.mOutputDataInfos, aMode);

				// Output data is released after updating, whether the update succeeded or returned
				// false.
				outputDataInfo.Release();
				return result;
			}

			#endregion Private methods

			#region IDisposable Members

			private void Dispose(bool disposing)
			{
				if (disposing)
				{
					Logger.Close();
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			#endregion
		}
	}
}
