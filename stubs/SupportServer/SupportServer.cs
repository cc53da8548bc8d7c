// Stand-in for the support web server that SupportEmailButton posts its form to: an HttpListener on 127.0.0.1 that takes the multipart form, keeps what it received and answers with a string id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public class SupportServer : IDisposable
{
	/// <summary>One received form: its text fields and its files (field name -> file name and bytes).</summary>
	public class Submission
	{
		public readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		public readonly Dictionary<string, (string fileName, byte[] data)> files = new Dictionary<string, (string, byte[])>();
	}

	public const string Success = "support_send_success", NoEmail = "support_send_noemail";

	readonly HttpListener listener = new HttpListener();
	readonly List<Submission> received = new List<Submission>();

	public int Port { get; }
	public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

	/// <summary>The forms received so far, oldest first.</summary>
	public List<Submission> Received { get { lock (received) return new List<Submission>(received); } }

	/// <summary>Called (on the server's thread) with each form received.</summary>
	public event Action<Submission> OnReceived;

	/// <summary>Listens on 127.0.0.1 at the port, or at a free one when the port is 0.</summary>
	public SupportServer(int port = 0)
	{
		if (port == 0)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Port = port;
		listener.Prefixes.Add(Url);
		listener.Start();
		Task.Run(Serve);
	}

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			string reply;
			int status = 200;
			try
			{
				Submission form = Parse(context.Request);
				lock (received) received.Add(form);
				OnReceived?.Invoke(form);
				reply = form.fields.TryGetValue("userEmail", out string email) && email.Trim().Length > 0 ? Success : NoEmail;
			}
			catch (Exception e)
			{
				status = 400;
				reply = e.Message;
			}
			byte[] body = Encoding.UTF8.GetBytes(reply);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	static Submission Parse(HttpListenerRequest request)
	{
		string type = request.ContentType ?? "";
		int at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
		if (request.HttpMethod != "POST" || at < 0)
			throw new InvalidDataException("expected a multipart form POST");
		byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(at + 9).Split(';')[0].Trim('"'));
		var buffer = new MemoryStream();
		request.InputStream.CopyTo(buffer);
		byte[] data = buffer.ToArray();
		var form = new Submission();
		int start = Find(data, boundary, 0);
		while (start >= 0)
		{
			int partStart = start + boundary.Length + 2;
			int next = Find(data, boundary, partStart);
			if (next < 0)
				break;
			int headerEnd = Find(data, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
			string headers = Encoding.UTF8.GetString(data, partStart, headerEnd - partStart);
			byte[] content = new byte[next - 2 - (headerEnd + 4)];
			Array.Copy(data, headerEnd + 4, content, 0, content.Length);
			string name = Parameter(headers, "name"), fileName = Parameter(headers, "filename");
			if (fileName != null)
				form.files[name] = (fileName, content);
			else
				form.fields[name] = Encoding.UTF8.GetString(content);
			start = next;
		}
		return form;
	}

	static string Parameter(string headers, string key)
	{
		foreach (string piece in headers.Split(';', '\r', '\n'))
		{
			string p = piece.Trim();
			if (p.StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
				return p.Substring(key.Length + 1).Trim('"');
		}
		return null;
	}

	static int Find(byte[] data, byte[] pattern, int from)
	{
		for (int i = from; i <= data.Length - pattern.Length; i++)
		{
			int j = 0;
			while (j < pattern.Length && data[i + j] == pattern[j])
				j++;
			if (j == pattern.Length)
				return i;
		}
		return -1;
	}

	public void Dispose()
	{
		listener.Close();
	}
}
