// Stand-in for the Unity engine (Unity 5): WWW. file:// URLs are read from disk at once (the query
// string is ignored); http://127.0.0.1 and http://localhost go through HttpClient; any other host is
// unreachable, since nothing here uses the network. A folder is an asset bundle.
// LoadFromCacheOrDownload keeps bundles in the cache that Caching describes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		string folder;
		byte[] data;
		string failure;
		Task<byte[]> request;
		AssetBundle bundle;

		static WWW() { WebRequest.RegisterPrefix("file://", new BundleRequests()); }

		public WWW(string url) : this(url, LocalPath(url)) { }

		WWW(string url, string path)
		{
			if (path != null)
			{
				if (File.Exists(path)) data = File.ReadAllBytes(path);
				else if (Directory.Exists(path)) folder = path;
				else failure = "Couldn't open file " + path;
			}
			else if (url.StartsWith("http://127.0.0.1") || url.StartsWith("http://localhost"))
				request = client.GetByteArrayAsync(url);
			else failure = "Cannot resolve destination host";
		}

		static string LocalPath(string url)
		{
			if (!url.StartsWith("file://")) return null;
			int q = url.IndexOf('?');
			return Uri.UnescapeDataString(url.Substring(7, (q < 0 ? url.Length : q) - 7));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			string cached = Caching.Folder(url, version);
			string source = LocalPath(url);
			if (!Directory.Exists(cached) && source != null && Directory.Exists(source)) Caching.Store(source, cached);
			return Directory.Exists(cached) ? new WWW(url, cached) : new WWW(url);
		}

		void Poll()
		{
			if (request == null || !request.IsCompleted) return;
			if (request.IsCompletedSuccessfully) data = request.Result;
			else failure = request.Exception != null ? request.Exception.GetBaseException().Message : "Request aborted";
			request = null;
		}

		public bool isDone { get { Poll(); return request == null; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { Poll(); return failure; } }
		public byte[] bytes { get { Poll(); return data ?? new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && folder != null) bundle = new AssetBundle(folder);
				return bundle;
			}
		}

		public override bool keepWaiting { get { return !isDone; } }

		public void Dispose()
		{
			request = null;
			data = null;
		}
	}

	// What the download server answers for a request on a bundle, which is a folder here: its size is
	// that of its files (.NET's own file:// handler refuses folders). Files go to .NET's handler.
	sealed class BundleRequests : IWebRequestCreate
	{
		public WebRequest Create(Uri uri) { return Directory.Exists(uri.LocalPath) ? new FolderRequest { uri = uri } : WebRequest.CreateDefault(uri); }

		sealed class FolderRequest : WebRequest
		{
			internal Uri uri;
			public override string Method { get; set; } = "GET";
			public override int Timeout { get; set; }
			public override Uri RequestUri { get { return uri; } }

			public override WebResponse GetResponse()
			{
				long size = Directory.GetFiles(uri.LocalPath, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
				return new FolderResponse { ContentLength = size, uri = uri };
			}
		}

		sealed class FolderResponse : WebResponse
		{
			internal Uri uri;
			public override long ContentLength { get; set; }
			public override Uri ResponseUri { get { return uri; } }
			public override void Close() { }
		}
	}
}
