// Stand-in for the Vellelia runtime server, another program of the product, which cannot be had.
// It serves one project at "ServerProject" on an HTTP remoting channel bound to 127.0.0.1, with
// the sink chains of RemotingChannelHelper, and answers every call from the project data it is
// given (items, properties, permissions), the values set on it and the history they leave.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;

using Torleren.Common;
using Torleren.Vellelia.Runtime.Remoting;

namespace VelleliaRuntimeServer
{
	public sealed class RuntimeServer : MarshalByRefObject, IServer, IDisposable
	{
		readonly HttpChannel channel;
		readonly Project project;

		public RuntimeServer(int port, string projectFile)
		{
			project = new Project(projectFile);

			IDictionary properties = new Hashtable();
			properties["name"] = "Torleren.Vellelia.Server.Tcp";
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			properties["machineName"] = "127.0.0.1";
			channel = new HttpChannel(properties, RemotingChannelHelper.CreateClientSinkChain(), RemotingChannelHelper.CreateServerSinkChain());
			ChannelServices.RegisterChannel(channel, false);
			RemotingServices.Marshal(this, ServerConnection.ServerObjectRelativeUri);
			Uri = new Uri("http://127.0.0.1:" + port + "/");
		}

		public Uri Uri { get; private set; }

		public IClientConnection OpenConnection(ServerConnection serverConnection)
		{
			project.Trace(System.Diagnostics.TraceLevel.Verbose, "Client {0} connected.", serverConnection.ID);
			return new ClientConnection(project, serverConnection.ID);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Dispose()
		{
			RemotingServices.Disconnect(this);
			ChannelServices.UnregisterChannel(channel);
		}

		sealed class ClientConnection : MarshalByRefObject, IClientConnection
		{
			readonly Project project;
			readonly Guid id;
			bool closed;

			public ClientConnection(Project project, Guid id)
			{
				this.project = project;
				this.id = id;
			}

			public void Close()
			{
				closed = true;
				project.Trace(System.Diagnostics.TraceLevel.Verbose, "Client {0} closed its connection.", id);
			}

			public bool ConfirmConnection()
			{
				return !closed;
			}

			public IServerProject GetServerProject() { return project; }

			public IServerProjectData GetServerProjectData() { return project; }

			public IServerItem GetServerItem() { return project; }

			public IServerItemData GetServerItemData() { return project; }

			public INotifyDiagnostics GetServerDiagnostics() { return project; }

			public override object InitializeLifetimeService()
			{
				return null;
			}
		}
	}
}
