// Stand-in for UnityEngine.TextAsset: a Resources file that is not a JSON asset
// (Resources/<path>.bytes), handed over as its raw bytes.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }
}
