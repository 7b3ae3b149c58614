// Stand-in for UnityEngine's WWW and WWWForm (plain replacement written from the game's callers): no network, every request ends at once with an error.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string fieldName, string value) => fields[fieldName] = value;
		public void AddField(string fieldName, int i) => fields[fieldName] = i.ToString();
	}

	public sealed class WWW
	{
		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form) { this.url = url; }

		public string url { get; }
		public bool isDone => true;
		public string error => "Couldn't resolve host (no network in this build): " + url;
		public AssetBundle assetBundle => null;
		public Texture texture => null;

		public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
	}
}
