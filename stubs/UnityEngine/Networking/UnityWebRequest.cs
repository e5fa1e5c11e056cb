// Stand-in for UnityEngine.Networking's UnityWebRequest, download and upload handlers (engine not available here): real
// HTTP through one HttpClient; the request runs in the background and isDone turns true when it has finished.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal readonly MemoryStream body = new MemoryStream();
		public byte[] data => body.ToArray();
		public string text => Encoding.UTF8.GetString(body.ToArray());
		internal virtual void Complete() { }
	}
	public class DownloadHandlerBuffer : DownloadHandler { }
	public class DownloadHandlerFile : DownloadHandler
	{
		readonly string path;
		public long contentLength; // the Content-Length the server announced
		/// <summary>
		/// The buffer size and file share arguments are ignored, and the body is kept in memory and
		/// written to the path only on completion; Unity's DownloadHandlerFile writes to the file
		/// as data arrives.
		/// </summary>
		public DownloadHandlerFile(string path, int bufferSize, FileShare share) { this.path = path; }
		internal override void Complete() { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))); File.WriteAllBytes(path, data); }
	}

	public class UploadHandlerRaw { internal readonly byte[] data; public UploadHandlerRaw(byte[] data) { this.data = data; } }

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		readonly UnityWebRequest request;
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
		public override bool isDone => request.isDone;
		public override float progress => request.downloadProgress;
	}

	public class UnityWebRequest
	{
		static readonly HttpClient client = new HttpClient();
		// URL prefix -> replacement prefix, applied to every request (the host points outside addresses at local stand-ins).
		public static readonly Dictionary<string, string> Redirects = new Dictionary<string, string>();

		readonly string url, method;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		public DownloadHandler downloadHandler;
		public UploadHandlerRaw uploadHandler;
		volatile bool done;
		long received, length;

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
		public static UnityWebRequest Put(string uri, string bodyData) =>
			new UnityWebRequest(uri, "PUT") { downloadHandler = new DownloadHandlerBuffer(), uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData)) };

		Task running;
		// A request to this machine finishes within the frame that first asks, so runs repeat frame for frame.
		public bool isDone => done || (running != null && running.Wait(TimeSpan.FromSeconds(30)) && done);
		public bool isNetworkError { get; private set; }
		public long responseCode { get; private set; }
		public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
		public float downloadProgress => done ? 1f : length > 0 ? (float)downloadedBytes / length : 0f;
		public void SetRequestHeader(string name, string value) => headers[name] = value;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			running = Task.Run(Run);
			return new UnityWebRequestAsyncOperation(this);
		}

		async Task Run()
		{
			try
			{
				string target = url;
				foreach (var r in Redirects) if (target.StartsWith(r.Key)) { target = r.Value + target.Substring(r.Key.Length); break; }
				var message = new HttpRequestMessage(new HttpMethod(method), target);
				if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
				foreach (var h in headers)
					if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using var response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead);
				responseCode = (int)response.StatusCode;
				length = response.Content.Headers.ContentLength ?? -1;
				if (downloadHandler is DownloadHandlerFile file) file.contentLength = length;
				using var body = await response.Content.ReadAsStreamAsync();
				var buffer = new byte[81920];
				for (int n; (n = await body.ReadAsync(buffer)) > 0; Interlocked.Add(ref received, n)) downloadHandler?.body.Write(buffer, 0, n);
				downloadHandler?.Complete();
			}
			catch (Exception) { isNetworkError = true; responseCode = 0; }
			done = true;
		}
	}
}
