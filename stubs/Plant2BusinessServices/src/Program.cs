// Stand-in for the programs that the workflow activities (035, 037) call, other programs of the
// product and a mail server, started as one program on a data file (see ServiceData.cs):
// the Vellelia server's security, runtime data and data web services (WCF), its Vellelia, master
// data and legacy General SOAP web services, and an SMTP server.
using System;
using System.Net;
using System.ServiceModel;
using System.Threading;
using Torleren.Vellelia.WebServiceClients.DataV200806;
using Torleren.Vellelia.WebServiceClients.RuntimeData;
using Torleren.Vellelia.WebServiceClients.Security;

namespace Plant2BusinessServices
{
	public static class Program
	{
		/// <summary>
		/// Plant2BusinessServices.exe DATAFILE HOST HTTPPORT SMTPPORT, for example
		/// "services.xml 127.0.0.1 8733 25": serves the web services under http://HOST:HTTPPORT/ and
		/// SMTP on HOST:SMTPPORT until Enter is pressed (or for ever when there is no console input).
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length != 4)
			{
				Console.Error.WriteLine("usage: Plant2BusinessServices DATAFILE HOST HTTPPORT SMTPPORT");
				return 2;
			}

			ServiceData data = new ServiceData(args[0]);
			string address = "http://" + args[1] + ":" + int.Parse(args[2]) + "/";
			ServiceHost[] hosts =
			{
				host(new SecurityService(data), typeof(ISecurity), address + "Vellelia/WebServices/Security.svc"),
				host(new RuntimeDataService(data), typeof(IRuntimeData), address + "Vellelia/WebServices/RuntimeData.svc"),
				host(new DataService(data), typeof(IDataV200806), address + "Vellelia/WebServices/DataV200806.svc")
			};
			using (new SoapServer(data, address))
			using (new SmtpServer(data, IPAddress.Parse(args[1]), int.Parse(args[3])))
			{
				Console.WriteLine("Serving {0} on {1} and smtp://{2}:{3} (Enter stops)", args[0], address, args[1], args[3]);
				if (Console.ReadLine() == null)
					Thread.Sleep(Timeout.Infinite);
			}
			foreach (ServiceHost h in hosts)
				h.Close();
			// Returning from Main now and then leaves Mono waiting for ever at shutdown; Exit does not wait.
			Environment.Exit(0);
			return 0;
		}

		static ServiceHost host(object service, Type contract, string address)
		{
			ServiceHost host = new ServiceHost(service, new Uri(address));
			host.AddServiceEndpoint(contract, new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
			host.Open();
			return host;
		}
	}
}
