using System.Runtime.InteropServices;

namespace Torleren.PelnoVik.Kernel
{
	/// <summary>
	/// Task control block: the entry that a KernelTaskQueue writes into the kernel's semaphore
	/// queue. _pWrapped holds the GCHandle of the managed task; an entry without one ends the
	/// kernel task.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct TCB
	{
		public short rw;
		public short hdl;
		public int icall;
		public int idata;
		public void* _pWrapped;
	}
}
