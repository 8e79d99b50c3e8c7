/*
 * Starts WebHost.exe under mono on a free loopback port. It then polls the sign-in page until the
 * host answers, keeping the admin session's cookies in Cookies. Send performs a GET or POST with a
 * given cookie container and stores the reply's content type in the shared ContentType field. Post
 * parses an admin reply as a DataStore, and Dispose ends the host process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Goodway.Data;
using Xunit;

namespace Site.Tests
{
	/// <summary>WebHost.exe serving src/workflow on a free port, and a client signed in as admin.</summary>
	public class SiteFixture : IDisposable
	{
		private Process host;
		public string Url;
		public CookieContainer Cookies = new CookieContainer();
		public string ContentType;	// of the last reply

		public SiteFixture()
		{
			// Walks up from the test assembly's folder to the folder holding Enterprise.slnx.
			string root = Path.GetDirectoryName(typeof(SiteFixture).Assembly.Location);
			while (!File.Exists(Path.Combine(root, "Enterprise.slnx"))) root = Path.GetDirectoryName(root);
			// Port 0 lets the system choose a free port; the listener is stopped so the host can
			// bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			host = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(root, "src/workflow/bin/WebHost.exe") + "\" " + port) { UseShellExecute = false });
			Url = "http://127.0.0.1:" + port + "/workflow/";
			// A WebException is retried after a 300 ms pause up to 100 times. Once the filter
			// fails, the next one propagates and the fixture fails.
			for (int i = 0; ; i++)
			{
				try
				{
					Assert.Equal("Signed in: admin (USR00001)", Send("SignIn.ashx?UserId=USR00001", null, Cookies));
					break;
				}
				catch (WebException) when (i < 100)
				{
					Thread.Sleep(300);
				}
			}
		}

		/// <summary>A client signed in as that user.</summary>
		public CookieContainer SignIn(string userId)
		{
			// A fresh container gives a session separate from the admin one.
			CookieContainer cookies = new CookieContainer();
			Send("SignIn.ashx?UserId=" + userId, null, cookies);
			return cookies;
		}

		/// <summary>GET (xml null) or POST of a DataStore; the reply's text (a redirect is not followed).</summary>
		public string Send(string page, string xml, CookieContainer cookies)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + page);
			request.CookieContainer = cookies;
			request.AllowAutoRedirect = false;
			// Timeout in milliseconds, so two minutes.
			request.Timeout = 120000;
			if (xml != null)
			{
				request.Method = "POST";
				request.ContentType = "text/xml; charset=utf-8";
				byte[] body = Encoding.UTF8.GetBytes(xml);
				request.GetRequestStream().Write(body, 0, body.Length);
			}
			using (WebResponse response = request.GetResponse())
			{
				ContentType = response.ContentType;
				// The body is decoded as UTF-8 whatever charset the reply declares.
				return new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
			}
		}

		public DataStore Post(string page, string xml)
		{
			return new DataStore(Send(page, xml, Cookies));
		}

		public void Dispose()
		{
			// Waiting for exit makes sure the process is gone before disposal returns.
			host.Kill();
			host.WaitForExit();
		}
	}
}
