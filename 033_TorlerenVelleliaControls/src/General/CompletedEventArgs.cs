using System;
using System.ComponentModel;

namespace Torleren.Vellelia.Controls.General
{
    // The completed-event arguments of the General and Metrics SOAP clients, in the generated pattern of
    // CoreCheckPasswordCompletedEventArgs: Result gives the operation's return value, of type T.
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public abstract class CompletedEventArgs<T> : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        internal CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public T Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((T)(this.results[0]));
            }
        }
    }

    public class LoginCompletedEventArgs : CompletedEventArgs<string>
    {
        internal LoginCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class Login1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal Login1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class AuthenticateCompletedEventArgs : CompletedEventArgs<string>
    {
        internal AuthenticateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetHierarchyCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetHierarchyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetFilterCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFilterCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetDataCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetData1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetData1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetData2CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetData2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetDataRecordCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetDataRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetEmptyDataRecordCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetEmptyDataRecordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetMatrixCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetMatrixCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetFieldDescriptorsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFieldDescriptorsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetFieldDescriptors1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFieldDescriptors1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetFilterDescriptorsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFilterDescriptorsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetFilterDescriptors1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetFilterDescriptors1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetAuditLogCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetAuditLogCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetCauseLocationsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetCauseLocationsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class AvailableModulesCompletedEventArgs : CompletedEventArgs<string>
    {
        internal AvailableModulesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class AboutCompletedEventArgs : CompletedEventArgs<string>
    {
        internal AboutCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetVariablesCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetVariablesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class UpdateVariablesCompletedEventArgs : CompletedEventArgs<string>
    {
        internal UpdateVariablesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class UpdateVariables1CompletedEventArgs : CompletedEventArgs<string>
    {
        internal UpdateVariables1CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetCalendarCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetCalendarCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class CheckPasswordCompletedEventArgs : CompletedEventArgs<bool>
    {
        internal CheckPasswordCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetViewsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetViewsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetKPIComponentsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetKPIComponentsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }

    public class GetKPISettingsCompletedEventArgs : CompletedEventArgs<string>
    {
        internal GetKPISettingsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(results, exception, cancelled, userState) { }
    }
}
