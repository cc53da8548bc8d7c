// Stand-in for the engine's web requests (UnityEngine.Networking: UnityWebRequest, handlers, form sections; UnityEngine.WWWForm): each request is handed on to System.Net.Http.HttpClient, and its operation is done when the call finishes.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>Form fields and files, sent as multipart/form-data.</summary>
	public class WWWForm
	{
		internal readonly List<Networking.IMultipartFormSection> sections = new List<Networking.IMultipartFormSection>();

		/// <summary>
		/// This always returns a new empty dictionary, whereas the engine's WWWForm.headers holds
		/// the Content-Type the form needs.
		/// </summary>
		public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
		public void AddField(string fieldName, string value) { sections.Add(new Networking.MultipartFormDataSection(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			sections.Add(new Networking.MultipartFormFileSection(fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}
	}
}

namespace UnityEngine.Networking
{
	public interface IMultipartFormSection
	{
		string sectionName { get; }
		byte[] sectionData { get; }
		string fileName { get; }
		string contentType { get; }
	}

	public class MultipartFormDataSection : IMultipartFormSection
	{
		public string sectionName { get; }
		public byte[] sectionData { get; }
		public string fileName { get { return null; } }
		public string contentType { get; }
		public MultipartFormDataSection(string name, string data) { sectionName = name; sectionData = Encoding.UTF8.GetBytes(data); contentType = "text/plain; charset=utf-8"; }
		public MultipartFormDataSection(string data) : this(null, data) { }
	}

	public class MultipartFormFileSection : IMultipartFormSection
	{
		public string sectionName { get; }
		public byte[] sectionData { get; }
		public string fileName { get; }
		public string contentType { get; }
		public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType) { sectionName = name; sectionData = data; this.fileName = fileName; this.contentType = contentType; }
	}

	public class DownloadHandler : IDisposable
	{
		internal byte[] bytes;
		public byte[] data { get { return bytes; } }
		public string text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }
		public bool isDone { get; internal set; }
		public void Dispose() { }
	}

	public class DownloadHandlerBuffer : DownloadHandler { }

	public class UploadHandler : IDisposable
	{
		internal byte[] bytes;
		public byte[] data { get { return bytes; } }
		public string contentType { get; set; }
		public void Dispose() { }
	}

	public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { bytes = data; } }

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		static readonly HttpClient client = new HttpClient();

		public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE";

		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		List<IMultipartFormSection> form;
		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public int timeout { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; } = Result.InProgress;
		public bool isDone { get; private set; }
		public bool isNetworkError { get { return result == Result.ConnectionError; } }
		public bool isHttpError { get { return result == Result.ProtocolError; } }

		public UnityWebRequest() { }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null) { form = formData.sections };
		}

		public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
		{
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null) { form = multipartFormSections };
		}

		public static UnityWebRequest Post(string uri, string postData)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? ""))));
			r.uploadHandler.contentType = "application/x-www-form-urlencoded";
			return r;
		}

		public static string EscapeURL(string s) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }

		Dictionary<string, string> responseHeaders;

		/// <summary>Starts the HttpClient call; the returned operation is done when it has finished (the frame loop polls isDone).</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// Nothing marks the request as sent, so a second call starts another HTTP call; the
			// engine throws InvalidOperationException if a request is sent twice.
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			var message = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url);
			if (form != null)
			{
				var content = new MultipartFormDataContent();
				foreach (IMultipartFormSection s in form)
				{
					var part = new ByteArrayContent(s.sectionData ?? new byte[0]);
					part.Headers.TryAddWithoutValidation("Content-Type", s.contentType);
					if (s.fileName != null) content.Add(part, s.sectionName, s.fileName);
					else content.Add(part, s.sectionName);
				}
				message.Content = content;
			}
			else if (uploadHandler?.data != null)
			{
				message.Content = new ByteArrayContent(uploadHandler.data);
				if (uploadHandler.contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			foreach (var h in headers)
				if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
			// The call runs on a thread-pool thread, so responseCode, result, error, the download
			// bytes and op.Complete() are all set from that thread; in the engine these change on
			// the main thread.
			Task.Run(async () =>
			{
				try
				{
					// With a timeout of 0, no deadline of its own is set, but the shared
					// HttpClient's default timeout of 100 seconds still ends the call; in the
					// engine, 0 means no timeout at all.
					using var cts = timeout > 0 ? new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new System.Threading.CancellationTokenSource();
					using HttpResponseMessage response = await client.SendAsync(message, cts.Token);
					responseCode = (long)response.StatusCode;
					responseHeaders = new Dictionary<string, string>();
					foreach (var h in response.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					if (downloadHandler != null) { downloadHandler.bytes = body; downloadHandler.isDone = true; }
					if (response.IsSuccessStatusCode) result = Result.Success;
					else { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase; }
				}
				catch (Exception e)
				{
					result = Result.ConnectionError;
					error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
				}
				isDone = true;
				op.Complete();
			});
			return op;
		}

		public void Dispose()
		{
			downloadHandler?.Dispose();
			uploadHandler?.Dispose();
		}
	}
}
