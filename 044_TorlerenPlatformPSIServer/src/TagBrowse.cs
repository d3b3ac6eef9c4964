using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torleren.Platform.Instrumentation.PerformanceCounters;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.Platform.Transport.Interfaces;

namespace Torleren.Platform.PSI.Server
{
   /// <summary>
   /// This TagBrowse class models a tag browsing session.
   /// </summary>
   internal class TagBrowse
   {
      /// <summary>
      /// The handle is fixed at construction and identifies this session in every log line and
      /// exception message.
      /// </summary>
      private readonly Int64 _handle;
      private ITaskQueue _taskQueue;
      private TagBrowseSessionState _sessionState = TagBrowseSessionState.IDLE;
      private DataSource _dataSource;
      private TagBrowseSelector _selector;

      /// <summary>
      /// Initializes a new instance of the class.
      /// </summary>
      /// <param name="handle">The current session handle.</param>
      public TagBrowse(ITaskQueue taskQueue, Int64 handle, DataSource dataSource)
      {
         _handle = handle;
         _taskQueue = taskQueue;
         _dataSource = dataSource;
      }

      /// <summary>
      /// Gets the session handle.
      /// </summary>
      public Int64 Handle
      {
         get
         {
            return _handle;
         }
      }

      /// <summary>
      /// Gets the session state.
      /// </summary>
      public TagBrowseSessionState State
      {
         get
         {
            return _sessionState;
         }
      }

      /// <summary>
      /// Asynchronous open operation.
      /// </summary>
      /// <param name="input">The input data.</param>
      public Task<TagBrowseOpenInputData, TagBrowseOpenOutputData> Open(TagBrowseOpenInputData input)
      {
         // The task is built around the private overload of the same name; that overload runs on
         // the task queue, not on the caller's thread.
         Task<TagBrowseOpenInputData, TagBrowseOpenOutputData> task = new Task<TagBrowseOpenInputData, TagBrowseOpenOutputData>(input, _taskQueue, Open);

         return task;
      }

      /// <summary>
      /// Asynchronous close operation.
      /// </summary>
      /// <param name="input">The input data.</param>
      public Task<TagBrowseCloseInputData, TagBrowseCloseOutputData> Close(TagBrowseCloseInputData input)
      {
         Task<TagBrowseCloseInputData, TagBrowseCloseOutputData> task = new Task<TagBrowseCloseInputData, TagBrowseCloseOutputData>(input, _taskQueue, Close);

         return task;
      }

      /// <summary>
      /// Asynchronous next batch operation.
      /// </summary>
      /// <param name="input">The input data.</param>
      public Task<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> NextBatch(TagBrowseNextBatchInputData input)
      {
         Task<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> task = new Task<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData>(input, _taskQueue, NextBatch);

         return task;
      }

      private void Open(Task<TagBrowseOpenInputData, TagBrowseOpenOutputData> task)
      {
         // Only an IDLE session may open; a second Open without Close throws. A new session
         // starts IDLE.
         if (_sessionState == TagBrowseSessionState.IDLE)
         {
            // Change the session state to busy.
            _sessionState = TagBrowseSessionState.BUSY;

            // Create the tag browse selector.
            _selector = new TagBrowseSelector(_dataSource, task.Prop1.Filters, task.Prop1.Fields, task.Prop1.SortOrder);

            // Select the tags.
            _selector.SelectTags();

            DataSourceInfo dataSourceInfo = new DataSourceInfo(_dataSource.Name, _dataSource.Id, _dataSource.IsOnline,
               _dataSource.PeerDataSourcesState, _dataSource.DatasourcePriority);
            // The open result pairs the data source details with the selector's record count, read
            // after SelectTags has run.
            Tuple<DataSourceInfo, Int32> data = new Tuple<DataSourceInfo, Int32>(dataSourceInfo, _selector.RecordCount);

            // Return the tag count result.
            task.Prop2 = new TagBrowseOpenOutputData(data, TagBrowseError.NONE);

            // Change the session state to ready.
            _sessionState = TagBrowseSessionState.READY;

            // Logging comes after the state change, so the session is READY even if the check or
            // the write fails.
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
            {
               Logger.Write("TagBrowsing", String.Format("Data source #{0} session #{1} completed open operation #{2}", _dataSource.Id, _handle, task.Prop1.TaskID), 30, TraceEventType.Verbose, "TagBrowsing");
            }
         }
         else
         {
            // A wrong-state call throws instead of returning a TagBrowseError, and the message
            // names the current state.
            throw new InvalidOperationException(
               String.Format("Data source #{0} session #{1} performed open operation #{2} with exception due to the session is {3}", _dataSource.Id, _handle, task.Prop1.TaskID, _sessionState));
         }
      }

      private void Close(Task<TagBrowseCloseInputData, TagBrowseCloseOutputData> task)
      {
         switch (_sessionState)
         {
            // Close is accepted from READY or FINISHED, so a session may be closed before all
            // batches are read. IDLE and BUSY fall to the default and throw.
            case TagBrowseSessionState.READY:
            case TagBrowseSessionState.FINISHED:
               // Change the session state to busy.
               _sessionState = TagBrowseSessionState.BUSY;

               // Return the successful close result
               task.Prop2 = new TagBrowseCloseOutputData(TagBrowseError.NONE);

               // Change the session state to idle.
               _sessionState = TagBrowseSessionState.IDLE;

               if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
               {
                  Logger.Write("TagBrowsing", String.Format("Data source #{0} session #{1} completed close operation #{2}", _dataSource.Id, _handle, task.Prop1.TaskID), 30, TraceEventType.Verbose, "TagBrowsing");
               }
               break;

            default:
               throw new InvalidOperationException(
                  String.Format("Data source #{0} session #{1} performed close operation #{2} with exception due to the session is {3}", _dataSource.Id, _handle, task.Prop1.TaskID, _sessionState));
         }
      }

      /// <summary>
      /// Each call returns at most the requested count of records, taken from where the previous
      /// batch ended.
      /// </summary>
      private void NextBatch(Task<TagBrowseNextBatchInputData, TagBrowseNextBatchOutputData> task)
      {
         TagBrowseError error;
         List<TagBrowseEntry> tagList;

         if (_sessionState == TagBrowseSessionState.READY)
         {
            // Change the session state to busy.
            _sessionState = TagBrowseSessionState.BUSY;

            // The selector exists only after a successful Open, and only Open moves the state to
            // READY, so the READY check guards this dereference.
            error = _selector.GetNextRecords(task.Prop1.Count, out tagList);

            // Return the read result.
            task.Prop2 = new TagBrowseNextBatchOutputData(tagList, error);

            // A non-critical error keeps the session READY for more batches; any other result
            // moves it to FINISHED, after which only Close is accepted.
            if (TagBrowseSession.TagBrowsingErrorNonCritical(error))
            {
               // Change the session state to ready.
               _sessionState = TagBrowseSessionState.READY;
            }
            else
            {
               // Change the session state to finished.
               _sessionState = TagBrowseSessionState.FINISHED;
            }

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "TagBrowsing"))
            {
               Logger.Write("TagBrowsing", String.Format("Data source #{0} session #{1} completed next batch operation #{2} with {3}", _dataSource.Id, _handle, task.Prop1.TaskID, error), 30, TraceEventType.Verbose, "TagBrowsing");
            }
         }
         else
         {
            throw new InvalidOperationException(
               String.Format("Data source #{0} session #{1} performed next batch operation #{2} with exception due to the session is {3}", _dataSource.Id, _handle, task.Prop1.TaskID, _sessionState));
         }
      }
   }
}
