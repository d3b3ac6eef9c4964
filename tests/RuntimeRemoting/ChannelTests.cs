/*
 * Tests RemotingChannelHelper.RegisterChannels, which registers .NET Remoting channels for a role
 * and returns them in an ArrayList. registerFrom writes a config file with a channels section into
 * the application base folder, under the file name given for the role. It registers the channels
 * and deletes the file whether or not that succeeds. unregister removes the returned channels, so
 * one test's channels do not stay registered. The tests cover a configured HTTP channel that
 * really listens, the client default and settings that are refused.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using Torleren.Vellelia.Runtime.Remoting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class ChannelTests
	{
		static int freePort()
		{
			// Port 0 lets the system pick a free port; the listener is stopped again so the
			// channel can bind that port.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static ArrayList registerFrom(string channels, RemotingChannelHelper.Role role, string fileName)
		{
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
			File.WriteAllText(path, "<configuration><system.runtime.remoting><application><channels>" + channels +
				"</channels></application></system.runtime.remoting></configuration>");
			try
			{
				// The config file exists only for the length of this call.
				return RemotingChannelHelper.RegisterChannels(role);
			}
			finally
			{
				File.Delete(path);
			}
		}

		static void unregister(ArrayList channels)
		{
			foreach (IChannel channel in channels)
				ChannelServices.UnregisterChannel(channel);
		}

		[Fact]
		public void ChannelsComeFromTheConfigFile()
		{
			int port = freePort();
			ArrayList channels = registerFrom("<!-- testing --><channel ref=\"http\" name=\"Testing\" port=\"" + port + "\" bindTo=\"127.0.0.1\" />",
				RemotingChannelHelper.Role.ServerTesting, "ServerRemoting.Testing.config");
			try
			{
				HttpChannel channel = Assert.IsType<HttpChannel>(Assert.Single(channels));
				// The channel is registered under its configured name.
				Assert.Same(channel, ChannelServices.GetChannel("Testing"));
				// A connection succeeds only if the channel listens on that port.
				using (TcpClient client = new TcpClient())
					client.Connect(IPAddress.Loopback, port);
			}
			finally
			{
				unregister(channels);
			}
		}

		[Fact]
		public void ClientChannelsDefaultToAnyPort()
		{
			// No config file is written, so the client default is used.
			ArrayList channels = RemotingChannelHelper.RegisterChannels(RemotingChannelHelper.Role.Client);
			try
			{
				HttpChannel channel = Assert.IsType<HttpChannel>(Assert.Single(channels));
				Assert.Equal("", channel.ChannelName);
				// The default has an empty name, and its URL shows a real port picked when it was
				// registered.
				Assert.NotEqual(0, new Uri(channel.GetUrlsForUri("x")[0]).Port);
			}
			finally
			{
				unregister(channels);
			}
		}

		[Fact]
		public void BadChannelSettingsAreRefused()
		{
			// HTTP without a port gives ConfigurationErrorsException; IPC given a port gives
			// ArgumentException.
			Assert.Throws<ConfigurationErrorsException>(() => registerFrom("<channel ref=\"http\" name=\"NoPort\" />",
				RemotingChannelHelper.Role.ServerTesting, "ServerRemoting.Testing.config"));
			Assert.Throws<ArgumentException>(() => registerFrom("<channel ref=\"ipc\" name=\"Pipe\" port=\"0\" />",
				RemotingChannelHelper.Role.ServerTesting, "ServerRemoting.Testing.config"));

			// Holds a port open so the TCP channel on the same port cannot bind.
			TcpListener taken = new TcpListener(IPAddress.Any, 0);
			taken.Start();
			try
			{
				// Assert.Throws needs the exact type Exception, with a message saying the port is
				// already in use.
				Exception e = Assert.Throws<Exception>(() => registerFrom("<channel ref=\"tcp\" name=\"Taken\" port=\"" + ((IPEndPoint)taken.LocalEndpoint).Port + "\" />",
					RemotingChannelHelper.Role.Client, "ClientRemoting.config"));
				Assert.Contains("already in use", e.Message);
			}
			finally
			{
				taken.Stop();
			}
		}
	}
}
