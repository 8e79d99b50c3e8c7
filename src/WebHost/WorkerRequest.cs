/*
 * Adapts a request that was already read elsewhere (its verb, path, query, header pairs and whole
 * body) to the SimpleWorkerRequest interface so that ASP.NET can process it, and collects what
 * ASP.NET writes back. The status and headers go into Reply and the body bytes go into Output.
 * EndOfRequest sets Done, so a caller can wait on Done and then read Reply and Output. Header
 * lookups compare names without regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
	/// <summary>One request as ASP.NET reads it and its response as ASP.NET writes it.</summary>
	public class WorkerRequest : SimpleWorkerRequest
	{
		private string verb;
		private string path;
		private string query;
		private string[][] headers;
		private byte[] body;
		private string remoteAddress;
		private int localPort;
		/// <summary>
		/// EndOfRequest sets this, and Reply and Output are complete only once it is signalled.
		/// </summary>
		public ManualResetEvent Done = new ManualResetEvent(false);
		public MemoryStream Output = new MemoryStream();
		public Reply Reply = new Reply();

		/// <summary>
		/// The base gets an empty page and a null writer; the path, body and output methods below
		/// override the base ones that would use them.
		/// </summary>
		public WorkerRequest(string verb, string path, string query, string[][] headers, byte[] body, string remoteAddress, int localPort)
			: base("", query, TextWriter.Null)
		{
			this.verb = verb;
			this.path = path;
			this.query = query;
			this.headers = headers;
			this.body = body;
			this.remoteAddress = remoteAddress;
			this.localPort = localPort;
		}

		public override string GetHttpVerbName() { return verb; }
		public override string GetUriPath() { return path; }
		public override string GetFilePath() { return path; }
		public override string GetPathInfo() { return ""; }
		public override string GetFilePathTranslated() { return MapPath(path); }
		public override string GetQueryString() { return query; }
		/// <summary>
		/// For example, path "/a.aspx" with query "x=1" gives "/a.aspx?x=1", and an empty query
		/// gives "/a.aspx".
		/// </summary>
		public override string GetRawUrl() { return query == "" ? path : path + "?" + query; }
		public override string GetRemoteAddress() { return remoteAddress; }
		public override int GetLocalPort() { return localPort; }
		public override string GetServerName() { return "127.0.0.1"; }
		/// <summary>
		/// The whole body is preloaded, so ReadEntityBody has nothing more to deliver and returns
		/// 0; body must not be null, since the length methods read body.Length.
		/// </summary>
		public override byte[] GetPreloadedEntityBody() { return body; }
		public override int GetPreloadedEntityBodyLength() { return body.Length; }
		public override int GetTotalEntityBodyLength() { return body.Length; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }
		public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

		public override string GetKnownRequestHeader(int index)
		{
			return Header(GetKnownRequestHeaderName(index));
		}

		public override string GetUnknownRequestHeader(string name)
		{
			return Header(name);
		}

		/// <summary>
		/// Keeps the pairs whose names are not known request headers, in their given order, as the
		/// same arrays that were passed in.
		/// </summary>
		public override string[][] GetUnknownRequestHeaders()
		{
			List<string[]> unknown = new List<string[]>();
			foreach (string[] header in headers)
				if (GetKnownRequestHeaderIndex(header[0]) < 0) unknown.Add(header);
			return unknown.ToArray();
		}

		/// <summary>
		/// Each header is a name/value array; the first name that matches without regard to case
		/// wins, so a repeated header yields only its first value, and null means the header is
		/// absent.
		/// </summary>
		private string Header(string name)
		{
			foreach (string[] header in headers)
				if (string.Equals(header[0], name, StringComparison.OrdinalIgnoreCase)) return header[1];
			return null;
		}

		/// <summary>
		/// Only the status code is kept; statusDescription is dropped.
		/// </summary>
		public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; }
		public override void SendKnownResponseHeader(int index, string value) { Reply.Headers.Add(new string[] { GetKnownResponseHeaderName(index), value }); }
		public override void SendUnknownResponseHeader(string name, string value) { Reply.Headers.Add(new string[] { name, value }); }
		public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }

		/// <summary>
		/// A negative length means "to the end of the file": a 100-byte file with offset 40 gives a
		/// 60-byte buffer. Only the count returned by the single Read is written.
		/// </summary>
		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			using (FileStream file = File.OpenRead(filename))
			{
				file.Seek(offset, SeekOrigin.Begin);
				byte[] data = new byte[length < 0 ? file.Length - offset : length];
				int read = file.Read(data, 0, data.Length);
				Output.Write(data, 0, read);
			}
		}

		public override void SendResponseFromFile(IntPtr handle, long offset, long length)
		{
			throw new NotSupportedException();
		}

		public override void FlushResponse(bool finalFlush) { }
		public override void EndOfRequest() { Done.Set(); }
	}
}
