// Stand-in for the Unity engine (WWW and asset bundles). Unity hosts the framework and is not rebuilt
// here: this holds only what src/, the example and the tests call. WWW reads file:// URLs and plain
// paths from disk; an asset bundle is a zip file whose entries load as TextAssets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum ThreadPriority { Low, BelowNormal, Normal, High }

	public class WWW
	{
		public string text = "";
		public byte[] bytes = new byte[0];
		public ThreadPriority threadPriority = ThreadPriority.Normal;
		public bool isDone { get { return true; } }
		public float progress { get { return 1; } }

		public WWW(string url)
		{
			string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
			try
			{
				bytes = File.ReadAllBytes(path);
				text = new StreamReader(new MemoryStream(bytes)).ReadToEnd();
			}
			catch (Exception)
			{
				// A file that cannot be read leaves the text empty.
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				try
				{
					return new AssetBundle(new ZipArchive(new MemoryStream(bytes)));
				}
				catch (InvalidDataException)
				{
					return null;
				}
			}
		}
	}

	public class AssetBundle : Object
	{
		Dictionary<string, string> entries = new Dictionary<string, string>();

		internal AssetBundle(ZipArchive archive)
		{
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				entries[Path.GetFileNameWithoutExtension(entry.Name)] = new StreamReader(entry.Open()).ReadToEnd();
			}
		}

		// The entry of that name, whatever its extension, as a TextAsset; else a null asset.
		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			string text;
			TextAsset asset = entries.TryGetValue(name, out text) ? new TextAsset(text) { name = name } : null;
			return new AssetBundleRequest { asset = type.IsInstanceOfType(asset) ? asset : null };
		}
	}

	public class AssetBundleRequest
	{
		public Object asset;
		public bool isDone { get { return true; } }
	}
}
