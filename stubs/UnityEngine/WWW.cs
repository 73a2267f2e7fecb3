// Stand-in for Unity's engine: WWW over real HTTP (System.Net.Http); file:// URLs and plain paths read files.
// A request with post bytes is a POST, else a GET. isDone turns true when the request has completed.
// LocalAnswer, set by the host, answers some addresses on this machine instead (no network).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		static readonly List<Task> s_inFlight = new List<Task>();

		volatile bool m_isDone;
		byte[] m_bytes = new byte[0];
		string m_error;
		readonly CancellationTokenSource m_cancel = new CancellationTokenSource();

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Task task = Task.Run(() => Fetch(url, postData, headers));
			lock (s_inFlight) s_inFlight.Add(task);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);

		/// <summary>Set by the host: the answer (text, error) for an address served on this machine, or null to fetch it.</summary>
		public static Func<string, (string text, string error)?> LocalAnswer { get; set; }

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				(string text, string error)? local = LocalAnswer != null ? LocalAnswer(url) : null;
				if (local != null)
				{
					m_bytes = System.Text.Encoding.UTF8.GetBytes(local.Value.text ?? "");
					m_error = local.Value.error;
					return;
				}
				if (url.StartsWith("file://") || !url.Contains("://"))
				{
					string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
					m_bytes = File.ReadAllBytes(path);
					return;
				}
				var req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
						{
							req.Content.Headers.Remove(h.Key);
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using HttpResponseMessage res = await s_client.SendAsync(req, m_cancel.Token);
				m_bytes = await res.Content.ReadAsByteArrayAsync();
				if (!res.IsSuccessStatusCode) m_error = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
			catch (Exception e)
			{
				m_error = e is TaskCanceledException ? "Request timeout" : e.Message;
			}
			finally
			{
				m_isDone = true;
			}
		}

		// The frame loop waits up to `milliseconds` for requests in flight, so simulated time
		// does not run ahead of the network.
		internal static void WaitPending(int milliseconds)
		{
			Task[] tasks;
			lock (s_inFlight) { s_inFlight.RemoveAll(t => t.IsCompleted); tasks = s_inFlight.ToArray(); }
			if (tasks.Length > 0) Task.WaitAll(tasks, milliseconds);
		}

		public bool isDone => m_isDone;
		public float progress => m_isDone ? 1 : 0;
		public string error => m_isDone ? m_error : null;
		public byte[] bytes => m_isDone ? m_bytes : new byte[0];
		public string text => m_isDone ? System.Text.Encoding.UTF8.GetString(m_bytes) : "";
		public AssetBundle assetBundle => m_isDone && m_error == null ? AssetBundle.CreateFromMemoryImmediate(m_bytes) : null;
		public Texture2D texture
		{
			get { var t = new Texture2D(2, 2, TextureFormat.RGBA32, false); LoadImageIntoTexture(t); return t; }
		}
		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (m_isDone && m_error == null) { Texture2D blank = Prefab.BlankTexture(m_bytes); tex.width = blank.width; tex.height = blank.height; }
		}
		public void Dispose() { if (!m_isDone) m_cancel.Cancel(); }
	}
}
