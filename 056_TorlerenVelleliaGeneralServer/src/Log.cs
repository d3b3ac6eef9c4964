using System.Diagnostics;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// The server's trace log.
	/// </summary>
	public static class Log
	{
		public static void Info(string format, params object[] args)
		{
			Trace.TraceInformation(format, args);
		}
	}
}
