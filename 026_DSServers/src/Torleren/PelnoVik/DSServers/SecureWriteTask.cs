/*
 * Carries one held-back tag write for SecureWriteManager: the original write task, which the
 * manager completes with NoPermission on timeout, plus the write time and the logging flag that
 * goes into that status.
 */
using System;
using System.Runtime.InteropServices;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.DSServers
{
	public partial class SecureWriteTask : Task
	{
		private static ValueType _timeout;

		private Timestamp _writeTime;

		private Task<WriteTagData, TagWriteStatus> _originalTask;

		private bool _logWrites;

		public Task<WriteTagData, TagWriteStatus> OriginalTask => this._originalTask;

		public bool LogWrites => this._logWrites;

		public SecureWriteTask(Task<WriteTagData, TagWriteStatus> originalTask, Timestamp writeTime, [MarshalAs(UnmanagedType.U1)] bool logWrites, ITaskQueue taskQueue, TaskMethod method)
			: base(taskQueue, method)
		{
			this._writeTime = writeTime;
			this._originalTask = originalTask;
			this._logWrites = logWrites;
		}
	}
}
