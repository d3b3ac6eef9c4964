namespace Torleren.Vellelia.Controls.General
{
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Windows.Forms;

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void Login1CompletedEventHandler(object sender, Login1CompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CoreCheckPasswordCompletedEventHandler(object sender, CoreCheckPasswordCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetHierarchyCompletedEventHandler(object sender, GetHierarchyCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFilterCompletedEventHandler(object sender, GetFilterCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetDataCompletedEventHandler(object sender, GetDataCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetData1CompletedEventHandler(object sender, GetData1CompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetData2CompletedEventHandler(object sender, GetData2CompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetDataRecordCompletedEventHandler(object sender, GetDataRecordCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetEmptyDataRecordCompletedEventHandler(object sender, GetEmptyDataRecordCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetMatrixCompletedEventHandler(object sender, GetMatrixCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFieldDescriptorsCompletedEventHandler(object sender, GetFieldDescriptorsCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFieldDescriptors1CompletedEventHandler(object sender, GetFieldDescriptors1CompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFilterDescriptorsCompletedEventHandler(object sender, GetFilterDescriptorsCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFilterDescriptors1CompletedEventHandler(object sender, GetFilterDescriptors1CompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetAuditLogCompletedEventHandler(object sender, GetAuditLogCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitDataRecordCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitNewDataRecordCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCauseLocationsCompletedEventHandler(object sender, GetCauseLocationsCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void AvailableModulesCompletedEventHandler(object sender, AvailableModulesCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void AboutCompletedEventHandler(object sender, AboutCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetVariablesCompletedEventHandler(object sender, GetVariablesCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void UpdateVariablesCompletedEventHandler(object sender, UpdateVariablesCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void UpdateVariables1CompletedEventHandler(object sender, UpdateVariables1CompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCalendarCompletedEventHandler(object sender, GetCalendarCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitCalendarCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CheckPasswordCompletedEventHandler(object sender, CheckPasswordCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void RenewLeaseCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void LogoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CoreLogoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetViewsCompletedEventHandler(object sender, GetViewsCompletedEventArgs e);
}
namespace Torleren.Vellelia.Controls.Metrics
{
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using Torleren.Vellelia.Controls.General;

    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void AboutCompletedEventHandler(object sender, AboutCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CoreCheckPasswordCompletedEventHandler(object sender, CoreCheckPasswordCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void CoreLogoutCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetDataCompletedEventHandler(object sender, GetDataCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetKPIComponentsCompletedEventHandler(object sender, GetKPIComponentsCompletedEventArgs e);
    [GeneratedCode("System.Web.Services", "4.0.30319.1")]
    public delegate void GetKPISettingsCompletedEventHandler(object sender, GetKPISettingsCompletedEventArgs e);
}
