// Stand-in for a persistent listener of a MeshButton's onClick as the engine keeps it in a scene or
// prefab: when the button comes alive, a call to the named method (no arguments) of the target
// object's scripts is added to its onClick.
using System.Reflection;
using UnityEngine;

public class PersistentCall : MonoBehaviour
{
    public GameObject target;
    public string method;

    void Awake()
    {
        GetComponent<MeshButton>().onClick.AddListener(() =>
        {
            foreach (var script in target.GetComponents<MonoBehaviour>())
                script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public, null, System.Type.EmptyTypes, null)?.Invoke(script, null);
        });
    }
}
