using System.Configuration;

namespace Torleren.Platform.Transport {
	
	
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	public sealed partial class PacketAdapterSettings : global::System.Configuration.ApplicationSettingsBase {
		
		private static PacketAdapterSettings defaultInstance = ((PacketAdapterSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new PacketAdapterSettings())));

        // Send buffer to be allocated sendBufferFactor factor size of the preferred size
        public int SendBufferFactor => 2;

	    // Receive buffer to be allocated receiveBufferFactor factor size of the preferred size
        public int ReceiveBufferFactor => 2;
	    
		public static PacketAdapterSettings Default {
			get {
				return defaultInstance;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("5000")]
		public int HeartBeatPeriod {
			get {
				return ((int)(this["HeartBeatPeriod"]));
			}
			set {
				this["HeartBeatPeriod"] = value;
			}
		}
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("15000")]
		public int HeartBeatTimeout {
			get {
				return ((int)(this["HeartBeatTimeout"]));
			}
			set {
				this["HeartBeatTimeout"] = value;
			}
		}
	}
}
