using System.ComponentModel;

namespace Torleren.Vellelia.Plant2Business.Activities.GeneralLegacyWebService
{
    // The completed-event arguments of the legacy web service, in the generated pattern: Result gives the
    // operation's return value, of type T.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public abstract class CompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        private object[] results;

        internal CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <remarks/>
        public T Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((T)(this.results[0]));
            }
        }
    }

    public partial class AboutCompletedEventArgs : CompletedEventArgs<string>
    {
        internal AboutCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    public partial class AvailableModulesCompletedEventArgs : CompletedEventArgs<string>
    {
        internal AvailableModulesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    public partial class GetAuditLogCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetAuditLogCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCalendarCompletedEventHandler(object sender, GetCalendarCompletedEventArgs e);

    public partial class GetCalendarCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetCalendarCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetCauseLocationsCompletedEventHandler(object sender, GetCauseLocationsCompletedEventArgs e);

    public partial class GetCauseLocationsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetCauseLocationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetDataCompletedEventHandler(object sender, GetDataCompletedEventArgs e);

    public partial class GetDataCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetData1CompletedEventHandler(object sender, GetData1CompletedEventArgs e);

    public partial class GetData1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetData1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetData2CompletedEventHandler(object sender, GetData2CompletedEventArgs e);

    public partial class GetData2CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetData2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetDataRecordCompletedEventHandler(object sender, GetDataRecordCompletedEventArgs e);

    public partial class GetDataRecordCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetDataRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFieldDescriptorsCompletedEventHandler(object sender, GetFieldDescriptorsCompletedEventArgs e);

    public partial class GetFieldDescriptorsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFieldDescriptorsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFieldDescriptors1CompletedEventHandler(object sender, GetFieldDescriptors1CompletedEventArgs e);

    public partial class GetFieldDescriptors1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFieldDescriptors1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFilterCompletedEventHandler(object sender, GetFilterCompletedEventArgs e);

    public partial class GetFilterCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFilterCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFilterDescriptorsCompletedEventHandler(object sender, GetFilterDescriptorsCompletedEventArgs e);

    public partial class GetFilterDescriptorsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFilterDescriptorsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetFilterDescriptors1CompletedEventHandler(object sender, GetFilterDescriptors1CompletedEventArgs e);

    public partial class GetFilterDescriptors1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFilterDescriptors1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetHierarchyCompletedEventHandler(object sender, GetHierarchyCompletedEventArgs e);

    public partial class GetHierarchyCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetHierarchyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetHierarchy1CompletedEventHandler(object sender, GetHierarchy1CompletedEventArgs e);

    public partial class GetHierarchy1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetHierarchy1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetMatrixCompletedEventHandler(object sender, GetMatrixCompletedEventArgs e);

    public partial class GetMatrixCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetMatrixCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetEmptyDataRecordCompletedEventHandler(object sender, GetEmptyDataRecordCompletedEventArgs e);

    public partial class GetEmptyDataRecordCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetEmptyDataRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetVariablesCompletedEventHandler(object sender, GetVariablesCompletedEventArgs e);

    public partial class GetVariablesCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetVariablesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void GetViewsCompletedEventHandler(object sender, GetViewsCompletedEventArgs e);

    public partial class GetViewsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetViewsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);

    public partial class LoginCompletedEventArgs : CompletedEventArgs<string>
    {
        internal LoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void Login1CompletedEventHandler(object sender, Login1CompletedEventArgs e);

    public partial class Login1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal Login1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void LogoutCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    public partial class CheckPasswordCompletedEventArgs : CompletedEventArgs<bool>
    {
        internal CheckPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void RenewLeaseCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitCalendarCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitDataRecordCompletedEventHandler(object sender, SubmitDataRecordCompletedEventArgs e);

    public partial class SubmitDataRecordCompletedEventArgs : CompletedEventArgs<string>
    {
        internal SubmitDataRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void SubmitNewDataRecordCompletedEventHandler(object sender, SubmitNewDataRecordCompletedEventArgs e);

    public partial class SubmitNewDataRecordCompletedEventArgs : CompletedEventArgs<string>
    {
        internal SubmitNewDataRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void UpdateVariablesCompletedEventHandler(object sender, UpdateVariablesCompletedEventArgs e);

    public partial class UpdateVariablesCompletedEventArgs : CompletedEventArgs<string>
    {
        internal UpdateVariablesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void UpdateVariables1CompletedEventHandler(object sender, UpdateVariables1CompletedEventArgs e);

    public partial class UpdateVariables1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal UpdateVariables1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }

    public partial class AuthenticateCompletedEventArgs : CompletedEventArgs<string>
    {
        internal AuthenticateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(results, exception, cancelled, userState) { }
    }
}
