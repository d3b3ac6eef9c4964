using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.Globalization;
using System.IO;

namespace Torleren.Vellelia.General.Common
{
	/// <summary>
	/// A data set sent as XML text, schema included.
	/// </summary>
	[Serializable]
	public class DataSetString
	{
		readonly string xml;

		public DataSetString(DataSet dataSet)
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				dataSet.WriteXml(writer, XmlWriteMode.WriteSchema);
				xml = writer.ToString();
			}
		}

		public DataSet ToDataSet()
		{
			DataSet dataSet = new DataSet();
			using (StringReader reader = new StringReader(xml))
			{
				dataSet.ReadXml(reader, XmlReadMode.ReadSchema);
			}
			return dataSet;
		}
	}

	/// <summary>
	/// The record-state service of a module, for clients.
	/// </summary>
	public interface IRecordStateService
	{
		IDictionary GetRecordStateColors(Guid sessionGuid);
		bool CanEditRecord(Guid sessionGuid, string objectId, int setId);
		MessageDescriptor IsValidForDownload(Guid sessionGuid, string objectId, int setId);
		MessageDescriptor RequestRecordStateChange(Guid sessionGuid, string objectId, int setId, string state, MessageDataDescriptor data);
		string[] GetManualStateTransitions(Guid sessionGuid, string objectId, int setId);
		IDictionary GetLocalizedStates(Guid sessionGuid, CultureInfo cultureInfo);
		IDictionary GetStateChangePermissions(Guid sessionGuid);
		string[] GetStateNames(Guid sessionGuid);
	}

	/// <summary>
	/// The diagnostics log of user actions.
	/// </summary>
	public static class UserDiagnostics
	{
		static readonly UserDiagnosticsLog log = new UserDiagnosticsLog();

		public static UserDiagnosticsLog Log { get { return log; } }
	}

	/// <summary>
	/// Writes lines of user actions by module.
	/// </summary>
	public class UserDiagnosticsLog
	{
		internal UserDiagnosticsLog() { }

		public void WriteLine(string module, object message)
		{
			Trace.WriteLine(Convert.ToString(message, CultureInfo.InvariantCulture), module);
		}

		public void WriteLine(string module, string format, params object[] args)
		{
			WriteLine(module, (object)string.Format(CultureInfo.InvariantCulture, format, args));
		}
	}

	/// <summary>
	/// The server's clock.
	/// </summary>
	public static class ServerTime
	{
		/// <summary>
		/// Gets the newest time the server has data for: now, in UTC.
		/// </summary>
		public static DateTime TimeHorizon { get { return DateTime.UtcNow; } }
	}

	/// <summary>
	/// Names of module configuration values sent to clients.
	/// </summary>
	public static class ConfigurationName
	{
		public const string MaximizeFormOnDownload = "MaximizeFormOnDownload";
	}

	/// <summary>
	/// Module configuration values sent to clients, by name.
	/// </summary>
	[Serializable]
	public class ConfigurationDescriptor : Dictionary<string, object>
	{
		public ConfigurationDescriptor() { }

		protected ConfigurationDescriptor(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }
	}
}
