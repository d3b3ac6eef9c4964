using System;
using System.Reflection;
using Torleren.Common.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Torleren.Common.EventBrokering
{
    /// <summary>
    /// Represents the publication of an event. An instance of this class is created
    /// and stored in the associated <see cref="EventBroker"/> when the publisher of
    /// an event is registered.
    /// </summary>
    internal class Publication : IDisposable
    {
        #region Fields
        /// <summary>
        /// A weak reference keeps the broker's Publication from holding the publisher alive. The
        /// strong link runs the other way, from the publisher's event through the interceptor to
        /// this object.
        /// </summary>
        private readonly WeakReference instance;
        private readonly Delegate eventInterceptor;
        private readonly PublicationMetadata metadata;
        private readonly EventTopic eventTopic;
        private bool disposed;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Publication"/> class.
        /// </summary>
        /// <param name="eventTopic">The event topic name.</param>
        /// <param name="instance">The publisher.</param>
        /// <param name="metadata">The event publication metadata.</param>
        internal Publication(EventTopic eventTopic, object instance, PublicationMetadata metadata)
        {
            ArgumentCheck.IsNotNull(eventTopic, "eventTopic");
            ArgumentCheck.IsNotNull(instance, "instance");
            ArgumentCheck.IsNotNull(metadata, "metadata");

            this.eventTopic = eventTopic;
            this.instance = new WeakReference(instance);
            this.metadata = metadata;

            // The private handler is rebound to the event's own delegate type. The event's
            // signature must accept (object, EventArgs), e.g. EventHandler<T> with T deriving from
            // EventArgs. Otherwise CreateDelegate throws ArgumentException at registration.
            EventHandler eventHandler = eventInterceptorHandler;
            eventInterceptor = Delegate.CreateDelegate(metadata.EventInfo.EventHandlerType, this, eventHandler.Method);
            // The interceptor is kept in a field so Dispose can remove exactly the handler that
            // was added here.
            metadata.EventInfo.AddEventHandler(instance, eventInterceptor);
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Gets the publisher.
        /// </summary>
        /// <value>The publisher.</value>
        internal object Instance
        {
            get { return instance.Target; }
        }

        /// <summary>
        /// Gets the event publication metadata.
        /// </summary>
        /// <value>The event publication metadata.</value>
        internal PublicationMetadata Metadata
        {
            get { return metadata; }
        }
        #endregion

        /// <summary>
        /// Intercepts the publisher's event and passes it on to the event topic.
        /// </summary>
        /// <param name="sender">The object, which calls the event</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void eventInterceptorHandler(object sender, EventArgs e)
        {
            // Forward the event to the topic's handlers.
            eventTopic.InvokeHandlers(sender, e);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose throws instead of doing nothing, so callers must dispose a
            // publication only once.
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Mark as disposed.
            disposed = true;

            GC.SuppressFinalize(this);

            // Remove the interceptor if the publisher
            // is still alive (has not been collected).
            if (Instance != null)
            {
                // A publisher that has been collected took its event handler list with it, so
                // there is nothing to remove in that case.
                metadata.EventInfo.RemoveEventHandler(Instance, eventInterceptor);
            }
        }
    }
}
