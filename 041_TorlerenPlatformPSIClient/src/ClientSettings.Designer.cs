namespace Torleren.Platform.PSI.Client {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    public sealed class ClientSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static ClientSettings defaultInstance = ((ClientSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ClientSettings())));

        public uint ResolvePeriod
        {
            get { return 200; }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int TagBrowsingBatchSize {
            get {
                return ((int)(this["TagBrowsingBatchSize"]));
            }
            set {
                this["TagBrowsingBatchSize"] = value;
            }
        }
        
        public static ClientSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300000")]
        public int EvictTimeout {
            get {
                return ((int)(this["EvictTimeout"]));
            }
            set {
                this["EvictTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int StalenessPeriod {
            get {
                return ((int)(this["StalenessPeriod"]));
            }
            set {
                this["StalenessPeriod"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int StalenessPeriodTolerance {
            get {
                return ((int)(this["StalenessPeriodTolerance"]));
            }
            set {
                this["StalenessPeriodTolerance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int SubscriptionWaitingTimeout {
            get {
                return ((int)(this["SubscriptionWaitingTimeout"]));
            }
            set {
                this["SubscriptionWaitingTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3000")]
        public uint ResolveRetryBackoff {
            get {
                return ((uint)(this["ResolveRetryBackoff"]));
            }
            set {
                this["ResolveRetryBackoff"] = value;
            }
        }
    }
}
