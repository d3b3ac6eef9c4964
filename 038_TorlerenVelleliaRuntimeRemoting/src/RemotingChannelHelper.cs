/*
 * Registers remoting channels for an application role by resolving a per-role config file next to
 * the application base directory, turning each attributed child of its first channels element into
 * a property dictionary, building a channel from each dictionary with the sink chains below, and
 * registering them with ChannelServices. When the file is missing or yields no channels, one
 * default channel is built instead. Sink chain layout depends on whether platform security is
 * enabled, read from PlatformConfiguration on every chain creation. RegisterChannels wraps the
 * work in a retry loop for port conflicts.
 */
using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;

using Torleren.Common;
using Torleren.Common.ConfigurationFileManagement;
using Torleren.Security.Remoting;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Registers and configures .NET Remoting channels.
	/// </summary>
	public static class RemotingChannelHelper
	{
		/// <summary>
		/// Specifies the role an application may have when configurating remoting channels
		/// </summary>
		public enum Role
		{
			/// <summary>
			/// Server role
			/// </summary>
			Server,

			/// <summary>
			/// Client role
			/// </summary>
			Client,

			/// <summary>
			/// Server testing role
			/// </summary>
			ServerTesting,
		}

		/// <summary>
		/// Compared with SocketException.ErrorCode in RegisterChannels; only this code triggers a
		/// retry, any other socket error is rethrown.
		/// </summary>
		private const int ERROR_PORT_ALREADY_IN_USE = 10048;
		private const string DEFAULT_CHANNEL_NAME = "Torleren.Vellelia.Server";
		private const int DEFAULT_TCP_PORT = 8001;
		private const int DEFAULT_HTTP_PORT = 8002;
		/// <summary>
		/// Non-client roles get up to 31 attempts: retries goes 0 to 30 with a one-second sleep
		/// after each failure, so about 30 seconds pass before the final exception.
		/// </summary>
		private const int maxRegisterRetries = 30;

		internal static string GetRemotingConfigFileName(Role role)
		{
			// Options:
			//   Server = "ServerRemoting.config"
			//   Client = "ClientRemoting.config"
			//   ServerTesting = "ServerRemoting.Testing.config"
			if (!Enum.IsDefined(typeof(Role), role))
			{
				// Enum.IsDefined rejects undefined casts such as (Role)5, so the switch below only
				// sees the three named values and its default branch is reached only by Client.
				throw new InvalidEnumArgumentException("role", (int) role, typeof(Role));
			}

			switch (role)
			{
				case Role.ServerTesting:
					return "ServerRemoting.Testing.config";

				case Role.Server:
					return "ServerRemoting.config";

				case Role.Client:
				default:
					return "ClientRemoting.config";
			}
		}

		/// <summary>
		/// Registers any channels specified by the ~\ServerRemoting.config or ~\ClientRemoting.config file.
		/// If no channels are specified, the default channels are registered.
		/// </summary>
		/// <param name="role">The role of the application.</param>
		/// <returns>The registered channels.</returns>
		public static ArrayList RegisterChannels(Role role)
		{
			if (!Enum.IsDefined(typeof(Role), role))
			{
				throw new InvalidEnumArgumentException("role");
			}

			string path = AppDomain.CurrentDomain.BaseDirectory;
			string configFileName = GetRemotingConfigFileName(role);
			string configPath = Path.Combine(path, configFileName);

			ArrayList channels = new ArrayList();
			int retries = 0;

			// registerChannels either throws or returns at least one channel, because it falls
			// back to a default channel, so a normal return always ends this loop.
			while (channels.Count == 0)
			{
				try
				{
					channels = registerChannels(configPath, role);
				}
				catch (System.Net.Sockets.SocketException se)
				{
					if (se.ErrorCode == ERROR_PORT_ALREADY_IN_USE)
					{
						// Clients fail on the first port conflict, while server roles wait and
						// retry.
						if (role == Role.Client || retries >= maxRegisterRetries)
						{
							throw new Exception(
								string.Format("Register of {0} channels failed - the requested port is already in use.", role),
								se.InnerException);
						}
						else
						{
							retries++;
							System.Threading.Thread.Sleep(1000);
						}
					}
					else
					{
						throw;
					}
				}
			}

			return channels;
		}

		/// <summary>
		/// Creates a sink chain for a server object.
		/// </summary>
		/// <returns>The created sink chain.</returns>
		public static IServerChannelSinkProvider CreateServerSinkChain()
		{
			IServerChannelSinkProvider chain = null;

			// Server-side order matters because each provider hands messages to its Next: the
			// secure sink comes first, then the IP checker, then the binary formatter, which is
			// set to TypeFilterLevel.Full so it deserializes all types.
			if (PlatformConfiguration.ApplicationConfig.Security.Enabled)
			{
				// create a chain where formatters are next to each other
				chain = new SecureServerChannelSinkProvider(getSecuritySinkProperties(), null);
				chain.Next = new IPChecker.IPCheckerSinkProvider(new Hashtable(), null);

				BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
				formatter.TypeFilterLevel = TypeFilterLevel.Full;
				chain.Next.Next = formatter;
			}
			else
			{
				// create a chain where formatters are next to each other
				chain = new IPChecker.IPCheckerSinkProvider(new Hashtable(), null);
				BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
				formatter.TypeFilterLevel = TypeFilterLevel.Full;
				chain.Next = formatter;
			}

			return chain;
		}

		/// <summary>
		/// Creates a sink chain for a client object.
		/// </summary>
		/// <returns>The created sink chain.</returns>
		public static IClientChannelSinkProvider CreateClientSinkChain()
		{
			IClientChannelSinkProvider chain = null;

			if (PlatformConfiguration.ApplicationConfig.Security.Enabled)
			{
				// On the client the formatter is first, so messages are serialized before reaching
				// the secure sink.
				chain = new BinaryClientFormatterSinkProvider();
				chain.Next = new SecureClientChannelSinkProvider(getSecuritySinkProperties(), null);
			}
			else
			{
				chain = new BinaryClientFormatterSinkProvider();
			}

			return chain;
		}

		private static ArrayList registerChannels(string configPath, Role role)
		{
			ArrayList channels = new ArrayList();

			if (File.Exists(configPath))
			{
				ArrayList channelsProperties = getChannelProperties(configPath);

				foreach (IDictionary p in channelsProperties)
				{
					channels.Add(createChannel(p));
				}
			}

			// Fallback trace: Server gives name "Torleren.Vellelia.Server.Tcp" and port 8001;
			// Client and ServerTesting both get a null name, hence "", and port 0.
			if (channels.Count == 0)
			{
				IDictionary p = new Hashtable();
				p["ref"] = "tcp";

				var channelName = getDefaultChannelName(role);
				p["name"] = channelName != null ? channelName + ".Tcp" : "";

				p["port"] = getDefaultPort(role);
				channels.Add(createChannel(p));
			}

			// register channels 

			foreach (IChannel channel in channels)
			{
				// A socket failure here propagates to RegisterChannels, which calls
				// registerChannels again and rebuilds every channel from the file.
				ChannelServices.RegisterChannel(channel, false);
			}

			return channels;
		}

		/// <summary>
		/// Gets the security sink properties from the platform default configuration managment settings.
		/// </summary>
		/// <returns>The security sink properties.</returns>
		private static IDictionary getSecuritySinkProperties()
		{
			IDictionary properties = new Hashtable();
			properties["impersonationLevel"] = PlatformConfiguration.ApplicationConfig.Security.ImpersonationLevel;
			properties["securityPackage"] = PlatformConfiguration.ApplicationConfig.Security.SecurityPackage;
			properties["authenticationLevel"] = PlatformConfiguration.ApplicationConfig.Security.AuthenticationLevel;

			return properties;
		}

		private static ArrayList getChannelProperties(string fileName)
		{
			ArrayList channelsProperties = new ArrayList();
			System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();

			xmlDocument.Load(fileName);

			// Only the first channels element anywhere in the document is read; comment nodes and
			// children without attributes are skipped, and all attribute values are stored as
			// strings.
			System.Xml.XmlNode node = xmlDocument.SelectSingleNode("descendant::channels");

			if (node != null)
			{
				foreach (System.Xml.XmlNode channelNode in node.ChildNodes)
				{
					if (!(channelNode is System.Xml.XmlComment))
					{
						if (channelNode.Attributes.Count > 0)
						{
							IDictionary properties = new Hashtable();

							foreach (System.Xml.XmlAttribute attribute in channelNode.Attributes)
							{
								properties.Add(attribute.Name, attribute.Value);
							}

							channelsProperties.Add(properties);
						}
					}
				}
			}

			return channelsProperties;
		}

		private static int getDefaultPort(Role role)
		{
			// ServerTesting takes the default branch, so its fallback channel uses port 0, as the
			// client does.
			switch (role)
			{
				case Role.Server:
					return DEFAULT_TCP_PORT;

				case Role.Client:
				default:
					return 0;
			}
		}
		private static string getDefaultChannelName(Role role)
		{
			switch (role)
			{
				case Role.Server:
					return DEFAULT_CHANNEL_NAME;

				case Role.Client:
				default:
					return null;
			}
		}

		private static IChannel createChannel(IDictionary properties)
		{
			// Missing ref, name or port raises ConfigurationErrorsException before any channel is
			// constructed.
			verifyProperty(properties, "ref", typeof(string));
			verifyProperty(properties, "name", typeof(string));
			verifyProperty(properties, "port", typeof(int));

			IChannel channel = null;
			string channelName = (string) properties["ref"];

			// The ref value is matched case-sensitively; the two "client" values build a
			// client-only channel, the other two pass both sink chains, and anything else throws
			// ArgumentException.
			switch (channelName)
			{
				case "tcp":
					channel = new HttpChannel(properties, CreateClientSinkChain(), CreateServerSinkChain());
					break;

				case "tcp client":
					channel = new HttpClientChannel(properties, CreateClientSinkChain());
					break;

				case "http":
					channel = new HttpChannel(properties, CreateClientSinkChain(), CreateServerSinkChain());
					break;

				case "http client":
					channel = new HttpClientChannel(properties, CreateClientSinkChain());
					break;

				default:
					throw new ArgumentException(string.Format("Unsupported channel scheme : {0}", channelName), "scheme");
			}

			return channel;
		}

		private static void verifyProperty(IDictionary properties, string property, Type type)
		{
			if (!properties.Contains(property))
			{
				throw new System.Configuration.ConfigurationErrorsException(string.Format("{0} property not set", property));
			}

			try
			{
				// A port read from XML arrives as a string, so "8001" converts to int and passes;
				// only InvalidCastException is turned into ArgumentException, so other conversion
				// errors such as FormatException propagate unchanged.
				Convert.ChangeType(properties[property], type);
			}
			catch (InvalidCastException)
			{
				throw new ArgumentException(string.Format("{0} property invalid", property));
			}
		}
	}
}
