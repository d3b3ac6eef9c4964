using System;
using System.Runtime.InteropServices;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Calls the progress function that the native caller handed in, with its cookie, the
		/// position, the total and a text; returns what the function returns.
		/// </summary>
		internal class ProgressCallBackWrapper
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate int ProgressCallBack(IntPtr aCookie, int aPos, int aTotal, [MarshalAs(UnmanagedType.LPWStr)] string aText);

			/// <summary>
			/// Kept as a Delegate: for a pointer made from a managed delegate, Mono hands back that
			/// delegate rather than one of the requested type.
			/// </summary>
			private Delegate mCallBack;
			private IntPtr mCookie;

			public ProgressCallBackWrapper(IntPtr aCallBack, IntPtr aCookie)
			{
				if (IntPtr.Zero != aCallBack)
				{
					mCallBack = Marshal.GetDelegateForFunctionPointer(aCallBack, typeof(ProgressCallBack));
				}
				mCookie = aCookie;
			}

			public int SetProgress(int aPos, int aTotal, string aText)
			{
				return (null != mCallBack) ? (int)mCallBack.DynamicInvoke(mCookie, aPos, aTotal, aText) : 0;
			}
		}
	}
}
