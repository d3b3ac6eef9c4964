using System.Collections.Generic;
using System.Threading;
using Torleren.Vellelia.Framework.ItemSpecializations;
using Torleren.Vellelia.Runtime.Data;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// The outcome of a transaction of variable writes.
	/// </summary>
	public enum ConfirmWriteStatus
	{
		Pending,
		Success,
		Failure
	}

	/// <summary>
	/// Starts transactions of variable writes.
	/// </summary>
	public class ConfirmWritesManager
	{
		public ConfirmWritesTransaction BeginTransaction(string name)
		{
			return new ConfirmWritesTransaction(name);
		}
	}

	/// <summary>
	/// Writes to variables that are committed together and confirmed: the status is Success
	/// when every variable took its value, else Failure with the variables that refused.
	/// </summary>
	public class ConfirmWritesTransaction
	{
		readonly List<KeyValuePair<VariableBase, Sample>> writes = new List<KeyValuePair<VariableBase, Sample>>();
		readonly List<VariableBase> failed = new List<VariableBase>();
		int status = (int)ConfirmWriteStatus.Pending;

		internal ConfirmWritesTransaction(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public ConfirmWriteStatus ConfirmWriteStatus
		{
			get { return (ConfirmWriteStatus)Thread.VolatileRead(ref status); }
		}

		public void WriteVariable(VariableBase variable, Sample sample)
		{
			writes.Add(new KeyValuePair<VariableBase, Sample>(variable, sample));
		}

		/// <summary>
		/// Commits the writes in the background; the handle is set when all are confirmed.
		/// </summary>
		public WaitHandle CommitWriteAsync()
		{
			ManualResetEvent done = new ManualResetEvent(false);
			ThreadPool.QueueUserWorkItem(delegate
			{
				foreach (KeyValuePair<VariableBase, Sample> write in writes)
				{
					if (write.Key == null || !write.Key.Write(write.Value))
					{
						lock (failed)
						{
							failed.Add(write.Key);
						}
					}
				}
				Thread.VolatileWrite(ref status, (int)(failed.Count == 0 ? ConfirmWriteStatus.Success : ConfirmWriteStatus.Failure));
				done.Set();
			});
			return done;
		}

		public VariableBase[] GetFailedVariables()
		{
			lock (failed)
			{
				return failed.ToArray();
			}
		}
	}
}
