// Stand-in for UnityEngine.Resources, AsyncOperation and ResourceRequest: assets are read from
// Resources/<path>.json (format in RESOURCES.md, reader in AssetLoader.cs), cached per path; a
// missing file gives null. An async load is done at once.
namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => AssetLoader.Load(path);
        public static ResourceRequest LoadAsync(string path) => new ResourceRequest(AssetLoader.Load(path));
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset) { this.asset = asset; isDone = true; }
        public Object asset { get; }
    }
}
