using UnityEngine;

/// <summary>
/// A scene object that code without one of its own can run coroutines on.
/// </summary>
public class CoroutineUtil : MonoBehaviour
{
    public static CoroutineUtil Instance;

    public static void InitInstance()
    {
        if (Instance == null)
        {
            Instance = new GameObject("CoroutineUtil").AddComponent<CoroutineUtil>();
        }
    }
}
