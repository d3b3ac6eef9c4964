namespace Torleren.Platform.Transport {
	
	
	/// <summary>
	/// TCP/IP and named-pipe transport settings. Times are in milliseconds, buffers and water
	/// marks in bytes; AddressType and AddressScope hold the values of the enums of those names.
	/// </summary>
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	public sealed partial class TcpipTransportSettings : global::System.Configuration.ApplicationSettingsBase {
		
		private static TcpipTransportSettings defaultInstance = ((TcpipTransportSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new TcpipTransportSettings())));
		
		public static TcpipTransportSettings Default {
			get {
				return defaultInstance;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("5000")]
		public int ClientRetryTime {
			get {
				return ((int)(this["ClientRetryTime"]));
			}
			set {
				this["ClientRetryTime"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("1048576")]
		public int HighWaterMark {
			get {
				return ((int)(this["HighWaterMark"]));
			}
			set {
				this["HighWaterMark"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("524288")]
		public int LowWaterMark {
			get {
				return ((int)(this["LowWaterMark"]));
			}
			set {
				this["LowWaterMark"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("5000")]
		public int ListenerRetryTime {
			get {
				return ((int)(this["ListenerRetryTime"]));
			}
			set {
				this["ListenerRetryTime"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("2")]
		public int AddressType {
			get {
				return ((int)(this["AddressType"]));
			}
			set {
				this["AddressType"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("2")]
		public int AddressScope {
			get {
				return ((int)(this["AddressScope"]));
			}
			set {
				this["AddressScope"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("10000")]
		public uint KeepAliveTime {
			get {
				return ((uint)(this["KeepAliveTime"]));
			}
			set {
				this["KeepAliveTime"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("1000")]
		public uint KeepAliveInterval {
			get {
				return ((uint)(this["KeepAliveInterval"]));
			}
			set {
				this["KeepAliveInterval"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("10")]
		public int MessageSendDelayInterval {
			get {
				return ((int)(this["MessageSendDelayInterval"]));
			}
			set {
				this["MessageSendDelayInterval"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("100")]
		public int PendingConnectionCount {
			get {
				return ((int)(this["PendingConnectionCount"]));
			}
			set {
				this["PendingConnectionCount"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("65536")]
		public int SendBuffer {
			get {
				return ((int)(this["SendBuffer"]));
			}
			set {
				this["SendBuffer"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("65536")]
		public int ReceiveBuffer {
			get {
				return ((int)(this["ReceiveBuffer"]));
			}
			set {
				this["ReceiveBuffer"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool SocketNoDelay {
			get {
				return ((bool)(this["SocketNoDelay"]));
			}
			set {
				this["SocketNoDelay"] = value;
			}
		}
	}
}
