using System;
using System.Configuration;
using System.Globalization;
using System.ServiceModel;
using Torleren.Vellelia.WebServiceClients.DataV200806;
using Torleren.Vellelia.WebServiceClients.RuntimeData;
using Torleren.Vellelia.WebServiceClients.Security;

namespace Torleren.Vellelia.WebServiceClients
{
    /// <summary>
    /// Creates the clients of the Vellelia web services on a server. The address of each service is the
    /// appSettings value named after the client (for example "Torleren.Vellelia.WebServiceClients.RuntimeData"),
    /// a format whose {0} is the server name; without it the service's default path on port 80 is used.
    /// </summary>
    public static class WebServiceClientFactory
    {
        public static DataV200806Client GetDataClient(string server)
        {
            return new DataV200806Client(new BasicHttpBinding(), address(server, "DataV200806"));
        }

        public static RuntimeDataClient GetRuntimeDataClient(string server)
        {
            return new RuntimeDataClient(new BasicHttpBinding(), address(server, "RuntimeData"));
        }

        public static SecurityClient GetSecurityClient(string server)
        {
            return new SecurityClient(new BasicHttpBinding(), address(server, "Security"));
        }

        private static EndpointAddress address(string server, string service)
        {
            string format = ConfigurationManager.AppSettings["Torleren.Vellelia.WebServiceClients." + service]
                ?? "http://{0}/Vellelia/WebServices/" + service + ".svc";
            return new EndpointAddress(string.Format(CultureInfo.InvariantCulture, format, server));
        }
    }

    /// <summary>Who calls a service: a user name and password, or an open session.</summary>
    [Serializable]
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Session { get; set; }
    }
}
