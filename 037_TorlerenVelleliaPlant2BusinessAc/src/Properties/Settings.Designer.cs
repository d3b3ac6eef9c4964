namespace Torleren.Vellelia.Plant2Business.Activities.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8888/b1/general")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string Torleren_Vellelia_Plant2Business_Activities_GeneralLegacyWebService_WebServiceService {
            get {
                return ((string)(this["Torleren_Vellelia_Plant2Business_Activities_GeneralLegacyWebService_WebServiceService"]));
            }
        }
    }
}
namespace Torleren.Vellelia.Plant2Business.Activities.HealthCheck {
    public interface IHealthCheck
    {
        void SetHealthCheckMode();
        void ClearHealthCheckMode();
    }
}
namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities {
    using System.Xml;
    
    public class WebServiceHelper
    {
        private const string namespaceUri = "http://vellelia.torleren.com";
        public static System.Guid GetUserGuid(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            XmlNamespaceManager nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            nsManager.AddNamespace("vellelia", namespaceUri);

            if (xmlDoc.DocumentElement.LocalName != "authentication")
            {
                throw new XmlException("Not a valid authentication document");
            }

            XmlNode sessionElement = xmlDoc.DocumentElement.SelectSingleNode("vellelia:session", nsManager);
            if (sessionElement == null)
            {
                throw new XmlException("Not a valid authentication document");
            }

            if (sessionElement.InnerText == string.Empty)
            {
                throw new System.Exception("Document does not contain a session");
            }

            return new System.Guid(sessionElement.InnerText);
        }
    }
}
