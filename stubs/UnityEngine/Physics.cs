// Stand-in for UnityEngine.Physics: keeps gravity and the layer-collision table; no query ever
// finds anything, since nothing is simulated.
namespace UnityEngine
{
    public static class Physics
    {
        static readonly bool[,] ignored = new bool[32, 32];

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignored[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return ignored[layer1, layer2]; }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask) { return false; }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) { return 0; }
    }
}
