/*
 * Registers Windows performance counter categories for the platform's client, server, network,
 * task and transport code, to be created when this assembly's installers are run. The constructor
 * builds one PerformanceCounterInstaller per category from a static name constant and a matching
 * CounterCreationData array, and adds it to this installer's Installers collection. Nothing is
 * written to the machine during construction: the categories are only created when an install
 * action runs on these child installers. Every category is multi-instance, and its help text is
 * its own name.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ComponentModel;

namespace Torleren.Platform.Instrumentation
{
	/// <summary>
	/// RunInstaller(true) marks this class as one that installation tools should instantiate and
	/// run from the assembly.
	/// </summary>
	[RunInstaller(true)]
	public class PerfCounterInstaller : Installer
	{
		/// <summary>
		/// Counter definitions for the client category; the constructor pairs each array with the
		/// category constant of matching prefix.
		/// </summary>
		public static readonly CounterCreationData[] PsiClientCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "ExistsRequestsPerSecond", "Number of Tag exists requests made", PerformanceCounterType.RateOfCountsPerSecond32 ),
			new CounterCreationData( "ResolveRequestsPerSecond", "Number of tag resolve requests made", PerformanceCounterType.RateOfCountsPerSecond32 ),
			new CounterCreationData( "ResolvedTags", "Current number of resolved tags", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "UnresolvedTags", "Current number of unresolved tags", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "SubscriptionNotifyArrival", "Number of subscription notifications received per second", PerformanceCounterType.RateOfCountsPerSecond32 ),
			new CounterCreationData( "SubscriptionSentPerSecond", "Number of subscriptions sent per second", PerformanceCounterType.RateOfCountsPerSecond32 ),
			new CounterCreationData( "UnsubscriptionSentPerSecond", "Number of unsubscriptions sent per second", PerformanceCounterType.RateOfCountsPerSecond32 ),
		};

		/// <summary>
		/// A single rate counter for the server category, which otherwise has no counters.
		/// </summary>
		public static CounterCreationData[] PsiServerCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "SubscriptionNotifyRate", "Number of subscription notifications sent per second", PerformanceCounterType.RateOfCountsPerSecond32 ),
		};

		/// <summary>
		/// Each AverageCount64 counter here is immediately followed by its AverageBase counter,
		/// since an average counter reads its base from the next counter in the category. For
		/// example, if AvgAckDelay rises by 300 while AvgAckDelayBase rises by 3 between samples,
		/// the displayed value is 300 / 3 = 100. Reordering or separating these pairs breaks that
		/// pairing.
		/// </summary>
		public static CounterCreationData[] NetPerfCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "#MessagesSent", "Number of messages sent", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "#MessagesReceived", "Number of messages received", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "#BytesSent", "Number of bytes sent", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "#BytesReceived", "Number of bytes received", PerformanceCounterType.NumberOfItems32 ),

			new CounterCreationData( "AvgBytesSent", "Average of bytes sent", PerformanceCounterType.RateOfCountsPerSecond32 ),
			new CounterCreationData( "AvgBytesReceived", "Average of bytes received", PerformanceCounterType.RateOfCountsPerSecond32 ),
			new CounterCreationData( "AvgMessagesSent", "Average messages sent", PerformanceCounterType.RateOfCountsPerSecond32 ),
			new CounterCreationData( "AvgMessagesReceived", "Average messages received", PerformanceCounterType.RateOfCountsPerSecond32 ),

			// Average acknowledgement delay.
			new CounterCreationData( "AvgAckDelay", "Average acknowledgement delay", PerformanceCounterType.AverageCount64 ),
			new CounterCreationData( "AvgAckDelayBase", "Average acknowledgement delay base", PerformanceCounterType.AverageBase ),
			// Average block size sent.
			new CounterCreationData( "AvgBlockSizeSent", "Average block size sent", PerformanceCounterType.AverageCount64 ),
			new CounterCreationData( "AvgBlockSizeSentBase", "Average block size sent base", PerformanceCounterType.AverageBase ),
			// Average block size received.
			new CounterCreationData( "AvgBlockSizeReceived", "Average block size received", PerformanceCounterType.AverageCount64 ),
			new CounterCreationData( "AvgBlockSizeReceivedBase", "Average block size received base", PerformanceCounterType.AverageBase ),
		};

		/// <summary>
		/// Counts of thread wake-ups in the task manager, split by the condition that caused the
		/// wake-up.
		/// </summary>
		public static CounterCreationData[] PtfTaskManagerPerfCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "FirstThreadWoken", "The number of threads woken due to all threads being idle.", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "WaitSizeExceeded", "The number of threads woken due to the wait size being exceeded.", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "WaitTimeExceeded", "The number of threads woken due to the wait time being exceeded.", PerformanceCounterType.NumberOfItems32 )
		};

		public static CounterCreationData[] PtfTaskQueuePerfCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "TasksEnqueued", "The number of tasks that have been enqueued.", PerformanceCounterType.NumberOfItems32 ),
		};

		public static CounterCreationData[] PtfTaskThreadPerfCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "TasksExecuted", "The number of tasks that have been executed.", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "TransitionsToIdle", "The number of times the thread transitioned to the idle state.", PerformanceCounterType.NumberOfItems32 ),
		};

		/// <summary>
		/// Mostly NumberOfItems32 counters that show a raw current value, plus one per-second rate
		/// of batch bytes.
		/// </summary>
		public static CounterCreationData[] SessionTransportPerfCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "MessagesInSendQueue", "Number of messages in send queue", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "PreferredSendSize", "The preferred send size in bytes", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "SizeInBytesOfMessagesInSendQueue", "Size in bytes of messages in send queue", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "SentImmediately", "The number of times packets are sent immediately", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "DelayedSent", "The number of times transport send messages due to the wait time being exceeded", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "BatchBytesSent", "The size of the current buffer in bytes being sent", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "TotalBytesSent", "The total number of bytes sent", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "AvgBatchBytesSentPerSecond", "The average size of the buffer in bytes sent per second", PerformanceCounterType.RateOfCountsPerSecond32 )
		};

		public static CounterCreationData[] TransportHostPerfCounterData = new CounterCreationData[]
		{
			new CounterCreationData( "BeginSendInvocations", "Number of times BeginSend has been called", PerformanceCounterType.NumberOfItems32 ),
			new CounterCreationData( "AvgBeginSendPerSecond", "Number of times BeginSend is being called per second", PerformanceCounterType.RateOfCountsPerSecond32 )
		};

		/// <summary>
		/// Category names must be unique on the machine; they are also the text passed to
		/// CategoryHelp.
		/// </summary>
		const string _psiClientCategoryName = "Torleren.Platform.PSI.Client";
		const string _psiServerCategoryName = "Torleren.Platform.PSI.Server";
		const string _netPerfCategoryName = "Torleren.Platform.Net";
		const string _ptfTaskManagerPerfCategoryName = "Torleren.Platform.Tasks.TaskManager";
		const string _ptfTaskQueuePerfCategoryName = "Torleren.Platform.Tasks.TaskQueue";
		const string _ptfTaskThreadPerfCategoryName = "Torleren.Platform.Tasks.TaskThread";
		const string _sessionTransportPerfCategoryName = "Torleren.Platform.Transport.SessionTransport";
		const string _transportHostPerfCategoryName = "Torleren.Platform.Transport.TransportHost";

		/// <summary>
		/// Each category is added as its own child installer, in the order of these calls.
		/// </summary>
		public PerfCounterInstaller()
		{
			// One try block covers all eight calls, so an exception stops any categories after the
			// failing one from being added, while those added earlier stay in the collection.
			try
			{
				CreateCounters( _psiClientCategoryName, PsiClientCounterData );
				CreateCounters( _psiServerCategoryName, PsiServerCounterData );
				CreateCounters( _netPerfCategoryName, NetPerfCounterData );
				CreateCounters( _ptfTaskManagerPerfCategoryName, PtfTaskManagerPerfCounterData );
				CreateCounters( _ptfTaskQueuePerfCategoryName, PtfTaskQueuePerfCounterData );
				CreateCounters( _ptfTaskThreadPerfCategoryName, PtfTaskThreadPerfCounterData );
				CreateCounters( _sessionTransportPerfCategoryName, SessionTransportPerfCounterData );
				CreateCounters( _transportHostPerfCategoryName, TransportHostPerfCounterData );
			}
			catch( System.Exception e )
			{
				// The error is only printed to the console and not rethrown, so construction still
				// succeeds with whatever installers were added before the failure.
				System.Console.WriteLine( "Error creating performance counters: " + e.Message );
			}
		}

		/// <summary>
		/// Wraps one category and its counters in a PerformanceCounterInstaller and attaches it to
		/// this installer; it does not touch the system's counter registry itself.
		/// </summary>
		void CreateCounters( string categoryName, CounterCreationData[] creationData )
		{
			// Reports the number of counters in the array, for example 14 for the network category
			// and 7 for the client category.
			System.Console.WriteLine( string.Format( "Creating category '{0}' with {1} counters...", categoryName, creationData.Length ) );
			PerformanceCounterInstaller installer = new PerformanceCounterInstaller();
			// The category name is reused as its help text, so both show the same string.
			installer.CategoryName = installer.CategoryHelp = categoryName;
			// MultiInstance means code that updates these counters works with named instances
			// rather than a single unnamed one.
			installer.CategoryType = PerformanceCounterCategoryType.MultiInstance;

			// The collection keeps the array order, which the AverageBase pairs rely on.
			CounterCreationDataCollection counters = new CounterCreationDataCollection( creationData );

			installer.Counters.AddRange( counters );
			// Adding the child here is what makes it run when Install, Commit, Rollback or
			// Uninstall is called on this installer.
			this.Installers.Add( installer );
		}
	}
}
