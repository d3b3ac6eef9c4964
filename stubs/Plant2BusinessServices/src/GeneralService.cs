// Stand-in for the legacy General web service of a Vellelia server (another program of the
// product; SOAP RPC, served by SoapServer): Login opens a session for a user of the data file whose
// password matches, SubmitCalendar stores the calendar XML of an open session, Logout releases it.
using System;
using System.Xml;

namespace Plant2BusinessServices
{
	public sealed partial class SoapServer
	{
		string general(XmlElement call)
		{
			XmlNodeList args = call.ChildNodes;
			string result = null;
			if (call.LocalName == "Login" || call.LocalName == "Login1")
			{
				string session = this.data.Change(d => ServiceData.OpenSession(d, args[0].InnerText, args[1].InnerText));
				result = "<authentication xmlns=\"http://vellelia.torleren.com\"><session>" + session + "</session></authentication>";
			}
			else if (call.LocalName == "SubmitCalendar")
				this.data.Change(d => ServiceData.Add(d, "calendar", "user", ServiceData.CheckCredentials(d, null, null, args[0].InnerText)).InnerText = args[1].InnerText);
			else if (call.LocalName == "Logout")
			{
				if (this.data.Change(d => ServiceData.ReleaseSession(d, args[0].InnerText)) == null)
					throw new InvalidOperationException("Session " + args[0].InnerText + " is not open");
			}
			else
				throw new InvalidOperationException("Unknown operation " + call.LocalName);
			return "<tns:" + call.LocalName + "Response xmlns:tns=\"" + call.NamespaceURI + "\">" +
				(result == null ? "" : "<return xsi:type=\"xsd:string\">" + escape(result) + "</return>") +
				"</tns:" + call.LocalName + "Response>";
		}
	}
}
