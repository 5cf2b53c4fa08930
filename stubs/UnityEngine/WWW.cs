// Stand-in for the Unity engine's WWW and Caching (UnityEngine): real HTTP to loopback only, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_client = new HttpClient();
		internal static List<Task> s_pending = new List<Task>();

		readonly string m_url;
		readonly Uri m_uri;
		byte[] m_bytes = new byte[0];
		string m_error;
		volatile bool m_done;
		(string, int)? m_cache_entry;

		public WWW(string url) : this(url, null)
		{
		}

		WWW(string url, (string, int)? cache_entry)
		{
			m_url = url;
			m_cache_entry = cache_entry;
			Uri.TryCreate(url, UriKind.Absolute, out m_uri);
			Uri target = map(m_uri, out m_error);
			if (target == null || cache_entry != null && Caching.IsVersionCached(url, cache_entry.Value.Item2))
				m_done = true;
			else
				lock (s_pending)
					s_pending.Add(Task.Run(() => download(target)));
		}

		static Uri map(Uri uri, out string error)
		{
			error = null;
			if (uri == null || uri.Scheme != "http" && uri.Scheme != "https")
			{
				error = "unsupported URL";
				return null;
			}
			if (uri.IsLoopback)
				return uri;
			foreach (string entry in (Environment.GetEnvironmentVariable("PRITEZA_HOST_MAP") ?? "").Split(','))
			{
				string[] pair = entry.Split('=');
				if (pair.Length == 2 && pair[0].Trim() == uri.Host)
					return new Uri("http://" + pair[1].Trim() + uri.PathAndQuery);
			}
			error = "host not reachable (no PRITEZA_HOST_MAP entry)";
			return null;
		}

		async Task download(Uri target)
		{
			try
			{
				using (HttpResponseMessage response = await s_client.GetAsync(target))
				{
					m_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
						m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
					else if (m_cache_entry != null)
						lock (Caching.s_cached)
							Caching.s_cached.Add(m_cache_entry.Value);
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
			m_done = true;
		}

		internal static void wait_for_downloads(float seconds)
		{
			Task[] pending;
			lock (s_pending)
			{
				s_pending.RemoveAll(t => t.IsCompleted);
				pending = s_pending.ToArray();
			}
			if (pending.Length > 0)
				Task.WaitAny(pending, TimeSpan.FromSeconds(seconds));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url, (url, version));
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		public string url
		{
			get { return m_url; }
		}

		public bool isDone
		{
			get { return m_done; }
		}

		/// <summary>
		/// Progress here is only 0 until the download ends and 1 after it, while Unity's WWW
		/// reports fractional progress during a download.
		/// </summary>
		public float progress
		{
			get { return m_done ? 1f : 0f; }
		}

		public string error
		{
			get { return m_done ? m_error : null; }
		}

		public byte[] bytes
		{
			get { return m_done ? m_bytes : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF'); }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				// The bundle here comes from Resources.Load by the URL's file name, never from the
				// downloaded bytes, unlike Unity, which builds it from the downloaded data.
				if (!m_done || m_error != null || m_uri == null)
					return null;
				Object main = Resources.Load(Path.GetFileNameWithoutExtension(m_uri.AbsolutePath));
				return main == null ? null : new AssetBundle(main);
			}
		}

		/// <summary>
		/// Dispose does nothing here, while Unity's WWW disposes of the request it holds.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public sealed class Caching
	{
		internal static HashSet<(string, int)> s_cached = new HashSet<(string, int)>();

		public static bool ready
		{
			get { return true; }
		}

		public static bool IsVersionCached(string url, int version)
		{
			lock (s_cached)
				return s_cached.Contains((url, version));
		}

		public static bool CleanCache()
		{
			lock (s_cached)
				s_cached.Clear();
			return true;
		}
	}
}
