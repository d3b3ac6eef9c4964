namespace Torleren.Platform.PSI
{
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed partial class ClusterManagerSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ClusterManagerSettings defaultInstance = ((ClusterManagerSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ClusterManagerSettings())));
        
        public static ClusterManagerSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int MessageDispatcherLockTimeout {
            get {
                return ((int)(this["MessageDispatcherLockTimeout"]));
            }
        }
    }
}
