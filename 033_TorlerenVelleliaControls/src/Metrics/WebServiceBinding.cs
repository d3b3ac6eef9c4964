#pragma warning disable 1591

namespace Torleren.Vellelia.Controls.Metrics {
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// SOAP client of the Metrics web service, in the pattern of the General client: the
    /// operations that InstrumentDataProvider calls. Url is set by the caller.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebServiceBinding", Namespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server/Torleren.Vellelia.Metrics.Server")]
    public class WebServiceBinding : System.Web.Services.Protocols.SoapHttpClientProtocol {

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server#GetData", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetData(string guid, string module, string view, string filterXml) {
            object[] results = this.Invoke("GetData", new object[] {guid, module, view, filterXml});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server#GetKPIComponents", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetKPIComponents(string guid, string kpiPath) {
            object[] results = this.Invoke("GetKPIComponents", new object[] {guid, kpiPath});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server#GetKPISettings", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetKPISettings(string guid, string kpiPath) {
            object[] results = this.Invoke("GetKPISettings", new object[] {guid, kpiPath});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server#CoreLogout", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.Metrics.Server.WebService/Torleren.Vellelia.Metrics.Server")]
        public void CoreLogout(string guid) {
            this.Invoke("CoreLogout", new object[] {guid});
        }
    }
}
