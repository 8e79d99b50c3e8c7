using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace WebHost
{
	/// <summary>
	/// The web server's part for the workflow site: WebHost.exe PORT [SITE_FOLDER] serves SITE_FOLDER
	/// (default: the folder above the exe, which stands in the site's bin/) as /workflow on
	/// http://127.0.0.1:PORT/, passing each request to ASP.NET.
	/// </summary>
	public class Program
	{
		private static string site;
		private static Host host;

		public static void Main(string[] args)
		{
			int port = int.Parse(args[0]);
			site = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
			host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/workflow", site);
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Serving " + site + " at http://127.0.0.1:" + port + "/workflow/");
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(delegate { Serve(context); });
			}
		}

		/// <summary>The site's application host; a new one when ASP.NET has unloaded the last (e.g. bin/ changed).</summary>
		private static Host Current(Host failed)
		{
			lock (typeof(Program))
			{
				if (host == failed) host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/workflow", site);
				return host;
			}
		}

		private static void Serve(HttpListenerContext context)
		{
			try
			{
				HttpListenerRequest request = context.Request;
				MemoryStream body = new MemoryStream();
				request.InputStream.CopyTo(body);
				List<string[]> headers = new List<string[]>();
				foreach (string name in request.Headers.AllKeys) headers.Add(new string[] { name, request.Headers[name] });
				Func<Host, Reply> process = delegate(Host to)
				{
					return to.Process(request.HttpMethod, request.Url.LocalPath, request.Url.Query.TrimStart('?'),
						headers.ToArray(), body.ToArray(), request.RemoteEndPoint.Address.ToString(), request.LocalEndPoint.Port);
				};
				Reply reply;
				Host current = Current(null);
				try
				{
					reply = process(current);
				}
				catch (AppDomainUnloadedException)
				{
					reply = process(Current(current));
				}
				HttpListenerResponse response = context.Response;
				response.StatusCode = reply.Status;
				foreach (string[] header in reply.Headers)
				{
					if (header[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || header[0].Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase)) continue;
					if (header[0].Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = header[1];
					else response.AddHeader(header[0], header[1]);
				}
				response.ContentLength64 = reply.Body.Length;
				response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
				response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				try { context.Response.StatusCode = 500; context.Response.Close(); } catch { }
			}
		}
	}

	/// <summary>A response handed back from the site's application domain.</summary>
	[Serializable]
	public class Reply
	{
		public int Status = 200;
		public List<string[]> Headers = new List<string[]>();
		public byte[] Body;
	}

	/// <summary>Lives in the site's application domain and runs requests through ASP.NET.</summary>
	public class Host : MarshalByRefObject
	{
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public Reply Process(string verb, string path, string query, string[][] headers, byte[] body, string remoteAddress, int localPort)
		{
			WorkerRequest request = new WorkerRequest(verb, path, query, headers, body, remoteAddress, localPort);
			System.Web.HttpRuntime.ProcessRequest(request);
			request.Done.WaitOne();
			request.Reply.Body = request.Output.ToArray();
			return request.Reply;
		}
	}
}
