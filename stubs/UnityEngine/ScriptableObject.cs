// Stand-in for UnityEngine.ScriptableObject: a data asset, made by Resources.Load from its file
// (AssetLoader.cs) with Awake/OnEnable called after its fields are filled, as in Unity.
namespace UnityEngine
{
    public class ScriptableObject : Object { }
}
