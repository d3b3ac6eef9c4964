/*
 * Copies values from a supplied dictionary into server variables, using child field mappers that
 * pair a dictionary key with a destination variable, and status tags that signal the outcome.
 * Execute runs only on the server and only while this action is running. It first validates this
 * action and every descendant, then commits up to three confirm-write transactions in order: reset
 * values to each status tag's destination, the mapped values, then success or failure values. Each
 * commit is started asynchronously and waited on up to ExecutionTimeout, and the transaction's
 * final status decides the result. A failed reset or download still ends with failure values
 * written.
 */
using Torleren.Vellelia.Data;
using System;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Framework.ItemSpecializations;
using Torleren.Vellelia.General.Server.Helper;
using Torleren.Vellelia.General.Server;
using Torleren.Common.Globalization;
using Torleren.Vellelia.General.Common.Constants;

namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// Provides a mechanism for downloading a value from the client projects to the server project.
	/// </summary>
	[ParentAllowed(typeof(PlanningActionsFolder))]
	[ChildAllowed(typeof(TagDownloadFieldMapper))]
	[ItemDisplay("Tag Download", "Action", "Resources.Icons.TagDownloadAction.ico")]
	public class TagDownloadAction : Action
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="project">the <see cref="Project" /> that this item belongs to</param>
		/// <param name="itemDataRow">the <see cref="ItemRow"/> with the data for this item</param>
		protected TagDownloadAction(Project project, Data.ItemRow itemDataRow)
			: base(project, itemDataRow)
		{
		}

		#region 'virtual' ExecutionTimeout property

		/// <summary>
		/// The timeout is in milliseconds and is passed to WaitOne. The default of 0, or any
		/// negative value, means wait without limit.
		/// </summary>
		[DefaultValue(0)]
		[global::System.ComponentModel.Description("Action.ExecutionTimeout.Description")]
		[global::System.ComponentModel.Category("Action.Behavior.Category")]
		[ConfigProperty]
		public override int ExecutionTimeout
		{
			get
			{
				// The cast assumes an int is stored under this key.
				return (int)ConfigProperties[ExecutionTimeoutPropertyName];
			}
			set
			{
				ConfigProperties[ExecutionTimeoutPropertyName] = value;
			}
		}
		#endregion

		public override bool Execute(IDictionary dictionary, ref MessageDataDescriptor messageData)
		{
			if (dictionary == null)
			{
				throw new ArgumentNullException("dictionary");
			}
			if (messageData == null)
			{
				throw new ArgumentNullException("messageData");
			}

			bool executeSuccessful = false;

			// The client check comes after the argument checks and before the running check, so it
			// throws even when the action is stopped.
			if (Project.IsClient)
			{
				throw new NotSupportedException("Execute method not callable from the client project");
			}

			// A stopped action returns false without writing anything or tracing.
			if (this.IsRunning)
			{
				try
				{
					// This validates this action and its whole subtree. If it fails, no status tag
					// is written.
					if (CheckConfigurationIsValid(ref messageData))
					{
						ArrayList mappers = GetFieldMappers();
						if (ResetStatusTags(ref messageData))
						{
							executeSuccessful = PerformDownload(mappers, dictionary, ref messageData);

							// If the success write fails, the result becomes false and failure
							// values are written. For example, a successful download whose success
							// signal fails ends as false with failure values written. If the
							// failure signal itself fails, it is tried once more and the second
							// result is ignored.
							if (!SignalStatusTags(executeSuccessful, ref messageData))
							{
								// signalling failed,  Make sure a failure status is signalled 
								executeSuccessful = false;
								SignalStatusTags(executeSuccessful, ref messageData);
							}
						}
						else
						{
							// The reset failed, so the download is skipped and failure values are
							// written.
							SignalStatusTags(false, ref messageData);
						}
					}
					else
					{
						executeSuccessful = false;
					}
				}
				catch (InvalidOperationException)
				{
					executeSuccessful = false;
				}

				if (executeSuccessful)
				{
					this.WriteTraceMessage(TraceLevel.Verbose, "execute succeeded.");
				}
				else
				{
					this.WriteTraceMessage(TraceLevel.Warning, "execute failed.");
				}
			}

			return executeSuccessful;
		}

		#region Internal Methods

		/// <summary>
		/// This checks only that a mapper child exists. The message is merged as a Warning, but the
		/// method still returns false.
		/// </summary>
		public override bool Validate(ref MessageDataDescriptor messageData)
		{
			bool isValidated = true;

			isValidated &= ValidateMappersExist(ref messageData);

			return isValidated;
		}

		/// <summary>
		/// Each mapper is checked in order. The first invalid mapper returns false before the
		/// commit, so the transaction is left uncommitted.
		/// </summary>
		protected virtual bool PerformDownload(ArrayList mappers, IDictionary valueMap, ref MessageDataDescriptor messageData)
		{
			bool executeSuccessful = false;

			ConfirmWritesTransaction downloadTransaction = Project.ConfirmWritesManager.BeginTransaction("downloading values");
			this.WriteTraceMessage(TraceLevel.Verbose, AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.25"), downloadTransaction.Name);

			StringBuilder downloadLogMessage = new StringBuilder();
			downloadLogMessage.Append(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.26", FullName));

			for (int index = 0; index < mappers.Count; index++)
			{
				FieldMapper mapper = mappers[index] as FieldMapper;

				MessageDescriptor validateMessage = new MessageDescriptor();
				if (!ValidateMapper(mapper, valueMap, ref validateMessage))
				{
					mapper.WriteTraceMessage(TraceLevel.Error, AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.27"), validateMessage.Message);
					messageData.Merge(mapper.FullName + ": " + validateMessage.Message, validateMessage.MessageType);
					return false;
				}

				// The value is looked up by the mapper's Source key and queued as a write to its
				// Destination.
				addVariableToTransaction(downloadTransaction, mapper.Destination, valueMap[mapper.Source]);

				// Each log line left-pads the source and destination to 30 characters and
				// right-aligns the value in 10, all formatted with the invariant format.
				downloadLogMessage.AppendFormat(DisplayFormatInfo.InvariantDisplayFormat, "{0,-30:G}: {1,-30:G} = {2,10:G}\n", mapper.Source, mapper.Destination, valueMap[mapper.Source]);
			}

			// The download result is the commit result. The log line is still written afterwards
			// either way.
			executeSuccessful = synchronousCommitTransaction(downloadTransaction, ref messageData);


			downloadLogMessage.Append(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.28", downloadTransaction.ConfirmWriteStatus));
			// Send the log message to the logging framework
			UserDiagnostics.Log.WriteLine(this.ModuleName(), downloadLogMessage);

			return executeSuccessful;
		}

		/// <summary>
		/// A mapper is valid only when its destination is non-null and running and the dictionary
		/// contains its Source key. A null mapper throws.
		/// </summary>
		protected virtual bool ValidateMapper(FieldMapper mapper, IDictionary valueMap, ref MessageDescriptor messageData)
		{
			bool validated = false;

			if (mapper == null)
			{
				throw new ArgumentNullException("mapper");
			}

			VariableBase v = mapper.Destination;
			if ((v != null) && (v.RunState == RunState.Running))
			{
				if (valueMap.Contains(mapper.Source))
				{
					validated = true;
				}
				else
				{
					messageData.Merge(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.29") + mapper.Source + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.30"), MessageType.Error);
				}
			}
			else
			{
				messageData.Merge(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.31") + v.FullName + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.32"), MessageType.Error);
			}

			return validated;
		}

		protected virtual ArrayList GetFieldMappers()
		{
			// Returns a new list of the items found by GetItemsByType for TagDownloadFieldMapper.
			return new ArrayList(GetItemsByType(typeof(TagDownloadFieldMapper)));
		}

		protected bool CheckConfigurationIsValid(ref MessageDataDescriptor messageData)
		{
			bool isValidated = true;
			isValidated &= validateRunningItems(this, ref messageData);
			return isValidated;
		}

		protected virtual bool ValidateMappersExist(ref MessageDataDescriptor messageData)
		{
			bool mapperFound = false;

			// Only direct children are examined. The loop stops at the first mapper found.
			foreach (Item item in Items)
			{
				if (item is TagDownloadFieldMapper)
				{
					mapperFound = true;
					break;
				}
			}

			if (!mapperFound)
			{
				messageData.Merge(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.33"), MessageType.Warning);
			}
			return mapperFound;
		}
		/// <summary>
		/// All reset values go into one transaction, which is committed even when there are no
		/// status tags.
		/// </summary>
		protected virtual bool ResetStatusTags(ref MessageDataDescriptor messageData)
		{
			ConfirmWritesTransaction downloadTransaction = Project.ConfirmWritesManager.BeginTransaction("initializing for download");
			this.WriteTraceMessage(TraceLevel.Verbose, AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.25"), downloadTransaction.Name);

			Item[] statusTags = GetStatusTags();
			foreach (Item item in statusTags)
			{
				StatusTag statusTag = item as StatusTag;
				addVariableToTransaction(downloadTransaction, statusTag.Destination, statusTag.ResetValue);
			}

			return synchronousCommitTransaction(downloadTransaction, ref messageData);
		}

		protected Item[] GetStatusTags()
		{
			// Status tags are returned in the order ItemSorter gives, and both reset and signal
			// write in that order.
			return ItemSorter.Sort(GetItemsByType(typeof(StatusTag)));
		}

		protected virtual bool SignalStatusTags(bool success, ref MessageDataDescriptor messageData)
		{
			string transactionName = success ? "confirming the download" : "failing the download";
			ConfirmWritesTransaction downloadTransaction = Project.ConfirmWritesManager.BeginTransaction(transactionName);
			this.WriteTraceMessage(TraceLevel.Verbose, AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.25"), downloadTransaction.Name);

			Item[] statusTags = GetStatusTags();
			foreach (Item item in statusTags)
			{
				StatusTag variable = item as StatusTag;
				// The success flag picks which stored value goes to each destination.
				addVariableToTransaction(downloadTransaction, variable.Destination, (success ? variable.SuccessValue : variable.FailureValue));
			}

			return synchronousCommitTransaction(downloadTransaction, ref messageData);
		}

		/// <summary>
		/// Each write is a Sample that uses the variable's own sample type code, the
		/// ServerTime.TimeHorizon time stamp and GoodNonspecific quality.
		/// </summary>
		private void addVariableToTransaction(ConfirmWritesTransaction transaction, VariableBase variable, object value)
		{
			SampleTypeCode sampleTypeCode = variable.SampleTypeCode;
			transaction.WriteVariable(variable, new Sample(sampleTypeCode, ServerTime.TimeHorizon, value, Quality.GoodNonspecific));
			this.WriteTraceMessage(TraceLevel.Verbose, AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.34"), variable.FullName, value, transaction.Name);
		}

		private bool synchronousCommitTransaction(ConfirmWritesTransaction transaction, ref MessageDataDescriptor messageData)
		{
			bool success = false;
			// The status is traced before and after the wait so that both states appear in the
			// trace.
			System.Threading.WaitHandle handle = transaction.CommitWriteAsync();
			this.WriteTraceMessage(TraceLevel.Verbose, AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.35"), transaction.Name, transaction.ConfirmWriteStatus);

			// For example, an ExecutionTimeout of 5000 waits up to 5000 ms, and the true argument
			// exits the synchronization context during the wait. After a timeout, whatever status
			// the transaction holds at that point decides the result.
			if (ExecutionTimeout <= 0)
			{
				handle.WaitOne();
			}
			else
			{
				handle.WaitOne(ExecutionTimeout, true);
			}

			this.WriteTraceMessage(TraceLevel.Verbose, AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.35"), transaction.Name, transaction.ConfirmWriteStatus);

			switch (transaction.ConfirmWriteStatus)
			{
				case ConfirmWriteStatus.Success:
					success = true;
					break;

				// On failure the message lists each failed variable's full name on its own line
				// after a heading.
				case ConfirmWriteStatus.Failure:
					{
						VariableBase[] failedVariables = transaction.GetFailedVariables();

						StringBuilder builder = new StringBuilder();
						builder.Append(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.51", transaction.Name));
						builder.Append(Environment.NewLine);
						foreach (VariableBase variable in failedVariables)
						{
							builder.AppendFormat(DisplayFormatInfo.InvariantDisplayFormat, " - {0}", variable.FullName);
							builder.Append(Environment.NewLine);
						}

						messageData.Merge(new MessageDescriptor(Convert.ToString(builder, DisplayFormatInfo.InvariantDisplayFormat), MessageType.Error));

						success = false;
					}
					break;

				// Any status other than Success or Failure is reported with a general error naming
				// the transaction.
				default:
					string message = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.52", transaction.Name);
					messageData.Merge(message, MessageType.Error);
					success = false;
					break;
			}

			return success;
		}

		#endregion

		/// <summary>
		/// Walks the tree depth-first in ItemSorter order, starting from this action, so its own
		/// Validate runs too. Every IValidate item is validated, and every item that is not running
		/// adds an error. No branch stops early, so all messages are collected.
		/// </summary>
		private bool validateRunningItems(Item item, ref MessageDataDescriptor validateMessage)
		{
			bool result = true;
			IValidate valItem = item as IValidate;
			if (valItem != null)
			{
				result &= valItem.Validate(ref validateMessage);
			}

			if (item.RunState != RunState.Running)
			{
				result = false;
				validateMessage.Merge(item.FullName + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.38"), MessageType.Error);
			}
			foreach (Item child in ItemSorter.Sort(item.Items))
			{
				result &= validateRunningItems(child, ref validateMessage);
			}

			return result;
		}
	}
}
