// Stand-in for UnityEngine.WWW: there is no network, so every request is done at once with an error
// and no texture.
namespace UnityEngine
{
    public class WWW
    {
        public WWW(string url) { this.url = url; }
        public string url { get; }
        public string error => "No network: " + url;
        public Texture2D texture => null;
        public void Dispose() { }
    }
}
