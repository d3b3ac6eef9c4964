using System;
using Torleren.Platform.Transport.Interfaces;
using PCS.Security.ResourceProtection;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Simple definition of ISecureStreamConfigurationFactory.
    /// This class can be overriden to allow market specific configuration providers to be injected.
    /// </summary>
	public class SimpleSecureStreamConfigurationFactory : ISecureStreamConfigurationFactory, IDisposable
	{
		/// <summary>
		/// Gets the client configuration changed.
		/// </summary>
		/// <value>The client configuration changed.</value>
		public IRegisterTaskCallback<ISecureStreamConfiguration> ClientConfigurationChanged { get { return _clientConfigurationChanged; } }

		/// <summary>
		/// Gets the server configuration changed task
		/// </summary>
		/// <value>The server configuration changed.</value>
		public IRegisterTaskCallback<ISecureStreamConfiguration> ServerConfigurationChanged { get { return _serverConfigurationChanged; } }

		/// <summary>
		/// Gets the security model currently being used.
		/// </summary>
		/// <value>The security model.</value>
		public ISecurityModel SecurityModel { get { return null; } }

		private ISecureStreamConfigurationProvider _provider;
		private TaskEvent<ISecureStreamConfiguration> _clientConfigurationChanged;
        private TaskEvent<ISecureStreamConfiguration> _serverConfigurationChanged;
        private const int ConfigPollTime = 1000;
        private SecurityMode _currentSecurityMode;
        private TimerTask _configurationCheckTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="Torleren.Platform.Transport.SimpleSecureStreamConfigurationFactory"/> class.
        /// </summary>
        /// <param name="provider">Provider.</param>
		public SimpleSecureStreamConfigurationFactory(ISecureStreamConfigurationProvider provider)
		{
			// This must be checked before GetSecurityMode runs below, since that call dereferences
			// the provider.
			_provider = provider ?? throw new ArgumentNullException("provider");
            // The startup mode is the baseline for the first comparison, so no change event is
            // raised for it.
            _currentSecurityMode = GetSecurityMode();

			_clientConfigurationChanged = new TaskEvent<ISecureStreamConfiguration>();
            _serverConfigurationChanged = new TaskEvent<ISecureStreamConfiguration>();

            // The first check runs one poll period after construction, then every period after
            // that, on a dedicated queue.
            _configurationCheckTask = new TimerTask(
                SimpleSecureStreamConfigurationFactory.ConfigPollTime,
                SimpleSecureStreamConfigurationFactory.ConfigPollTime,
                TaskManager.Default.CreateQueue("API Secure Config Poll"),
                t => CheckConfigurationChanged());
		}

		/// <summary>
		/// Gets the security mode as per the provider
		/// </summary>
		/// <returns>The security mode.</returns>
		public SecurityMode GetSecurityMode()
		{
			return _provider.GetSecurityMode();
		}

		/// <summary>
		/// Signals the configuration changed.
		/// This notifies the requirement to update the 
		/// configuration items given in this interface.
		/// </summary>
		public void OnConfigurationChanged()
		{
			// Each configuration is built only if someone has subscribed. This avoids provider
			// calls when nobody listens.
			if (_clientConfigurationChanged.HasRegisteredCallbacks)
			{
				_clientConfigurationChanged.EnqueueCallbackTasks(CreateClientConfiguration());
			}

            if (_serverConfigurationChanged.HasRegisteredCallbacks)
            {
                _serverConfigurationChanged.EnqueueCallbackTasks(CreateServerConfiguration());
            }
        }

        /// <summary>
        /// Checks whether the configuration was changed
        /// </summary>
        public void CheckConfigurationChanged()
        {
            var mode = GetSecurityMode();
            // Only a change of security mode triggers notification. A new thumbprint or revocation
            // setting alone is not pushed to subscribers until the mode also changes.
            if (_currentSecurityMode != mode)
            {
                // The new mode is stored before notifying, so later ticks with the same mode do
                // not notify again.
                _currentSecurityMode = mode;
                OnConfigurationChanged();
            }
        }

        /// <summary>
        /// Creates a new Client Configuration.
        /// </summary>
        /// <returns>The client configuration.</returns>
		public ISecureStreamConfiguration CreateClientConfiguration()
		{
            return new SimpleSecureStreamConfiguration(_provider.CheckCertificateRevocation(), _provider.GetSecurityMode());
		}

		/// <summary>
		/// Creates a new Server Configuration.
		/// </summary>
		/// <returns>The server configuration.</returns>
		public ISecureStreamConfiguration CreateServerConfiguration()
		{
            string thumbPrint = _provider.GetCertifcateThumbprint();
            // A null or empty thumbprint forces the enum's default (zero) mode, whatever the
            // provider reports, so the server never gets a non-default mode without a certificate.
            SecurityMode mode = string.IsNullOrEmpty(thumbPrint) ? default(SecurityMode) : _provider.GetSecurityMode();

            return new SimpleSecureStreamConfiguration(thumbPrint, mode);
		}

        /// <summary>
        /// Releases the resources managed by the <see cref="Torleren.Platform.Transport.SimpleSecureStreamConfigurationFactory"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing stops the polling, so no further change events are raised.
                _configurationCheckTask.Dispose();
            }
        }
	}
}
