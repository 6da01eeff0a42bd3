// Plain stand-in for the Unity engine API (which cannot run here): UnityWebRequest over the local disk (file://) and HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal MemoryStream m_buffer = new MemoryStream();
		internal virtual Stream Open() => m_buffer;
		internal virtual void Close() { }
		public byte[] data => m_buffer.ToArray();
		public string text => System.Text.Encoding.UTF8.GetString(m_buffer.ToArray());
		public void Dispose() => Close();
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	/// <summary>Writes the downloaded body straight into a file.</summary>
	public sealed class DownloadHandlerFile : DownloadHandler
	{
		readonly string m_path;
		FileStream m_file;
		public DownloadHandlerFile(string path) { m_path = path; }
		internal override Stream Open() => m_file = new FileStream(m_path, FileMode.Create, FileAccess.Write);
		internal override void Close() { m_file?.Dispose(); m_file = null; }
	}

	public sealed class DownloadHandlerAudioClip : DownloadHandler
	{
		internal string m_url;
		/// <summary>
		/// The audio type is ignored here, while Unity uses it to choose the decoder.
		/// </summary>
		public DownloadHandlerAudioClip(string url, AudioType audioType) { m_url = url; }
		/// <summary>The clip described by the downloaded Ogg Vorbis header (not decoded).</summary>
		public AudioClip audioClip => AudioClip.FromOgg(Path.GetFileNameWithoutExtension(m_url), data);
		public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	/// <summary>
	/// A file:// (or plain path) request reads the local disk at once; an http(s) request runs on HttpClient in the
	/// background, isDone and downloadedBytes change as it goes.
	/// </summary>
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

		static readonly HttpClient s_http = new HttpClient();
		readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		long m_downloaded;
		volatile bool m_done;

		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public ulong downloadedBytes => (ulong)System.Threading.Interlocked.Read(ref m_downloaded);
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; }
		public bool isDone => m_done;
		public bool isNetworkError => result == Result.ConnectionError;
		public string GetResponseHeader(string name) => m_headers.TryGetValue(name, out var v) ? v : null;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var op = new UnityWebRequestAsyncOperation { webRequest = this };
			string path = LocalPath(url);
			if (path != null)
			{
				try
				{
					using (var src = File.OpenRead(path)) Copy(src);
					m_headers["Content-Length"] = m_downloaded.ToString();
					responseCode = 200;
					Done(op, Result.Success, null);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) { Done(op, Result.ConnectionError, "Cannot connect to destination host"); }
			}
			else Task.Run(() => Fetch(op));
			return op;
		}

		async Task Fetch(UnityWebRequestAsyncOperation op)
		{
			try
			{
				using var res = await s_http.SendAsync(new HttpRequestMessage(new HttpMethod(method), url), HttpCompletionOption.ResponseHeadersRead);
				responseCode = (long)res.StatusCode;
				foreach (var h in res.Headers) m_headers[h.Key] = string.Join(",", h.Value);
				foreach (var h in res.Content.Headers) m_headers[h.Key] = string.Join(",", h.Value);
				// Unity still downloads the body of a failed response into the download handler,
				// but this stub returns before reading any of it.
				if (!res.IsSuccessStatusCode) { Done(op, Result.ProtocolError, $"HTTP/1.1 {responseCode} {res.ReasonPhrase}"); return; }
				using (var src = await res.Content.ReadAsStreamAsync()) Copy(src);
				Done(op, Result.Success, null);
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is TaskCanceledException || ex is InvalidOperationException)
			{
				Done(op, Result.ConnectionError, ex is HttpRequestException ? "Cannot resolve destination host" : ex.Message);
			}
		}

		void Copy(Stream src)
		{
			var dst = downloadHandler?.Open();
			var buf = new byte[81920];
			for (int n; (n = src.Read(buf, 0, buf.Length)) > 0;)
			{
				dst?.Write(buf, 0, n);
				System.Threading.Interlocked.Add(ref m_downloaded, n);
			}
		}

		void Done(UnityWebRequestAsyncOperation op, Result r, string err)
		{
			downloadHandler?.Close();
			error = err; result = r; m_done = true;
			op.Finish();
		}

		internal static string LocalPath(string url)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				var p = url.Substring(7);
				return OperatingSystem.IsWindows() && p.Length > 2 && p[0] == '/' && p[2] == ':' ? p.Substring(1) : p;
			}
			return url.Contains("://") ? null : url;
		}

		public void Dispose() { if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose(); }
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
	}
}
