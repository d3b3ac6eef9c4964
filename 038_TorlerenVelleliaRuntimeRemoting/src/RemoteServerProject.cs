/*
 * Forwards each IServerProject operation to the server-side project object held by the
 * RemoteObject base and adds no logic beyond connection handling. Each method calls CheckConnected
 * before the remote call. A SocketException or WebException is converted into the exception
 * returned by ProcessConnectionError, named with the remote type and the operation. All other
 * exceptions, including ones the server raises, pass through unchanged. Arguments and results
 * travel as they are, so how streams, encodings and parameters are treated is up to the server
 * implementation.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Remoting.Scripting;
using Torleren.Common.UpgradeServices;
using Torleren.Security;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// An implementation of <see cref="IServerProject"/> that wraps the functionality provided on a
	/// remote implementation of <see cref="IServerProject"/>.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	public sealed class RemoteServerProject : RemoteObject, IServerProject
	{
		/// <summary>
		/// Gets the underlying <see cref="IServerProject"/> object.
		/// </summary>
		private IServerProject serverProject
		{
			// Cast again on each access rather than cached, so each call uses the object currently
			// held in RemoteServerObject.
			get { return (IServerProject)RemoteServerObject; }
		}

		///<exclude from="API"/>
		public void Start(RunContext runContext)
		{
			// Runs outside the try block, so its own exceptions are not converted by the catch
			// blocks below.
			CheckConnected();
			try
			{
				serverProject.Start(runContext);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				// The exception built by ProcessConnectionError is thrown from here. The remote
				// type name is read from serverProject again at that point.
				throw ProcessConnectionError(serverProject.GetType().FullName, "Start", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Start", e);
			}
		}

		///<exclude from="API"/>
		public void Stop(RunContext runContext)
		{
			CheckConnected();
			try
			{
				// Wrapped the same way as Start; only the method name given to
				// ProcessConnectionError differs.
				serverProject.Stop(runContext);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Stop", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Stop", e);
			}
		}

		///<exclude from="API"/>
		public CodeCompileResults ValidateScript(SourceFileCollection sourceFiles, string codeReferences)
		{
			CheckConnected();
			try
			{
				// The compile results come from the remote call; no validation is done locally.
				return serverProject.ValidateScript(sourceFiles, codeReferences);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "ValidateScript", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "ValidateScript", e);
			}
		}

		///<exclude from="API"/>
		public object GetProperty(string propertyName)
		{
			CheckConnected();
			try
			{
				// The value comes back typed as object, so the caller must cast it to the type it
				// expects.
				return serverProject.GetProperty(propertyName);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "GetProperty", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "GetProperty", e);
			}
		}

		///<exclude from="API"/>
		public void SetProperty(string propertyName, object value)
		{
			CheckConnected();
			try
			{
				serverProject.SetProperty(propertyName, value);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "SetProperty", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "SetProperty", e);
			}
		}

		///<exclude from="API"/>
		public void Backup(Stream backupStream)
		{
			CheckConnected();
			try
			{
				// The caller's stream is handed to the remote call as given; this class does not
				// open, rewind or close it.
				serverProject.Backup(backupStream);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Backup", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Backup", e);
			}
		}

		///<exclude from="API"/>
		public UpgradeResults Restore(Stream restoreStream, bool preservePersistedRuntimeProperties, StringDictionary userSpecifiedUpgradeParameters)
		{
			CheckConnected();
			try
			{
				// The preserve flag and the upgrade parameters are passed on unchanged, and the
				// server's UpgradeResults are returned as they are.
				return serverProject.Restore(restoreStream, preservePersistedRuntimeProperties, userSpecifiedUpgradeParameters);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Restore", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Restore", e);
			}
		}

		///<exclude from="API"/>
		public void Export(Stream exportStream, Encoding encoding)
		{
			CheckConnected();
			try
			{
				serverProject.Export(exportStream, encoding);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Export", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Export", e);
			}
		}

		///<exclude from="API"/>
		public UpgradeResults Import(Stream importStream, bool preservePersistedRuntimeProperties, StringDictionary userSpecifiedUpgradeParameters)
		{
			CheckConnected();
			try
			{
				// Takes the same arguments as Restore; errors are tagged "Import", so callers can
				// tell the two operations apart.
				return serverProject.Import(importStream, preservePersistedRuntimeProperties, userSpecifiedUpgradeParameters);
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Import", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "Import", e);
			}
		}

		///<exclude from="API"/>
		public ISecurity GetSecurity()
		{
			CheckConnected();
			try
			{
				// The ISecurity is returned without a wrapper, so later calls on it do not go
				// through this class's connection check or error conversion.
				return serverProject.GetSecurity();
			}
			catch (System.Net.Sockets.SocketException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "GetSecurity", e);
			}
			catch (System.Net.WebException e)
			{
				throw ProcessConnectionError(serverProject.GetType().FullName, "GetSecurity", e);
			}
		}
	}
}
