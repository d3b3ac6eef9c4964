using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace Torleren.Vellelia.MasterData.Activities
{
    /// <summary>
    /// The address of a web service of a Vellelia server: the appSettings value named
    /// "Torleren.Vellelia.MasterData.&lt;service&gt;", a format whose {0} is the server name, or the
    /// service's default path on port 80. The settings are read before the first SOAP client is made:
    /// on Mono, System.Web.Services switches the process to web configuration, which has no appSettings.
    /// </summary>
    internal static class WebServiceAddress
    {
        private static readonly NameValueCollection settings = new NameValueCollection(ConfigurationManager.AppSettings);

        public static string Of(string service, string server)
        {
            string format = settings["Torleren.Vellelia.MasterData." + service]
                ?? "http://{0}/Vellelia/" + service + ".asmx";
            return string.Format(CultureInfo.InvariantCulture, format, server);
        }
    }

    /// <summary>The Vellelia web service: the configuration of a site in B2MML.</summary>
    [WebServiceBinding(Name = "VelleliaWebServiceSoap", Namespace = VelleliaWebService.Namespace)]
    [DesignerCategory("code")]
    public class VelleliaWebService : SoapHttpClientProtocol
    {
        public const string Namespace = "http://www.torleren.com/Vellelia/WebServices/";

        public VelleliaWebService(string server)
            : this(WebServiceAddress.Of("VelleliaWebService", server), true)
        {
        }

        private VelleliaWebService(string url, bool resolved)
        {
            Url = url;
        }

        [SoapDocumentMethod(Namespace + "GetB2MMLConfiguration", RequestNamespace = Namespace, ResponseNamespace = Namespace)]
        public XmlNode GetB2MMLConfiguration(string siteName)
        {
            return (XmlNode)Invoke("GetB2MMLConfiguration", new object[] { siteName })[0];
        }
    }

    /// <summary>The counts of the conflicts that the master data service had not recorded before.</summary>
    [Serializable]
    public class ConflictCounts
    {
        public int ClassRelatedAdd { get; set; }
        public int ClassRelatedRename { get; set; }
        public int ClassRelatedUpdate { get; set; }
        public int ClassRelatedDelete { get; set; }
        public int InstanceRelatedAdd { get; set; }
        public int InstanceRelatedRename { get; set; }
        public int InstanceRelatedUpdate { get; set; }
        public int InstanceRelatedDelete { get; set; }
    }

    /// <summary>The master data web service: records configuration conflicts of a scenario.</summary>
    [WebServiceBinding(Name = "MasterDataWebServiceSoap", Namespace = VelleliaWebService.Namespace)]
    [DesignerCategory("code")]
    public class MasterDataWebService : SoapHttpClientProtocol
    {
        public MasterDataWebService(string server)
            : this(WebServiceAddress.Of("MasterDataWebService", server), true)
        {
        }

        private MasterDataWebService(string url, bool resolved)
        {
            Url = url;
        }

        [SoapDocumentMethod(VelleliaWebService.Namespace + "RecordConflicts", RequestNamespace = VelleliaWebService.Namespace, ResponseNamespace = VelleliaWebService.Namespace)]
        public ConflictCounts RecordConflicts(XmlNode conflicts)
        {
            return (ConflictCounts)Invoke("RecordConflicts", new object[] { conflicts })[0];
        }
    }
}
