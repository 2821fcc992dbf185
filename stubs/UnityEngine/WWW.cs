// Stand-in for Unity's engine: WWW, a real GET through HttpClient (file:// URLs read the file at once). The environment
// variable WWW_URL_MAP ("PREFIX=REPLACEMENT") rewrites a URL's prefix first, e.g.
// WWW_URL_MAP=https://promo.example/=file:///work/main/stubs/promo/ (a relative file:// path is from the working folder).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool m_Done;
		byte[] m_Bytes;
		string m_Error;

		public WWW(string url)
		{
			string target = MapUrl(url);
			if (target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(target.Substring(7));
				try { m_Bytes = File.ReadAllBytes(path); }
				catch (Exception e) { m_Error = "Couldn't open file " + path + ": " + e.Message; }
				m_Done = true;
				return;
			}
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = await s_Http.GetAsync(target))
					{
						if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
						m_Bytes = await response.Content.ReadAsByteArrayAsync();
					}
				}
				catch (Exception e) { m_Error = e.Message; }
				finally { m_Done = true; }
			});
		}

		static string MapUrl(string url)
		{
			string map = Environment.GetEnvironmentVariable("WWW_URL_MAP");
			if (string.IsNullOrEmpty(map)) return url;
			int eq = map.IndexOf('=');
			if (eq > 0 && url.StartsWith(map.Substring(0, eq))) return map.Substring(eq + 1) + url.Substring(eq);
			return url;
		}

		public bool isDone { get { return m_Done; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public byte[] bytes { get { return m_Done && m_Bytes != null ? m_Bytes : new byte[0]; } }
		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		/// <summary>
		/// Returns a new empty texture whatever was downloaded, unlike Unity, which decodes the
		/// downloaded image into it.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(); } }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which aborts an unfinished request and frees
		/// its resources.
		/// </summary>
		public void Dispose() { }
	}
}
