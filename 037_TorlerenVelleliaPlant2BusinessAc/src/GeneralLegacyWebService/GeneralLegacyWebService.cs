using System.Web.Services;

namespace Torleren.Vellelia.Plant2Business.Activities.GeneralLegacyWebService
{
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
	public delegate void AboutCompletedEventHandler(object sender, AboutCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
	public delegate void CheckPasswordCompletedEventHandler(object sender, CheckPasswordCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
	public delegate void AvailableModulesCompletedEventHandler(object sender, AvailableModulesCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
	public delegate void GetAuditLogCompletedEventHandler(object sender, GetAuditLogCompletedEventArgs e);

	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
	public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);
}
