using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using MetricsService;
using Torleren.Vellelia.Controls;

// WinForms on Mono takes one form at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Torleren.Vellelia.Controls.Tests
{
	/// <summary>
	/// A dashboard form for one test: the Metrics stand-in serving a data file on a free loopback
	/// port, and a form that the controls are put on, set to log in there.
	/// </summary>
	public sealed class Dashboard : IDisposable
	{
		public const string Data = @"<metrics>
  <user name='operator' password='secret' />
  <kpi path='Plant.Line1.Metrics.OEE' title='Line 1 OEE' units='%' format='##0.0EU' minimum='0' maximum='100' step='20' minorStep='5'
       components='Plant.Line1.Metrics.Availability,Plant.Line1.Metrics.Quality'>
    <threshold name='Poor' color='16711680'>0</threshold>
    <threshold name='Fair' color='16776960'>60</threshold>
    <threshold name='Good' color='65280'>85</threshold>
    <reading time='2026-12-13T06:10:00' value='60' target='85' budget='80' />
    <reading time='2026-12-13T06:40:00' value='64' target='85' budget='80' />
    <reading time='2026-12-13T07:20:00' value='70' target='85' budget='80' />
    <reading time='2026-12-13T08:05:00' value='75' target='85' budget='80' />
    <reading time='2026-12-13T09:30:00' value='78' target='85' budget='80' />
    <reading time='2026-12-13T10:15:00' value='81' target='85' budget='80' />
  </kpi>
  <kpi path='Plant.Line1.Metrics.Availability' title='Availability' units='%' format='##0.0EU' minimum='0' maximum='100' step='20' minorStep='5'>
    <reading time='2026-12-13T09:30:00' value='95' target='90' />
    <reading time='2026-12-13T10:15:00' value='90' target='90' />
  </kpi>
  <kpi path='Plant.Line1.Metrics.Quality' title='Quality' units='%' format='##0.0EU' minimum='0' maximum='100' step='20' minorStep='5'>
    <reading time='2026-12-13T09:30:00' value='97' target='99' />
    <reading time='2026-12-13T10:15:00' value='98' target='99' />
  </kpi>
  <kpi path='Plant.Line1.Metrics.Scrap' title='Scrap' units='%' format='##0.0EU' minimum='0' maximum='10' step='2' minorStep='1'>
    <reading time='2026-12-13T09:30:00' value='2' target='1' />
    <reading time='2026-12-13T10:15:00' value='2' target='1' />
  </kpi>
</metrics>";

		public readonly string DataFile = Path.GetTempFileName();
		public readonly MetricsServer Server;
		public readonly string ServerName;
		public readonly Form Form = new Form();

		public Dashboard(string data = Data)
		{
			File.WriteAllText(DataFile, data);
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			ServerName = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Server = new MetricsServer(DataFile);
			Server.Start(ServerName);
			Form.Size = new System.Drawing.Size(900, 500);
		}

		/// <summary>Puts the control on the form, set to show the KPI per hour, and shows the form.</summary>
		public T Show<T>(T control, string kpi = "Plant.Line1.Metrics.OEE") where T : InstrumentData
		{
			control.ServerName = ServerName;
			control.UserName = "operator";
			control.Password = "secret";
			control.LocationPath = kpi;
			control.KPIPeriod = "Hour";
			control.ShowTrendDirection = true;
			Form.Controls.Add(control);
			if (!Form.Visible)
				Form.Show();
			Pump(() => control.LastUpdate > DateTime.MinValue && control.Created);
			return control;
		}

		/// <summary>Runs the form's messages until the condition holds; false after 20 s.</summary>
		public bool Pump(Func<bool> condition, int milliseconds = 20000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.ElapsedMilliseconds > milliseconds)
					return false;
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			Application.DoEvents();
			return true;
		}

		/// <summary>The control as drawn on screen.</summary>
		public static Bitmap Render(Control control)
		{
			Bitmap bitmap = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
			return bitmap;
		}

		/// <summary>The colour in the middle of the trend image.</summary>
		public static Color TrendImageColor(InstrumentGraphic control)
		{
			using (Bitmap bitmap = Render(control))
				return bitmap.GetPixel(control.TrendDirectionLocation.X + control.TrendDirectionSize.Width / 2,
					control.TrendDirectionLocation.Y + control.TrendDirectionSize.Height / 2);
		}

		public void Dispose()
		{
			Form.Dispose();
			Server.Dispose();
			File.Delete(DataFile);
		}
	}
}
