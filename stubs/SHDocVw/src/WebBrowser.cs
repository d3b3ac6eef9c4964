// Stand-in for the Internet Explorer COM interop assembly (Interop.SHDocVw, made by tlbimp from
// shdocvw.dll), which is not served by a package registry. It declares only what the controls
// use: the two browser interfaces with their COM GUIDs and the LocationURL property, reached
// through IDispatch by its DISPID so that the partial declaration stays correct.
using System.Runtime.InteropServices;

namespace SHDocVw
{
	[ComImport, Guid("0002DF05-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWebBrowserApp
	{
		[DispId(211)]
		string LocationURL { get; }
	}

	[ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWebBrowser2
	{
		[DispId(211)]
		string LocationURL { get; }
	}
}
