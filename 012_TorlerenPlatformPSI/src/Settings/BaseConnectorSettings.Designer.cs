namespace Torleren.Platform.PSI.Settings
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class BaseConnectorSettings : global::System.Configuration.ApplicationSettingsBase {
        public BaseConnectorSettings() {
        }

        private static BaseConnectorSettings defaultInstance = ((BaseConnectorSettings)(global::System.Configuration.SettingsBase.Synchronized(new BaseConnectorSettings())));

        public static BaseConnectorSettings Default {
            get {
                return defaultInstance;
            }
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CON_I02")]
        public string ConnectorName {
            get {
                return ((string)(this["ConnectorName"]));
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("20000")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int WriterLockTimeout {
            get {
                return ((int)(this["WriterLockTimeout"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20000")]
        public int ReaderLockTimeout {
            get {
                return ((int)(this["ReaderLockTimeout"]));
            }
        }
    }
}
