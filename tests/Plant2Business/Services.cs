using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using Xunit;

namespace Plant2Business.Tests
{
    /// <summary>
    /// The stand-in program of the services the activities call (Plant2BusinessServices.exe), run in a process of its
    /// own with a data file of its own: the web services on 127.0.0.1:18731, where App.config points the activities, and
    /// SMTP on a free port. The data holds the user operator (password secret) and what the test adds.
    /// </summary>
    public sealed class Services : IDisposable
    {
        readonly Process process;
        public readonly string DataFile = Path.Combine(Path.GetTempPath(), "p2b-services-" + Guid.NewGuid().ToString("N") + ".xml");
        public readonly int SmtpPort;

        public Services(string data = "")
        {
            File.WriteAllText(DataFile, "<services><user name=\"operator\" password=\"secret\" />" + data + "</services>");
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            SmtpPort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plant2BusinessServices.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + program + "\" \"" + DataFile + "\" 127.0.0.1 18731 " + SmtpPort)
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            string line = process.StandardOutput.ReadLine();
            Assert.True(line != null && line.StartsWith("Serving"), "The services did not start: " + line);
        }

        /// <summary>The data file as the program has written it.</summary>
        public XmlElement Data
        {
            get { var document = new XmlDocument(); document.Load(DataFile); return document.DocumentElement; }
        }

        /// <summary>The values (attributes) or texts (elements) of the data's nodes that xpath selects.</summary>
        public string[] Values(string xpath)
        {
            return Data.SelectNodes(xpath).Cast<XmlNode>().Select(n => n is XmlAttribute ? n.Value : n.InnerText).ToArray();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
            process.Dispose();
            File.Delete(DataFile);
        }
    }
}
