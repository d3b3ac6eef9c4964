#pragma warning disable 1591

namespace Torleren.Vellelia.Controls.General {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebServiceBinding", Namespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server/Torleren.Vellelia.General." +
        "Server%2C%20Version%3D2.1.981.0%2C%20Culture%3Dneutral%2C%20PublicKeyToken%3D13aaee2494f61799")]
    public class WebServiceBinding : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback SubmitNewDataRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitDataRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback SubmitCalendarOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetEmptyDataRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback AboutOperationCompleted;
        
        private System.Threading.SendOrPostCallback AvailableModulesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAuditLogOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCalendarOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCauseLocationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetData1OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetData2OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetDataRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFieldDescriptorsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFieldDescriptors1OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFilterOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFilterDescriptorsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFilterDescriptors1OperationCompleted;
        
        private System.Threading.SendOrPostCallback GetHierarchyOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMatrixOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVariablesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetViewsOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback Login1OperationCompleted;
        
        private System.Threading.SendOrPostCallback LogoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback CheckPasswordOperationCompleted;
        
        private System.Threading.SendOrPostCallback RenewLeaseOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateVariablesOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateVariables1OperationCompleted;
        
        private System.Threading.SendOrPostCallback AuthenticateOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public WebServiceBinding() {
            this.Url = "http://localhost:8888/b1/general";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event SubmitNewDataRecordCompletedEventHandler SubmitNewDataRecordCompleted;
        
        public event SubmitDataRecordCompletedEventHandler SubmitDataRecordCompleted;
        
        public event SubmitCalendarCompletedEventHandler SubmitCalendarCompleted;
        
        public event GetEmptyDataRecordCompletedEventHandler GetEmptyDataRecordCompleted;
        
        public event AboutCompletedEventHandler AboutCompleted;
        
        public event AvailableModulesCompletedEventHandler AvailableModulesCompleted;
        
        public event GetAuditLogCompletedEventHandler GetAuditLogCompleted;
        
        public event GetCalendarCompletedEventHandler GetCalendarCompleted;
        
        public event GetCauseLocationsCompletedEventHandler GetCauseLocationsCompleted;
        
        public event GetDataCompletedEventHandler GetDataCompleted;
        
        public event GetData1CompletedEventHandler GetData1Completed;
        
        public event GetData2CompletedEventHandler GetData2Completed;
        
        public event GetDataRecordCompletedEventHandler GetDataRecordCompleted;
        
        public event GetFieldDescriptorsCompletedEventHandler GetFieldDescriptorsCompleted;
        
        public event GetFieldDescriptors1CompletedEventHandler GetFieldDescriptors1Completed;
        
        public event GetFilterCompletedEventHandler GetFilterCompleted;
        
        public event GetFilterDescriptorsCompletedEventHandler GetFilterDescriptorsCompleted;
        
        public event GetFilterDescriptors1CompletedEventHandler GetFilterDescriptors1Completed;
        
        public event GetHierarchyCompletedEventHandler GetHierarchyCompleted;
        
        public event GetMatrixCompletedEventHandler GetMatrixCompleted;
        
        public event GetVariablesCompletedEventHandler GetVariablesCompleted;
        
        public event GetViewsCompletedEventHandler GetViewsCompleted;
        
        public event LoginCompletedEventHandler LoginCompleted;
        
        public event Login1CompletedEventHandler Login1Completed;
        
        public event LogoutCompletedEventHandler LogoutCompleted;
        
        public event CheckPasswordCompletedEventHandler CheckPasswordCompleted;
        
        public event RenewLeaseCompletedEventHandler RenewLeaseCompleted;
        
        public event UpdateVariablesCompletedEventHandler UpdateVariablesCompleted;
        
        public event UpdateVariables1CompletedEventHandler UpdateVariables1Completed;
        
        public event AuthenticateCompletedEventHandler AuthenticateCompleted;
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#SubmitNewDataRecord", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        public void SubmitNewDataRecord(string guid, string reportingPointPath, string nameValueCollectionXml) {
            this.Invoke("SubmitNewDataRecord", new object[] {
                        guid,
                        reportingPointPath,
                        nameValueCollectionXml});
        }
        
        public System.IAsyncResult BeginSubmitNewDataRecord(string guid, string reportingPointPath, string nameValueCollectionXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SubmitNewDataRecord", new object[] {
                        guid,
                        reportingPointPath,
                        nameValueCollectionXml}, callback, asyncState);
        }
        
        public void EndSubmitNewDataRecord(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void SubmitNewDataRecordAsync(string guid, string reportingPointPath, string nameValueCollectionXml) {
            this.SubmitNewDataRecordAsync(guid, reportingPointPath, nameValueCollectionXml, null);
        }
        
        public void SubmitNewDataRecordAsync(string guid, string reportingPointPath, string nameValueCollectionXml, object userState) {
            if ((this.SubmitNewDataRecordOperationCompleted == null)) {
                this.SubmitNewDataRecordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitNewDataRecordOperationCompleted);
            }
            this.InvokeAsync("SubmitNewDataRecord", new object[] {
                        guid,
                        reportingPointPath,
                        nameValueCollectionXml}, this.SubmitNewDataRecordOperationCompleted, userState);
        }
        
        private void OnSubmitNewDataRecordOperationCompleted(object arg) {
            if ((this.SubmitNewDataRecordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitNewDataRecordCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#SubmitDataRecord", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        public void SubmitDataRecord(string guid, string filterXml, string dataXml) {
            this.Invoke("SubmitDataRecord", new object[] {
                        guid,
                        filterXml,
                        dataXml});
        }
        
        public System.IAsyncResult BeginSubmitDataRecord(string guid, string filterXml, string dataXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SubmitDataRecord", new object[] {
                        guid,
                        filterXml,
                        dataXml}, callback, asyncState);
        }
        
        public void EndSubmitDataRecord(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void SubmitDataRecordAsync(string guid, string filterXml, string dataXml) {
            this.SubmitDataRecordAsync(guid, filterXml, dataXml, null);
        }
        
        public void SubmitDataRecordAsync(string guid, string filterXml, string dataXml, object userState) {
            if ((this.SubmitDataRecordOperationCompleted == null)) {
                this.SubmitDataRecordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitDataRecordOperationCompleted);
            }
            this.InvokeAsync("SubmitDataRecord", new object[] {
                        guid,
                        filterXml,
                        dataXml}, this.SubmitDataRecordOperationCompleted, userState);
        }
        
        private void OnSubmitDataRecordOperationCompleted(object arg) {
            if ((this.SubmitDataRecordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitDataRecordCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#SubmitCalendar", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        public void SubmitCalendar(string guid, string calendarXml) {
            this.Invoke("SubmitCalendar", new object[] {
                        guid,
                        calendarXml});
        }
        
        public System.IAsyncResult BeginSubmitCalendar(string guid, string calendarXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SubmitCalendar", new object[] {
                        guid,
                        calendarXml}, callback, asyncState);
        }
        
        public void EndSubmitCalendar(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void SubmitCalendarAsync(string guid, string calendarXml) {
            this.SubmitCalendarAsync(guid, calendarXml, null);
        }
        
        public void SubmitCalendarAsync(string guid, string calendarXml, object userState) {
            if ((this.SubmitCalendarOperationCompleted == null)) {
                this.SubmitCalendarOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSubmitCalendarOperationCompleted);
            }
            this.InvokeAsync("SubmitCalendar", new object[] {
                        guid,
                        calendarXml}, this.SubmitCalendarOperationCompleted, userState);
        }
        
        private void OnSubmitCalendarOperationCompleted(object arg) {
            if ((this.SubmitCalendarCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SubmitCalendarCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetEmptyDataRecord", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetEmptyDataRecord(string guid, string module, string reportingPointPath, string view) {
            object[] results = this.Invoke("GetEmptyDataRecord", new object[] {
                        guid,
                        module,
                        reportingPointPath,
                        view});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetEmptyDataRecord(string guid, string module, string reportingPointPath, string view, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetEmptyDataRecord", new object[] {
                        guid,
                        module,
                        reportingPointPath,
                        view}, callback, asyncState);
        }
        
        public string EndGetEmptyDataRecord(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetEmptyDataRecordAsync(string guid, string module, string reportingPointPath, string view) {
            this.GetEmptyDataRecordAsync(guid, module, reportingPointPath, view, null);
        }
        
        public void GetEmptyDataRecordAsync(string guid, string module, string reportingPointPath, string view, object userState) {
            if ((this.GetEmptyDataRecordOperationCompleted == null)) {
                this.GetEmptyDataRecordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetEmptyDataRecordOperationCompleted);
            }
            this.InvokeAsync("GetEmptyDataRecord", new object[] {
                        guid,
                        module,
                        reportingPointPath,
                        view}, this.GetEmptyDataRecordOperationCompleted, userState);
        }
        
        private void OnGetEmptyDataRecordOperationCompleted(object arg) {
            if ((this.GetEmptyDataRecordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetEmptyDataRecordCompleted(this, new GetEmptyDataRecordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#About", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia" +
            ".General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.Gener" +
            "al.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string About() {
            object[] results = this.Invoke("About", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAbout(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("About", new object[0], callback, asyncState);
        }
        
        public string EndAbout(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void AboutAsync() {
            this.AboutAsync(null);
        }
        
        public void AboutAsync(object userState) {
            if ((this.AboutOperationCompleted == null)) {
                this.AboutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAboutOperationCompleted);
            }
            this.InvokeAsync("About", new object[0], this.AboutOperationCompleted, userState);
        }
        
        private void OnAboutOperationCompleted(object arg) {
            if ((this.AboutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AboutCompleted(this, new AboutCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#AvailableModules", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia" +
            ".General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.Gener" +
            "al.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string AvailableModules() {
            object[] results = this.Invoke("AvailableModules", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAvailableModules(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("AvailableModules", new object[0], callback, asyncState);
        }
        
        public string EndAvailableModules(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void AvailableModulesAsync() {
            this.AvailableModulesAsync(null);
        }
        
        public void AvailableModulesAsync(object userState) {
            if ((this.AvailableModulesOperationCompleted == null)) {
                this.AvailableModulesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAvailableModulesOperationCompleted);
            }
            this.InvokeAsync("AvailableModules", new object[0], this.AvailableModulesOperationCompleted, userState);
        }
        
        private void OnAvailableModulesOperationCompleted(object arg) {
            if ((this.AvailableModulesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AvailableModulesCompleted(this, new AvailableModulesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetAuditLog", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetAuditLog(string guid, string filterXml) {
            object[] results = this.Invoke("GetAuditLog", new object[] {
                        guid,
                        filterXml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetAuditLog(string guid, string filterXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetAuditLog", new object[] {
                        guid,
                        filterXml}, callback, asyncState);
        }
        
        public string EndGetAuditLog(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetAuditLogAsync(string guid, string filterXml) {
            this.GetAuditLogAsync(guid, filterXml, null);
        }
        
        public void GetAuditLogAsync(string guid, string filterXml, object userState) {
            if ((this.GetAuditLogOperationCompleted == null)) {
                this.GetAuditLogOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAuditLogOperationCompleted);
            }
            this.InvokeAsync("GetAuditLog", new object[] {
                        guid,
                        filterXml}, this.GetAuditLogOperationCompleted, userState);
        }
        
        private void OnGetAuditLogOperationCompleted(object arg) {
            if ((this.GetAuditLogCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAuditLogCompleted(this, new GetAuditLogCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetCalendar", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetCalendar(string guid, string filterXml) {
            object[] results = this.Invoke("GetCalendar", new object[] {
                        guid,
                        filterXml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetCalendar(string guid, string filterXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCalendar", new object[] {
                        guid,
                        filterXml}, callback, asyncState);
        }
        
        public string EndGetCalendar(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetCalendarAsync(string guid, string filterXml) {
            this.GetCalendarAsync(guid, filterXml, null);
        }
        
        public void GetCalendarAsync(string guid, string filterXml, object userState) {
            if ((this.GetCalendarOperationCompleted == null)) {
                this.GetCalendarOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCalendarOperationCompleted);
            }
            this.InvokeAsync("GetCalendar", new object[] {
                        guid,
                        filterXml}, this.GetCalendarOperationCompleted, userState);
        }
        
        private void OnGetCalendarOperationCompleted(object arg) {
            if ((this.GetCalendarCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCalendarCompleted(this, new GetCalendarCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetCauseLocations", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetCauseLocations(string guid, string reportingPointPath) {
            object[] results = this.Invoke("GetCauseLocations", new object[] {
                        guid,
                        reportingPointPath});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetCauseLocations(string guid, string reportingPointPath, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetCauseLocations", new object[] {
                        guid,
                        reportingPointPath}, callback, asyncState);
        }
        
        public string EndGetCauseLocations(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetCauseLocationsAsync(string guid, string reportingPointPath) {
            this.GetCauseLocationsAsync(guid, reportingPointPath, null);
        }
        
        public void GetCauseLocationsAsync(string guid, string reportingPointPath, object userState) {
            if ((this.GetCauseLocationsOperationCompleted == null)) {
                this.GetCauseLocationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCauseLocationsOperationCompleted);
            }
            this.InvokeAsync("GetCauseLocations", new object[] {
                        guid,
                        reportingPointPath}, this.GetCauseLocationsOperationCompleted, userState);
        }
        
        private void OnGetCauseLocationsOperationCompleted(object arg) {
            if ((this.GetCauseLocationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCauseLocationsCompleted(this, new GetCauseLocationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetData", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetData(string guid, string module, string view, string filterXml) {
            object[] results = this.Invoke("GetData", new object[] {
                        guid,
                        module,
                        view,
                        filterXml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetData(string guid, string module, string view, string filterXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetData", new object[] {
                        guid,
                        module,
                        view,
                        filterXml}, callback, asyncState);
        }
        
        public string EndGetData(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetDataAsync(string guid, string module, string view, string filterXml) {
            this.GetDataAsync(guid, module, view, filterXml, null);
        }
        
        public void GetDataAsync(string guid, string module, string view, string filterXml, object userState) {
            if ((this.GetDataOperationCompleted == null)) {
                this.GetDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDataOperationCompleted);
            }
            this.InvokeAsync("GetData", new object[] {
                        guid,
                        module,
                        view,
                        filterXml}, this.GetDataOperationCompleted, userState);
        }
        
        private void OnGetDataOperationCompleted(object arg) {
            if ((this.GetDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDataCompleted(this, new GetDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetData", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        [System.Web.Services.WebMethodAttribute(MessageName="GetData1")]
        public string GetData(string guid, string module, string view, string filterXml, string[] fieldNames) {
            object[] results = this.Invoke("GetData1", new object[] {
                        guid,
                        module,
                        view,
                        filterXml,
                        fieldNames});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetData1(string guid, string module, string view, string filterXml, string[] fieldNames, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetData1", new object[] {
                        guid,
                        module,
                        view,
                        filterXml,
                        fieldNames}, callback, asyncState);
        }
        
        public string EndGetData1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetData1Async(string guid, string module, string view, string filterXml, string[] fieldNames) {
            this.GetData1Async(guid, module, view, filterXml, fieldNames, null);
        }
        
        public void GetData1Async(string guid, string module, string view, string filterXml, string[] fieldNames, object userState) {
            if ((this.GetData1OperationCompleted == null)) {
                this.GetData1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetData1OperationCompleted);
            }
            this.InvokeAsync("GetData1", new object[] {
                        guid,
                        module,
                        view,
                        filterXml,
                        fieldNames}, this.GetData1OperationCompleted, userState);
        }
        
        private void OnGetData1OperationCompleted(object arg) {
            if ((this.GetData1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetData1Completed(this, new GetData1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetData", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        [System.Web.Services.WebMethodAttribute(MessageName="GetData2")]
        public string GetData(string guid) {
            object[] results = this.Invoke("GetData2", new object[] {
                        guid});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetData2(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetData2", new object[] {
                        guid}, callback, asyncState);
        }
        
        public string EndGetData2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetData2Async(string guid) {
            this.GetData2Async(guid, null);
        }
        
        public void GetData2Async(string guid, object userState) {
            if ((this.GetData2OperationCompleted == null)) {
                this.GetData2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetData2OperationCompleted);
            }
            this.InvokeAsync("GetData2", new object[] {
                        guid}, this.GetData2OperationCompleted, userState);
        }
        
        private void OnGetData2OperationCompleted(object arg) {
            if ((this.GetData2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetData2Completed(this, new GetData2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetDataRecord", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetDataRecord(string guid, string module, string view, string filterXml) {
            object[] results = this.Invoke("GetDataRecord", new object[] {
                        guid,
                        module,
                        view,
                        filterXml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetDataRecord(string guid, string module, string view, string filterXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDataRecord", new object[] {
                        guid,
                        module,
                        view,
                        filterXml}, callback, asyncState);
        }
        
        public string EndGetDataRecord(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetDataRecordAsync(string guid, string module, string view, string filterXml) {
            this.GetDataRecordAsync(guid, module, view, filterXml, null);
        }
        
        public void GetDataRecordAsync(string guid, string module, string view, string filterXml, object userState) {
            if ((this.GetDataRecordOperationCompleted == null)) {
                this.GetDataRecordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetDataRecordOperationCompleted);
            }
            this.InvokeAsync("GetDataRecord", new object[] {
                        guid,
                        module,
                        view,
                        filterXml}, this.GetDataRecordOperationCompleted, userState);
        }
        
        private void OnGetDataRecordOperationCompleted(object arg) {
            if ((this.GetDataRecordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetDataRecordCompleted(this, new GetDataRecordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetFieldDescriptors", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.Gen" +
            "eral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetFieldDescriptors(string guid) {
            object[] results = this.Invoke("GetFieldDescriptors", new object[] {
                        guid});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetFieldDescriptors(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFieldDescriptors", new object[] {
                        guid}, callback, asyncState);
        }
        
        public string EndGetFieldDescriptors(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetFieldDescriptorsAsync(string guid) {
            this.GetFieldDescriptorsAsync(guid, null);
        }
        
        public void GetFieldDescriptorsAsync(string guid, object userState) {
            if ((this.GetFieldDescriptorsOperationCompleted == null)) {
                this.GetFieldDescriptorsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFieldDescriptorsOperationCompleted);
            }
            this.InvokeAsync("GetFieldDescriptors", new object[] {
                        guid}, this.GetFieldDescriptorsOperationCompleted, userState);
        }
        
        private void OnGetFieldDescriptorsOperationCompleted(object arg) {
            if ((this.GetFieldDescriptorsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFieldDescriptorsCompleted(this, new GetFieldDescriptorsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.WebMethodAttribute(MessageName="GetFieldDescriptors1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetFieldDescriptors", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.Gen" +
            "eral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetFieldDescriptors(string guid, string path, string module, string view) {
            object[] results = this.Invoke("GetFieldDescriptors1", new object[] {
                        guid,
                        path,
                        module,
                        view});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetFieldDescriptors1(string guid, string path, string module, string view, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFieldDescriptors1", new object[] {
                        guid,
                        path,
                        module,
                        view}, callback, asyncState);
        }
        
        public string EndGetFieldDescriptors1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetFieldDescriptors1Async(string guid, string path, string module, string view) {
            this.GetFieldDescriptors1Async(guid, path, module, view, null);
        }
        
        public void GetFieldDescriptors1Async(string guid, string path, string module, string view, object userState) {
            if ((this.GetFieldDescriptors1OperationCompleted == null)) {
                this.GetFieldDescriptors1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFieldDescriptors1OperationCompleted);
            }
            this.InvokeAsync("GetFieldDescriptors1", new object[] {
                        guid,
                        path,
                        module,
                        view}, this.GetFieldDescriptors1OperationCompleted, userState);
        }
        
        private void OnGetFieldDescriptors1OperationCompleted(object arg) {
            if ((this.GetFieldDescriptors1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFieldDescriptors1Completed(this, new GetFieldDescriptors1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetFilter", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetFilter(string guid) {
            object[] results = this.Invoke("GetFilter", new object[] {
                        guid});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetFilter(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFilter", new object[] {
                        guid}, callback, asyncState);
        }
        
        public string EndGetFilter(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetFilterAsync(string guid) {
            this.GetFilterAsync(guid, null);
        }
        
        public void GetFilterAsync(string guid, object userState) {
            if ((this.GetFilterOperationCompleted == null)) {
                this.GetFilterOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFilterOperationCompleted);
            }
            this.InvokeAsync("GetFilter", new object[] {
                        guid}, this.GetFilterOperationCompleted, userState);
        }
        
        private void OnGetFilterOperationCompleted(object arg) {
            if ((this.GetFilterCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFilterCompleted(this, new GetFilterCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetFilterDescriptors", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetFilterDescriptors(string guid) {
            object[] results = this.Invoke("GetFilterDescriptors", new object[] {
                        guid});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetFilterDescriptors(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFilterDescriptors", new object[] {
                        guid}, callback, asyncState);
        }
        
        public string EndGetFilterDescriptors(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetFilterDescriptorsAsync(string guid) {
            this.GetFilterDescriptorsAsync(guid, null);
        }
        
        public void GetFilterDescriptorsAsync(string guid, object userState) {
            if ((this.GetFilterDescriptorsOperationCompleted == null)) {
                this.GetFilterDescriptorsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFilterDescriptorsOperationCompleted);
            }
            this.InvokeAsync("GetFilterDescriptors", new object[] {
                        guid}, this.GetFilterDescriptorsOperationCompleted, userState);
        }
        
        private void OnGetFilterDescriptorsOperationCompleted(object arg) {
            if ((this.GetFilterDescriptorsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFilterDescriptorsCompleted(this, new GetFilterDescriptorsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetFilterDescriptors", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        [System.Web.Services.WebMethodAttribute(MessageName="GetFilterDescriptors1")]
        public string GetFilterDescriptors(string guid, string path, string module, string view) {
            object[] results = this.Invoke("GetFilterDescriptors1", new object[] {
                        guid,
                        path,
                        module,
                        view});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetFilterDescriptors1(string guid, string path, string module, string view, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetFilterDescriptors1", new object[] {
                        guid,
                        path,
                        module,
                        view}, callback, asyncState);
        }
        
        public string EndGetFilterDescriptors1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetFilterDescriptors1Async(string guid, string path, string module, string view) {
            this.GetFilterDescriptors1Async(guid, path, module, view, null);
        }
        
        public void GetFilterDescriptors1Async(string guid, string path, string module, string view, object userState) {
            if ((this.GetFilterDescriptors1OperationCompleted == null)) {
                this.GetFilterDescriptors1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFilterDescriptors1OperationCompleted);
            }
            this.InvokeAsync("GetFilterDescriptors1", new object[] {
                        guid,
                        path,
                        module,
                        view}, this.GetFilterDescriptors1OperationCompleted, userState);
        }
        
        private void OnGetFilterDescriptors1OperationCompleted(object arg) {
            if ((this.GetFilterDescriptors1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFilterDescriptors1Completed(this, new GetFilterDescriptors1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetHierarchy", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetHierarchy(string guid) {
            object[] results = this.Invoke("GetHierarchy", new object[] {
                        guid});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetHierarchy(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetHierarchy", new object[] {
                        guid}, callback, asyncState);
        }
        
        public string EndGetHierarchy(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetHierarchyAsync(string guid) {
            this.GetHierarchyAsync(guid, null);
        }
        
        public void GetHierarchyAsync(string guid, object userState) {
            if ((this.GetHierarchyOperationCompleted == null)) {
                this.GetHierarchyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetHierarchyOperationCompleted);
            }
            this.InvokeAsync("GetHierarchy", new object[] {
                        guid}, this.GetHierarchyOperationCompleted, userState);
        }
        
        private void OnGetHierarchyOperationCompleted(object arg) {
            if ((this.GetHierarchyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetHierarchyCompleted(this, new GetHierarchyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetMatrix", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetMatrix(string guid, string path) {
            object[] results = this.Invoke("GetMatrix", new object[] {
                        guid,
                        path});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetMatrix(string guid, string path, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetMatrix", new object[] {
                        guid,
                        path}, callback, asyncState);
        }
        
        public string EndGetMatrix(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetMatrixAsync(string guid, string path) {
            this.GetMatrixAsync(guid, path, null);
        }
        
        public void GetMatrixAsync(string guid, string path, object userState) {
            if ((this.GetMatrixOperationCompleted == null)) {
                this.GetMatrixOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMatrixOperationCompleted);
            }
            this.InvokeAsync("GetMatrix", new object[] {
                        guid,
                        path}, this.GetMatrixOperationCompleted, userState);
        }
        
        private void OnGetMatrixOperationCompleted(object arg) {
            if ((this.GetMatrixCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMatrixCompleted(this, new GetMatrixCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetVariables", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetVariables(string guid, string variablesXml) {
            object[] results = this.Invoke("GetVariables", new object[] {
                        guid,
                        variablesXml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetVariables(string guid, string variablesXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetVariables", new object[] {
                        guid,
                        variablesXml}, callback, asyncState);
        }
        
        public string EndGetVariables(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetVariablesAsync(string guid, string variablesXml) {
            this.GetVariablesAsync(guid, variablesXml, null);
        }
        
        public void GetVariablesAsync(string guid, string variablesXml, object userState) {
            if ((this.GetVariablesOperationCompleted == null)) {
                this.GetVariablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVariablesOperationCompleted);
            }
            this.InvokeAsync("GetVariables", new object[] {
                        guid,
                        variablesXml}, this.GetVariablesOperationCompleted, userState);
        }
        
        private void OnGetVariablesOperationCompleted(object arg) {
            if ((this.GetVariablesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVariablesCompleted(this, new GetVariablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#GetViews", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string GetViews(string guid, string path) {
            object[] results = this.Invoke("GetViews", new object[] {
                        guid,
                        path});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginGetViews(string guid, string path, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetViews", new object[] {
                        guid,
                        path}, callback, asyncState);
        }
        
        public string EndGetViews(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void GetViewsAsync(string guid, string path) {
            this.GetViewsAsync(guid, path, null);
        }
        
        public void GetViewsAsync(string guid, string path, object userState) {
            if ((this.GetViewsOperationCompleted == null)) {
                this.GetViewsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetViewsOperationCompleted);
            }
            this.InvokeAsync("GetViews", new object[] {
                        guid,
                        path}, this.GetViewsOperationCompleted, userState);
        }
        
        private void OnGetViewsOperationCompleted(object arg) {
            if ((this.GetViewsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetViewsCompleted(this, new GetViewsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#Login", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Login() {
            object[] results = this.Invoke("Login", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginLogin(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Login", new object[0], callback, asyncState);
        }
        
        public string EndLogin(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void LoginAsync() {
            this.LoginAsync(null);
        }
        
        public void LoginAsync(object userState) {
            if ((this.LoginOperationCompleted == null)) {
                this.LoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoginOperationCompleted);
            }
            this.InvokeAsync("Login", new object[0], this.LoginOperationCompleted, userState);
        }
        
        private void OnLoginOperationCompleted(object arg) {
            if ((this.LoginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoginCompleted(this, new LoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.WebMethodAttribute(MessageName="Login1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#Login", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Login(string username, string password) {
            object[] results = this.Invoke("Login1", new object[] {
                        username,
                        password});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginLogin1(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Login1", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        public string EndLogin1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void Login1Async(string username, string password) {
            this.Login1Async(username, password, null);
        }
        
        public void Login1Async(string username, string password, object userState) {
            if ((this.Login1OperationCompleted == null)) {
                this.Login1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogin1OperationCompleted);
            }
            this.InvokeAsync("Login1", new object[] {
                        username,
                        password}, this.Login1OperationCompleted, userState);
        }
        
        private void OnLogin1OperationCompleted(object arg) {
            if ((this.Login1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Login1Completed(this, new Login1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#Logout", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        public void Logout(string guid) {
            this.Invoke("Logout", new object[] {
                        guid});
        }
        
        public System.IAsyncResult BeginLogout(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Logout", new object[] {
                        guid}, callback, asyncState);
        }
        
        public void EndLogout(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void LogoutAsync(string guid) {
            this.LogoutAsync(guid, null);
        }
        
        public void LogoutAsync(string guid, object userState) {
            if ((this.LogoutOperationCompleted == null)) {
                this.LogoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogoutOperationCompleted);
            }
            this.InvokeAsync("Logout", new object[] {
                        guid}, this.LogoutOperationCompleted, userState);
        }
        
        private void OnLogoutOperationCompleted(object arg) {
            if ((this.LogoutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LogoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#CheckPassword", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public bool CheckPassword(string guid, string password) {
            object[] results = this.Invoke("CheckPassword", new object[] {
                        guid,
                        password});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckPassword(string guid, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckPassword", new object[] {
                        guid,
                        password}, callback, asyncState);
        }
        
        public bool EndCheckPassword(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void CheckPasswordAsync(string guid, string password) {
            this.CheckPasswordAsync(guid, password, null);
        }
        
        public void CheckPasswordAsync(string guid, string password, object userState) {
            if ((this.CheckPasswordOperationCompleted == null)) {
                this.CheckPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckPasswordOperationCompleted);
            }
            this.InvokeAsync("CheckPassword", new object[] {
                        guid,
                        password}, this.CheckPasswordOperationCompleted, userState);
        }
        
        private void OnCheckPasswordOperationCompleted(object arg) {
            if ((this.CheckPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckPasswordCompleted(this, new CheckPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#RenewLease", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        public void RenewLease(string guid) {
            this.Invoke("RenewLease", new object[] {
                        guid});
        }
        
        public System.IAsyncResult BeginRenewLease(string guid, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RenewLease", new object[] {
                        guid}, callback, asyncState);
        }
        
        public void EndRenewLease(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void RenewLeaseAsync(string guid) {
            this.RenewLeaseAsync(guid, null);
        }
        
        public void RenewLeaseAsync(string guid, object userState) {
            if ((this.RenewLeaseOperationCompleted == null)) {
                this.RenewLeaseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRenewLeaseOperationCompleted);
            }
            this.InvokeAsync("RenewLease", new object[] {
                        guid}, this.RenewLeaseOperationCompleted, userState);
        }
        
        private void OnRenewLeaseOperationCompleted(object arg) {
            if ((this.RenewLeaseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RenewLeaseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#UpdateVariables", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateVariables(string guid, string variablesXml) {
            object[] results = this.Invoke("UpdateVariables", new object[] {
                        guid,
                        variablesXml});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateVariables(string guid, string variablesXml, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateVariables", new object[] {
                        guid,
                        variablesXml}, callback, asyncState);
        }
        
        public string EndUpdateVariables(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void UpdateVariablesAsync(string guid, string variablesXml) {
            this.UpdateVariablesAsync(guid, variablesXml, null);
        }
        
        public void UpdateVariablesAsync(string guid, string variablesXml, object userState) {
            if ((this.UpdateVariablesOperationCompleted == null)) {
                this.UpdateVariablesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateVariablesOperationCompleted);
            }
            this.InvokeAsync("UpdateVariables", new object[] {
                        guid,
                        variablesXml}, this.UpdateVariablesOperationCompleted, userState);
        }
        
        private void OnUpdateVariablesOperationCompleted(object arg) {
            if ((this.UpdateVariablesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateVariablesCompleted(this, new UpdateVariablesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.WebMethodAttribute(MessageName="UpdateVariables1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#UpdateVariables", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string UpdateVariables(string guid, string variablesXml, bool force) {
            object[] results = this.Invoke("UpdateVariables1", new object[] {
                        guid,
                        variablesXml,
                        force});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginUpdateVariables1(string guid, string variablesXml, bool force, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("UpdateVariables1", new object[] {
                        guid,
                        variablesXml,
                        force}, callback, asyncState);
        }
        
        public string EndUpdateVariables1(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void UpdateVariables1Async(string guid, string variablesXml, bool force) {
            this.UpdateVariables1Async(guid, variablesXml, force, null);
        }
        
        public void UpdateVariables1Async(string guid, string variablesXml, bool force, object userState) {
            if ((this.UpdateVariables1OperationCompleted == null)) {
                this.UpdateVariables1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateVariables1OperationCompleted);
            }
            this.InvokeAsync("UpdateVariables1", new object[] {
                        guid,
                        variablesXml,
                        force}, this.UpdateVariables1OperationCompleted, userState);
        }
        
        private void OnUpdateVariables1OperationCompleted(object arg) {
            if ((this.UpdateVariables1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateVariables1Completed(this, new UpdateVariables1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren." +
            "Vellelia.General.Server#Authenticate", RequestNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren" +
            ".Vellelia.General.Server", ResponseNamespace="http://schemas.microsoft.com/clr/nsassem/Torleren.Vellelia.General.Server.WebService/Torleren.Vellelia.G" +
            "eneral.Server")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public string Authenticate(string username, string password) {
            object[] results = this.Invoke("Authenticate", new object[] {
                        username,
                        password});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginAuthenticate(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Authenticate", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        public string EndAuthenticate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void AuthenticateAsync(string username, string password) {
            this.AuthenticateAsync(username, password, null);
        }
        
        public void AuthenticateAsync(string username, string password, object userState) {
            if ((this.AuthenticateOperationCompleted == null)) {
                this.AuthenticateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAuthenticateOperationCompleted);
            }
            this.InvokeAsync("Authenticate", new object[] {
                        username,
                        password}, this.AuthenticateOperationCompleted, userState);
        }
        
        private void OnAuthenticateOperationCompleted(object arg) {
            if ((this.AuthenticateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AuthenticateCompleted(this, new AuthenticateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}

#pragma warning restore 1591
