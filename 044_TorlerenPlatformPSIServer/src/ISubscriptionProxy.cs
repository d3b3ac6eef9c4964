/*
 * Declares what a subscription proxy offers: a ValueChanged event, read-only tag, element, value
 * and lightweight properties, Task-returning activate, deactivate, attach and detach calls, and a
 * synchronous unsubscribe.
 */
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Server
{
    public interface ISubscriptionProxy
	{
		event ProxyEventHandler ValueChanged;

		string TagName { get; }
		string ElementName { get; }
		TagValue Value { get; }
        bool IsLightweight { get; }

        Task Activate();
        Task Deactivate();

        Task Attach();
        Task Detach();

        void UnsubscribeFromDataSource();
	}
}
