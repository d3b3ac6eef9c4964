// Stand-in for the administrators' mail server (an SMTP server, outside the product): accepts
// every mail and stores its data, as the client sent it, in the data file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Plant2BusinessServices
{
	public sealed class SmtpServer : IDisposable
	{
		readonly ServiceData data;
		readonly TcpListener listener;

		public SmtpServer(ServiceData data, IPAddress address, int port)
		{
			this.data = data;
			this.listener = new TcpListener(address, port);
			this.listener.Start();
			Thread thread = new Thread(serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Dispose()
		{
			this.listener.Stop();
		}

		void serve()
		{
			while (true)
			{
				TcpClient client;
				try { client = this.listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(delegate { talk(client); });
			}
		}

		void talk(TcpClient client)
		{
			using (client)
			using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
			using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
			{
				writer.WriteLine("220 localhost");
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					string verb = line.Split(' ')[0].ToUpperInvariant();
					// Every verb other than DATA and QUIT gets 250 here, unknown verbs included,
					// and DATA is taken even before any MAIL or RCPT. An SMTP server answers 500
					// to an unknown command and 503 to DATA out of sequence.
					if (verb == "DATA")
					{
						writer.WriteLine("354 end with .");
						StringBuilder mail = new StringBuilder();
						while ((line = reader.ReadLine()) != null && line != ".")
							mail.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
						this.data.Change(d => ServiceData.Add(d, "mail").InnerText = mail.ToString());
						writer.WriteLine("250 queued");
					}
					else if (verb == "QUIT")
					{
						writer.WriteLine("221 bye");
						break;
					}
					else
						writer.WriteLine("250 ok");
				}
			}
		}
	}
}
