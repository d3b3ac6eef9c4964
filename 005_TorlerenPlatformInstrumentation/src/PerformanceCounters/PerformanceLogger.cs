namespace Torleren.Platform.Instrumentation.PerformanceCounters
{
	/// <summary>
	/// Named by 041's ClientProxyStatusInfo (a using alias); no member of it is called anywhere.
	/// </summary>
	public static class PerformanceLogger
	{
	}
}
